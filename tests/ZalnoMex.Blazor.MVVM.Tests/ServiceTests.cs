/*
 * Checks the services registered by AddZalnoMexBlazorMVVM against bUnit's navigation manager and
 * JS interop. It covers resolving each interface, navigating and converting URIs, a view model
 * refusing to leave, the CancellableNavLink component, media-query updates pushed from the
 * browser, and the modal service handing requests to a host. The media-query test reads the
 * DotNetObjectReference passed to the listen call, so it can call back into the service as the
 * browser would. The modal test wires both modal events to one TaskCompletionSource, so closing
 * completes the pending show.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Xunit;
using ZalnoMex.Blazor.MVVM.Tests.Views;

namespace ZalnoMex.Blazor.MVVM.Tests;

/// <summary>Jobs 1 and 14 to 18: registration, navigation, links, media queries and modals.</summary>
public class ServiceTests : TestBase
{
    /// <summary>
    /// Resolved from the test context's services on every access rather than stored.
    /// </summary>
    private INavigationService Navigation => Services.GetRequiredService<INavigationService>();

    [Fact]
    public void AddZalnoMexBlazorMVVM_RegistersTheThreeServices()
    {
        Assert.IsType<MediaQueriesService>(Services.GetRequiredService<IMediaQueriesService>());
        Assert.IsType<NavigationService>(Navigation);
        Assert.IsType<ModalService>(Services.GetRequiredService<IModalService>());
        // Calling the extension with a null collection is expected to throw ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => AppBuildingExtensions.AddZalnoMexBlazorMVVM(null));
    }

    [Fact]
    public async Task NavigationService_NavigatesAndAnswersFromTheBaseUri()
    {
        LocationChangedEventArgs changed = null;
        Navigation.LocationChanged += (_, e) => changed = e;

        await Navigation.NavigateTo("people");

        Assert.Equal("http://localhost/people", Navigation.Uri);
        Assert.Equal("http://localhost/people", changed.Location);
        Assert.Equal("http://localhost/", Navigation.BaseUri);
        Assert.Equal(new Uri("http://localhost/a/b"), Navigation.ToAbsoluteUri("a/b"));
        Assert.Equal("a/b", Navigation.ToBaseRelativePath("http://localhost/a/b"));
    }

    [Fact]
    public async Task AViewModelRefusingToLeaveKeepsItsPageUntilItsViewIsDisposed()
    {
        // Leave returns false only when the requested URL is "blocked", so only that navigation is
        // refused while the PersonView is alive.
        Configure = vm => vm.Leave = args => args.RequestedUrl != "blocked";
        Render<PersonView>();

        await Navigation.NavigateTo("blocked");
        // The refused navigation leaves Uri at the base address.
        Assert.Equal("http://localhost/", Navigation.Uri);

        await Navigation.NavigateTo("open");
        Assert.Equal("http://localhost/open", Navigation.Uri);

        // The test returns home, then disposes the components. After that the same blocked URL
        // goes through, showing that the veto ends with the view.
        await Navigation.NavigateTo("/");
        await DisposeComponentsAsync();
        await Navigation.NavigateTo("blocked");
        Assert.Equal("http://localhost/blocked", Navigation.Uri);
    }

    [Fact]
    public async Task CancellableNavLink_NavigatesThroughTheServiceAndFollowsThePage()
    {
        // href and class are passed as unmatched attributes, and the active class is prepended to
        // the class only while the link's target is the current page.
        var link = Render<CancellableNavLink>(p => p.Add(l => l.ActiveClass, "active")
            .AddUnmatched("href", "people").AddUnmatched("class", "nav").AddChildContent("People"));
        // With no match, the class is an empty active part, a space and "nav", giving " nav".
        Assert.Equal(" nav", link.Find("div").GetAttribute("class"));

        // A mouse-up with the default button 0 navigates through the navigation service.
        link.Find("div").MouseUp();
        Assert.Equal("http://localhost/people", Navigation.Uri);
        Assert.Equal("active nav", link.Find("div").GetAttribute("class"));

        // A link to the current page does nothing, from any button.
        link.Find("div").MouseUp(new MouseEventArgs { Button = 1 });
        // In DOM numbering, button 1 is the auxiliary (middle) button, which further down opens a
        // new tab.
        Assert.Empty(JSInterop.Invocations["openInNewTab"]);

        await link.InvokeAsync(() => Navigation.NavigateTo("/"));
        Assert.Equal(" nav", link.Find("div").GetAttribute("class"));
        link.Find("div").MouseUp(new MouseEventArgs { Button = 1 });
        // Once away from the page, button 1 calls openInNewTab with the absolute target URL and
        // leaves the current Uri unchanged.
        Assert.Equal("http://localhost/people", JSInterop.VerifyInvoke("openInNewTab").Arguments[0]);
        Assert.Equal("http://localhost/", Navigation.Uri);
    }

    [Fact]
    public void CancellableNavLink_WithoutHrefRendersAndGoesNowhere()
    {
        // classOnly has an active class but no href, and bare has neither; both still render a
        // div, and neither moves the page on mouse-up.
        var classOnly = Render<CancellableNavLink>(p => p.Add(l => l.ActiveClass, "active").AddUnmatched("class", "nav").AddChildContent("Text"));
        var bare = Render<CancellableNavLink>(p => p.AddChildContent("Bare"));
        Assert.Equal(" nav", classOnly.Find("div").GetAttribute("class"));
        Assert.Equal("Bare", bare.Find("div").TextContent);

        classOnly.Find("div").MouseUp();
        bare.Find("div").MouseUp();
        Assert.Equal("http://localhost/", Navigation.Uri);
    }

    [Fact]
    public void AViewFollowsTheMediaQueriesOfTheBrowser()
    {
        // Mobile width, hover and a coarse pointer.
        MediaMatches.SetResult(new[] { true, true, false, true, false, true, false });
        // MediaMatches is set before Render, so the view's first media query receives these
        // answers.
        var cut = Render<PersonView>();
        var mediaQueries = cut.Instance.MediaQueries;
        Assert.Equal((DeviceType.Mobile, MediaQueriesHover.Hover, MediaQueriesPointer.Coarse), (mediaQueries.DeviceType, mediaQueries.Hover, mediaQueries.Pointer));

        // The browser reports a wider window, no hover and a fine pointer.
        var listen = JSInterop.VerifyInvoke("zalnoMexMediaQueries.listen");
        // The second argument of the listen call is the DotNetObjectReference the service handed
        // to the browser, so Value is the live service instance.
        var service = ((DotNetObjectReference<MediaQueriesService>)listen.Arguments[1]).Value;
        MediaQueries changed = null;
        service.MediaQueriesChanged += m => changed = m;
        // Called on the dispatcher, as a JS callback would be, so that the view can re-render with
        // the new state.
        cut.InvokeAsync(() => service.OnMediaQueriesChanged(new[] { false, false, true, false, false, false, true }));

        // The view is expected to hold the exact MediaQueries instance the event carried and to
        // record it as its only change.
        Assert.Same(changed, cut.Instance.MediaQueries);
        Assert.Same(changed, Assert.Single(cut.Instance.Changes));
        Assert.Equal((DeviceType.Desktop, MediaQueriesHover.None, MediaQueriesPointer.Fine), (changed.DeviceType, changed.Hover, changed.Pointer));
    }

    [Fact]
    public void MediaQueriesService_AsksTheQueriesOfItsOptions()
    {
        // Builds a separate provider with explicit MediaQueriesServiceOptions, reusing bUnit's
        // JSRuntime so that the matches call is recorded.
        var services = new ServiceCollection().AddSingleton(JSInterop.JSRuntime)
            .AddZalnoMexBlazorMVVM(new MediaQueriesServiceOptions { MobileMediaQuery = "(max-width: 10px)", TabletMediaQuery = "(max-width: 20px)" })
            .BuildServiceProvider();

        services.GetRequiredService<IMediaQueriesService>().GetMediaQueries();

        // The first argument is the array of queries sent to the browser, and its first two
        // entries are expected to be the mobile and tablet queries from the options.
        var queries = (string[])JSInterop.VerifyInvoke("zalnoMexMediaQueries.matches").Arguments[0];
        Assert.Equal(new[] { "(max-width: 10px)", "(max-width: 20px)" }, queries.Take(2));
    }

    [Fact]
    public async Task ModalService_HandsTheRequestToItsHostAndEndsWithTheCloseResult()
    {
        var modals = Services.GetRequiredService<IModalService>();
        // closing links the two handlers: the show handler returns its task and the close handler
        // completes it.
        var closing = new TaskCompletionSource<IModalResult>();
        object shownContent = null, shownOptions = null;
        modals.ShowModalRequested += (content, options) => { (shownContent, shownOptions) = (content, options); return closing.Task; };
        modals.CloseModalRequested += result => { closing.SetResult(result); return Task.CompletedTask; };
        RenderFragment<IModalOptions> content = options => builder => builder.AddContent(0, options.Title);
        var modalOptions = new ModalOptions();

        // ShowModal forwards the same content and options objects to ShowModalRequested and
        // returns a task that stays pending until the modal closes.
        var showing = modals.ShowModal(content, modalOptions);
        Assert.Same(content, shownContent);
        Assert.Same(modalOptions, shownOptions);
        Assert.False(showing.IsCompleted);

        var closed = new ModalResult();
        // CloseModal passes the result to CloseModalRequested, which completes closing, so
        // awaiting showing yields that same result object.
        await modals.CloseModal(closed);
        Assert.Same(closed, await showing);
    }

    /// <summary>
    /// A minimal IModalOptions; the test only checks that this instance reaches the handler, using
    /// Assert.Same.
    /// </summary>
    private class ModalOptions : IModalOptions
    {
        public string HandleGuid => "1";
        public ModalType ModalType => ModalType.Information;
        public string Title => "Title";
        public IModalButton CloseButton => null;
        public List<IModalButton> Buttons { get; } = new();
        public IModalResult Result { get; set; }
        public IModal Modal { get; set; }
    }

    private class ModalResult : IModalResult
    {
        public object State => "closed";
    }
}
