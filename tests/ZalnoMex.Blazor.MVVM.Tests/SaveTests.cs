/*
 * Exercises saving and deleting through PersonView, PeopleView and the PersonViewModel test types.
 * It either renders views with bUnit or starts view models directly through the inherited Start.
 * Handlers are attached through the Configure hook, because the container applies Configure to
 * each PersonViewModel as it is resolved. Assertions check the order of raised events, the names
 * recorded in each view model's Saved list, and whether a failed save rolls the model back.
 */
using Bunit;
using Xunit;
using ZalnoMex.Blazor.MVVM.Tests.Views;

namespace ZalnoMex.Blazor.MVVM.Tests;

/// <summary>Jobs 4 and 5: saving a view model and its children, deleting.</summary>
public class SaveTests : TestBase
{
    [Fact]
    public async Task SaveAsyncSavesTheModelAndRaisesItsEvents()
    {
        var events = new List<string>();
        // Configure must be set before Render, because TestBase runs it when the view model is
        // resolved for the view; setting it afterwards would leave these events unsubscribed.
        Configure = vm =>
        {
            vm.SaveStart += () => events.Add("start");
            vm.SaveEnd += () => events.Add("end");
            vm.SaveSuccess += _ => { events.Add("success"); return Task.CompletedTask; };
        };
        var cut = Render<PersonView>();
        var vm = cut.Instance.ViewModel;
        // The edit runs inside InvokeAsync so that it happens on the renderer's dispatcher, as an
        // edit from the UI would.
        await cut.InvokeAsync(() => vm.Name = "Grace");

        Assert.True(await cut.InvokeAsync(() => cut.Instance.SaveAsync()));

        Assert.Equal(new[] { "Grace" }, vm.Saved);
        // The expected order puts success after end, not between start and end.
        Assert.Equal(new[] { "start", "end", "success" }, events);
        Assert.False(vm.IsSaving);
    }

    [Fact]
    public async Task AFailedSaveRaisesSaveErrorAndRollsBackWhenAsked()
    {
        var error = new TestError();
        var errors = new List<IErrorReturn>();
        // Two view models are started outside any view. The first one's Save returns a TestError
        // and asks for rollback. The second one's Save throws and keeps the edit.
        var rolledBack = await Start(new PersonViewModel { Rollback = true, Save = _ => Task.FromResult<object>(error) });
        var kept = await Start(new PersonViewModel { Save = _ => throw new InvalidOperationException() });
        foreach (var vm in new[] { rolledBack, kept })
        {
            vm.SaveError += e => { errors.Add(e); return Task.CompletedTask; };
            vm.Name = "Grace";
            Assert.False(await vm.SaveAsync());
        }

        // errors[0] comes from the first view model, whose returned error is raised unchanged.
        // errors[^1] comes from the throwing one, for which some non-null IErrorReturn is still
        // raised.
        Assert.Same(error, errors[0]);
        Assert.NotNull(errors[^1]);
        Assert.Equal("Ada", rolledBack.Model.Name);
        // Saved holds Grace and then Ada, so the rollback is expected to make a second Save call
        // carrying the restored name.
        Assert.Equal(new[] { "Grace", "Ada" }, rolledBack.Saved);
        Assert.Equal("Grace", kept.Model.Name);
    }

    [Fact]
    public async Task AListSaveSavesItsItemsFirst()
    {
        var cut = Render<PeopleView>();
        // Item view models are read from the rendered PersonItemView children, one for each entry
        // in People.
        var items = cut.FindComponents<PersonItemView>().Select(c => c.Instance.ViewModel).ToArray();
        await cut.InvokeAsync(() => { items[0].Name = "Grace"; items[1].Name = "Ken"; });
        var list = cut.Instance.ViewModel;

        Assert.True(await cut.InvokeAsync(() => cut.Instance.SaveAsync()));

        // Saving the list writes the items' edits into the shared People models. Each item saves
        // its own name once, and SavedMany on the list receives the same People models.
        Assert.Equal(new[] { "Grace", "Ken" }, People.Select(p => p.Name));
        Assert.Equal(new[] { "Grace", "Ken" }, items.SelectMany(vm => vm.Saved));
        Assert.Equal(People, list.SavedMany);
    }

    [Fact]
    public async Task DeleteAsyncCallsOnDeleteAndRaisesItsEvents()
    {
        var error = new TestError();
        var outcomes = new List<object>();
        var deleted = new List<object>();
        Configure = vm =>
        {
            vm.DeleteSuccess += v => { outcomes.Add(v); return Task.CompletedTask; };
            vm.DeleteError += e => { outcomes.Add(e); return Task.CompletedTask; };
        };
        var cut = Render<PersonView>();
        var vm = cut.Instance.ViewModel;
        // Delete is replaced between calls, so each DeleteAsync exercises one outcome: a true
        // result, a returned TestError, then a throw.
        vm.Delete = model => { deleted.Add(model); return Task.FromResult<object>(true); };

        Assert.True(await cut.InvokeAsync(() => cut.Instance.DeleteAsync()));
        Assert.Same(vm.Model, Assert.Single(deleted));
        vm.Delete = _ => Task.FromResult<object>(error);
        Assert.False(await vm.DeleteAsync());
        vm.Delete = _ => throw new InvalidOperationException();
        Assert.False(await vm.DeleteAsync());
        // With Deletable false, DeleteAsync returns true but raises neither event, which is why
        // outcomes ends with three entries, not four.
        vm.Deletable = false;
        Assert.True(await vm.DeleteAsync());

        Assert.Equal(3, outcomes.Count);
        Assert.Same(vm, outcomes[0]);
        Assert.Same(error, outcomes[1]);
        Assert.IsAssignableFrom<IErrorReturn>(outcomes[2]);
    }
}
