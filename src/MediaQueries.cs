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
