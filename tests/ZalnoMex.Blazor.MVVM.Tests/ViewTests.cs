/*
 * Renders views over their view models with bUnit. It checks model creation at each CreateOn
 * point, failures during creation, a view over a proxy implementation, parent and child view model
 * links, list views with their item views, and the checked ViewParameters used by
 * ViewHelper.RenderView. Several tests set Configure before Render so that the PersonViewModel
 * built by the container carries the test's delegates and handlers. The list test drives a
 * PeopleViewModel directly after Start to check its current model, its lookup by hash code, and
 * DeleteManyAsync.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using Xunit;
using ZalnoMex.Blazor.MVVM.Tests.Views;

namespace ZalnoMex.Blazor.MVVM.Tests;

/// <summary>Jobs 2, 9, 10 and 19: views over their view models, children, lists, parameters.</summary>
public class ViewTests : TestBase
{
    /// <summary>
    /// Runs once for each CreateOn value, and each run must end with the created model shown.
    /// </summary>
    [Theory]
    [InlineData(CreateModelOn.Initialized)]
    [InlineData(CreateModelOn.ParametersSet)]
    [InlineData(CreateModelOn.AfterFirstRender)]
    public async Task AViewCreatesItsModelAtTheChosenPointAndShowsIt(CreateModelOn createOn)
    {
        var created = new List<IViewModel<object>>();
        Configure = vm =>
        {
            vm.CreateOn = createOn;
            // Task.Yield makes creation finish asynchronously, so the first render can come before
            // the model exists; WaitForAssertionAsync retries until the paragraph shows it.
            vm.Create = async () => { await Task.Yield(); return new Person("Grace"); };
            vm.CreateSuccess += v => { created.Add(v); return Task.CompletedTask; };
        };

        var cut = Render<PersonView>();

        // The paragraph holds the model's name and the device type; Desktop follows from the
        // all-false media answers set up in TestBase.
        await cut.WaitForAssertionAsync(() => Assert.Equal("Grace Desktop", cut.Find("p").TextContent));
        Assert.Same(cut.Instance.ViewModel, Assert.Single(created));
    }

    [Fact]
    public void AFailedCreationRaisesCreateErrorAndEndsTheLoading()
    {
        var error = new TestError();
        var errors = new List<IErrorReturn>();
        Configure = vm =>
        {
            // This Create returns a TestError as its result instead of throwing, while the second
            // view's Create throws.
            vm.Create = () => Task.FromResult<object>(error);
            vm.CreateError += e => { errors.Add(e); return Task.CompletedTask; };
        };
        var answered = Render<PersonView>();

        Configure = vm =>
        {
            vm.Create = () => throw new InvalidOperationException();
            vm.CreateError += e => { errors.Add(e); return Task.CompletedTask; };
        };
        var thrown = Render<PersonView>();

        Assert.Same(error, errors[0]);
        Assert.NotNull(errors[1]);
        Assert.False(answered.Instance.ViewModel.IsLoading);
        // When creation fails, the name part is empty, leaving " Desktop".
        Assert.Equal(" Desktop", thrown.Find("p").TextContent);
    }

    [Fact]
    public void AViewRunsOverItsOwnViewModelImplementation()
    {
        // A DispatchProxy built from InterfaceViewModel supplies the IViewModel<Person> that
        // InterfaceView resolves.
        Services.AddTransient(_ => DispatchProxy.Create<IViewModel<Person>, InterfaceViewModel>());

        Assert.NotNull(Render<InterfaceView>().Instance.ViewModel);
    }

    [Fact]
    public async Task AChildViewJoinsItsParentViewModel()
    {
        // Child content places PersonItemView inside PersonView, and the tree is expected to
        // contain a ParentViewModel component whose IsFixed is true.
        var cut = Render<PersonView>(p => p.AddChildContent<PersonItemView>());
        var parent = cut.Instance.ViewModel;
        var child = cut.FindComponent<PersonItemView>().Instance.ViewModel;

        Assert.Same(parent, child.ParentViewModel);
        Assert.True(cut.FindComponent<ParentViewModel>().Instance.IsFixed);
        Assert.Same(child, Assert.Single(parent.ChildrenViewModels));
        // A direct child of the root view model is expected at Level 1.
        Assert.Equal(1, child.Level);

        // Only a property marked [RefreshParent] renders the parent again.
        var renders = cut.Instance.Renders;
        // Renders is read before both edits, so each change is compared against the same count.
        await cut.InvokeAsync(() => child.Name = "Grace");
        Assert.Equal(renders, cut.Instance.Renders);
        await cut.InvokeAsync(() => child.Note = "changed");
        Assert.Equal(renders + 1, cut.Instance.Renders);
    }

    [Fact]
    public void AListViewRendersAnItemViewPerModel()
    {
        var cut = Render<PeopleView>();

        // One li is rendered for each Person in People, in order.
        Assert.Equal(new[] { "Ada", "Linus" }, cut.FindAll("li").Select(li => li.TextContent));
        var items = cut.FindComponents<PersonItemView>().Select(c => c.Instance.ViewModel);
        Assert.Equal(People, items.Select(vm => vm.Model));
        // The list's current model starts as the first person.
        Assert.Same(People[0], cut.Instance.ViewModel.Model);
    }

    [Fact]
    public async Task AListKeepsItsKeysAndItsCurrentModel()
    {
        // grace is not in the list yet; it is inserted and then removed below to check the key
        // bookkeeping.
        var (ada, linus, grace) = (People[0], People[1], new Person("Grace"));
        var list = await Start(new PeopleViewModel { People = People });
        var changes = new List<Person>();
        list.ModelChanged += (_, model) => changes.Add(model);

        // The same model is set twice, but changes is later expected to hold linus only once.
        list.SetModel(linus);
        list.SetModel(linus);
        Assert.Same(linus, list.Model);
        list.SetModel(ada);
        // Inserting before the current model keeps Model on ada.
        list.Insert(0, grace);
        Assert.Same(ada, list.Model);
        // SearchItem finds each item by its model's hash code, including the newly inserted one.
        Assert.Equal(new[] { grace, ada, linus }, new[] { grace, ada, linus }.Select(p => list.SearchItem(p.GetHashCode())));
        list.Remove(grace);
        Assert.Same(ada, list.Model);
        Assert.Equal(new[] { ada, linus }, new[] { ada, linus }.Select(p => list.SearchItem(p.GetHashCode())));
        Assert.Null(list.SearchItem(grace.GetHashCode()));
        // linus appears once despite two calls. The two ada entries are one from SetModel(ada) and
        // one raised during the insert or remove that followed.
        Assert.Equal(new[] { linus, ada, ada }, changes);
        // Replacing an item through the indexer drops the old item's key; the next line puts linus
        // back.
        list[1] = grace;
        Assert.Null(list.SearchItem(linus.GetHashCode()));
        list[1] = linus;

        // A DeleteMany delegate that returns an error makes DeleteManyAsync fail and keep both
        // items. With DeleteMany null, the matching item is removed and its key dropped.
        list.DeleteMany = _ => Task.FromResult<object>(new TestError());
        Assert.False(await list.DeleteManyAsync(p => p == ada));
        Assert.Equal(new[] { ada, linus }, list);
        list.DeleteMany = null;
        Assert.True(await list.DeleteManyAsync(p => p == ada));
        Assert.Equal(new[] { linus }, list);
        Assert.Null(list.SearchItem(ada.GetHashCode()));

        // BindModel is expected to throw on this list view model.
        Assert.Throws<InvalidOperationException>(() => list.BindModel(() => linus.Name, () => linus.Name, ModelPersistMode.OnSave));
    }

    [Fact]
    public void AViewRendersFromCheckedParameters()
    {
        // ViewParameters checks each name and value type against PersonView's parameters.
        var parameters = new ViewParameters(typeof(PersonView));
        // MediaQueries is refused although it is a property of the view, Unknown is not a
        // parameter, and Key takes an int, so a string is refused.
        Assert.Throws<InvalidOperationException>(() => parameters["MediaQueries"] = null);
        Assert.Throws<InvalidOperationException>(() => parameters["Unknown"] = 1);
        Assert.Throws<InvalidOperationException>(() => parameters.Add("Key", "seven"));
        parameters.Add("Key", 7);
        // Key refuses null, while ChildContent accepts it.
        Assert.Throws<InvalidOperationException>(() => parameters["Key"] = null);
        parameters["ChildContent"] = null;
        // A name accepted once still has each value's type checked.
        Assert.Throws<InvalidOperationException>(() => new ViewParameters(typeof(PersonView))["Key"] = "eight");
        parameters["ChildContent"] = (RenderFragment)(builder => builder.AddContent(0, "inner"));

        // RenderView produces a fragment that renders PersonView with these parameters, and Key is
        // expected to reach the view model.
        var cut = Render(ViewHelper.RenderView(typeof(PersonView), parameters));

        Assert.Contains("inner", cut.Markup);
        Assert.Equal(7, cut.FindComponent<PersonView>().Instance.ViewModel.Key);
        Assert.True(ViewHelper.IsViewComponent(typeof(PersonView)));
        // IsViewComponent is false for a type that is not a component and for CancellableNavLink,
        // which is not a view.
        Assert.False(ViewHelper.IsViewComponent(typeof(Dictionary<PersonViewModel, Person>)));
        Assert.False(ViewHelper.IsViewComponent(typeof(CancellableNavLink)));
        var attributes = new Dictionary<string, object> { ["title"] = "Ada", ["tabindex"] = 1 };
        Assert.Equal("Ada", attributes.GetAdditionalParameter("title"));
        // GetAdditionalParameter returns an empty string both for a value that is not a string and
        // for a missing key.
        Assert.Equal("", attributes.GetAdditionalParameter("tabindex"));
        Assert.Equal("", attributes.GetAdditionalParameter("missing"));
    }
}
