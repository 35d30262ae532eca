/*
 * Navigation over URIs: current and base URI, conversions, navigating, a location-changed event,
 * and registration of ICancellableNavLink components.
 */
using Microsoft.AspNetCore.Components.Routing;

namespace ZalnoMex.Blazor.MVVM;

public interface INavigationService
{
	public event EventHandler<LocationChangedEventArgs>? LocationChanged;

	string Uri { get; }
	string BaseUri { get; }

	Uri ToAbsoluteUri(string relativeUri);
	string ToBaseRelativePath(string uri);
	Task NavigateTo(string url);

	void RegisterLinkComponent(ICancellableNavLink link);
	void UnregisterLinkComponent(ICancellableNavLink link);
}
