using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// <see cref="INavigationService"/> over Blazor's <see cref="NavigationManager"/>: the view models
/// of the current page may refuse a navigation, and registered links are refreshed when the
/// location changes.
/// </summary>
public class NavigationService : INavigationService
{
    private readonly NavigationManager _navigationManager;
    private readonly List<ICancellableNavLink> _links = new();
    private readonly Dictionary<string, List<Func<LocationChangingEventArgs, Task<bool>>>> _locationChangingHandlers = new();

    public NavigationService(NavigationManager navigationManager)
    {
        _navigationManager = navigationManager;
        _navigationManager.LocationChanged += NavigationManager_LocationChanged;
    }

    /// <inheritdoc />
    public event EventHandler<LocationChangedEventArgs> LocationChanged;

    /// <inheritdoc />
    public string Uri => _navigationManager.Uri;

    /// <inheritdoc />
    public string BaseUri => _navigationManager.BaseUri;

    /// <inheritdoc />
    public Uri ToAbsoluteUri(string relativeUri) => _navigationManager.ToAbsoluteUri(relativeUri);

    /// <inheritdoc />
    public string ToBaseRelativePath(string uri) => _navigationManager.ToBaseRelativePath(uri);

    /// <summary>
    /// Asks in turn the handlers registered under the current page; the first that answers false
    /// cancels the navigation.
    /// </summary>
    public async Task NavigateTo(string url)
    {
        if (_locationChangingHandlers.TryGetValue(Uri, out var handlers))
        {
            foreach (var handler in handlers.ToArray())
            {
                if (!await handler(new LocationChangingEventArgs(url)))
                    return;
            }
        }

        _navigationManager.NavigateTo(url);
    }

    /// <inheritdoc />
    public void RegisterLinkComponent(ICancellableNavLink link) => _links.Add(link);

    /// <inheritdoc />
    public void UnregisterLinkComponent(ICancellableNavLink link) => _links.Remove(link);

    /// <summary>
    /// Lets a view model of the page <paramref name="url"/> accept or refuse leaving it.
    /// </summary>
    internal void RegisterToLocationChanging(string url, Func<LocationChangingEventArgs, Task<bool>> handler)
    {
        if (!_locationChangingHandlers.TryGetValue(url, out var handlers))
        {
            handlers = new List<Func<LocationChangingEventArgs, Task<bool>>>();
            _locationChangingHandlers[url] = handlers;
        }
        handlers.Add(handler);
    }

    /// <summary>
    /// Drops every handler registered under <paramref name="url"/>.
    /// </summary>
    internal void UnregisterToLocationChanging(string url) => _locationChangingHandlers.Remove(url);

    private void NavigationManager_LocationChanged(object sender, LocationChangedEventArgs e)
    {
        LocationChanged?.Invoke(this, e);
        foreach (var link in _links.ToArray())
            link.Refresh();
    }
}
