using Microsoft.JSInterop;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// <see cref="IMediaQueriesService"/> over the browser's window.matchMedia, through the library's
/// script (_content/ZalnoMex.Blazor.MVVM/zalnomex-blazor-mvvm.js).
/// </summary>
public class MediaQueriesService : IMediaQueriesService
{
    private readonly IJSRuntime _jsRuntime;
    /// <summary>
    /// Device queries first, then hover (none, hover) and pointer (none, coarse, fine).
    /// </summary>
    private readonly string[] _queries;
    private DotNetObjectReference<MediaQueriesService> _reference;

    public MediaQueriesService(IJSRuntime jsRuntime, MediaQueriesServiceOptions options = null)
    {
        _jsRuntime = jsRuntime;
        options ??= new MediaQueriesServiceOptions();
        _queries = new[] { options.MobileMediaQuery, options.TabletMediaQuery, "(hover: none)", "(hover: hover)", "(pointer: none)", "(pointer: coarse)", "(pointer: fine)" };
    }

    /// <inheritdoc />
    public event Action<MediaQueries> MediaQueriesChanged;

    /// <summary>
    /// Asks the browser synchronously; the first call also starts listening for changes.
    /// </summary>
    public MediaQueries GetMediaQueries()
    {
        var jsRuntime = (IJSInProcessRuntime)_jsRuntime;
        if (_reference is null)
        {
            _reference = DotNetObjectReference.Create(this);
            jsRuntime.InvokeVoid("zalnoMexMediaQueries.listen", _queries, _reference);
        }

        return ToMediaQueries(jsRuntime.Invoke<bool[]>("zalnoMexMediaQueries.matches", (object)_queries));
    }

    /// <summary>
    /// Called by the script when a query's match changes, with the matches of all the queries.
    /// </summary>
    [JSInvokable]
    public void OnMediaQueriesChanged(bool[] matches) => MediaQueriesChanged?.Invoke(ToMediaQueries(matches));

    private static MediaQueries ToMediaQueries(bool[] matches) => new()
    {
        DeviceType = matches[0] ? DeviceType.Mobile : matches[1] ? DeviceType.Tablet : DeviceType.Desktop,
        Hover = matches[2] ? MediaQueriesHover.None : matches[3] ? MediaQueriesHover.Hover : MediaQueriesHover.NotSet,
        Pointer = matches[4] ? MediaQueriesPointer.None : matches[5] ? MediaQueriesPointer.Coarse : matches[6] ? MediaQueriesPointer.Fine : MediaQueriesPointer.NotSet
    };
}
