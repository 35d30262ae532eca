using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// NameValidator.Last is shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalnoMex.Blazor.MVVM.Tests;

/// <summary>
/// A bUnit context with the library registered as an app registers it; bUnit's JS interop answers
/// for the browser (a desktop with no reported hover or pointer).
/// </summary>
public abstract class TestBase : BunitContext
{
    protected TestBase()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        MediaMatches = JSInterop.Setup<bool[]>("zalnoMexMediaQueries.matches", _ => true);
        MediaMatches.SetResult(new bool[7]);
        Services.AddZalnoMexBlazorMVVM();
        Services.AddTransient(_ => { var vm = new PersonViewModel(); Configure(vm); return vm; });
        Services.AddTransient<PersonItemViewModel>();
        Services.AddTransient(_ => new PeopleViewModel { People = People });
    }

    protected JSRuntimeInvocationHandler<bool[]> MediaMatches { get; }

    /// <summary>The models of the views over a <see cref="PeopleViewModel"/>.</summary>
    protected Person[] People { get; set; } = { new("Ada"), new("Linus") };

    /// <summary>Set by a test before it renders a view over a <see cref="PersonViewModel"/>.</summary>
    protected Action<PersonViewModel> Configure { get; set; } = _ => { };

    /// <summary>Starts a view model the way a root view does.</summary>
    protected static async Task<T> Start<T>(T viewModel) where T : IViewModel<object>
    {
        viewModel.OnInitialized();
        await viewModel.OnInitializedAsync();
        return viewModel;
    }
}
