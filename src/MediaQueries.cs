namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Hover capability of the primary input; NotSet means not yet reported.
/// </summary>
public enum MediaQueriesHover
{
	NotSet,
	None,
	Hover
}

/// <summary>
/// Pointer precision of the primary input; NotSet means not yet reported.
/// </summary>
public enum MediaQueriesPointer
{
	NotSet,
	None,
	Fine,
	Coarse
}

/// <summary>
/// What the browser reports of the device: its type, hover and pointer capabilities.
/// </summary>
public sealed class MediaQueries
{
	public DeviceType DeviceType { get; init; }
	public MediaQueriesHover Hover { get; init; }
	public MediaQueriesPointer Pointer { get; init; }
}
