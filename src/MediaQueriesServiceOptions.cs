namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// The media queries that make the device a Mobile or a Tablet; a device that matches neither is a
/// Desktop.
/// </summary>
public class MediaQueriesServiceOptions
{
    public string MobileMediaQuery { get; set; } = "(max-width: 767.98px)";
    public string TabletMediaQuery { get; set; } = "(max-width: 1199.98px)";
}
