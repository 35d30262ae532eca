/*
 * Checks the binding rules on started view models or a rendered PersonView. A model property bound
 * by attribute or by BindModel reaches the model at SaveAsync in OnSave mode and at once in
 * OnChange mode. Collections carry their adds, replaces, removes, moves and resets to the model.
 * View models bind to each other one way, two ways, at initialization only, through converters or
 * to methods, and dictionary entries bind to view model properties.
 */
using Bunit;
using Xunit;
using ZalnoMex.Blazor.MVVM.Tests.Views;

namespace ZalnoMex.Blazor.MVVM.Tests;

/// <summary>Jobs 3, 6, 7 and 8: model, view-model and dictionary bindings.</summary>
public class BindingTests : TestBase
{
    [Fact]
    public async Task BoundModelPropertiesAreWrittenAtSave()
    {
        var cut = Render<PersonView>();
        var vm = cut.Instance.ViewModel;
        Assert.Equal("Ada", vm.Name);

        // Runs on the renderer's dispatcher; in the default OnSave mode the model keeps "Ada" and
        // an empty tag list until the save below.
        await cut.InvokeAsync(() => { vm.Name = "Grace"; vm.Tags.Add("math"); });
        Assert.Equal("Ada", vm.Model.Name);
        Assert.Empty(vm.Model.Tags);

        await cut.InvokeAsync(() => cut.Instance.SaveAsync());
        Assert.Equal("Grace", vm.Model.Name);
        Assert.Equal(new[] { "math" }, vm.Model.Tags);
    }

    [Fact]
    public async Task ACollectionClearedAfterASaveIsWrittenAtTheNextSave()
    {
        var person = new Person();
        person.Tags.AddRange(new[] { "sand", "spice" });
        var vm = await Start(new PersonViewModel { Create = () => Task.FromResult<object>(person) });

        // Traced: the add gives sand, spice, worms; the replace gives desert, spice, worms; the
        // remove leaves desert, worms, which is the list the save must write.
        vm.Tags.Add("worms");
        vm.Tags[0] = "desert";
        vm.Tags.Remove("spice");
        Assert.True(await vm.SaveAsync());
        Assert.Equal(new[] { "desert", "worms" }, person.Tags);

        // This reset comes after the first save has cleared the pending changes, yet it must still
        // reach the model at the next save.
        vm.Tags.Clear();
        Assert.True(await vm.SaveAsync());
        Assert.Empty(person.Tags);
    }

    [Fact]
    public async Task MovedItemsOfACollectionAreWrittenAtSave()
    {
        var vm = await Start(new ShelfViewModel());
        vm.Books.AddRange(new[] { "a", "b", "c" });
        Assert.True(await vm.SaveAsync());

        vm.Books.Add("d");
        // Moves d from index 3 to 0, so a, b, c, d becomes d, a, b, c.
        vm.Books.Move(3, 0);
        Assert.True(await vm.SaveAsync());
        Assert.Equal(new[] { "d", "a", "b", "c" }, vm.Model.Books);

        vm.Books.Insert(0, "e");
        // e is inserted at 0 and then moved to index 4, so the save writes d, a, b, c, e.
        vm.Books.Move(0, 4);
        Assert.True(await vm.SaveAsync());
        Assert.Equal(new[] { "d", "a", "b", "c", "e" }, vm.Model.Books);
    }

    [Fact]
    public async Task BoundModelPropertiesAreWrittenOnChange()
    {
        // OnChange writes each view model change to the model at once, including an item replace
        // and a clear.
        var vm = await Start(new PersonViewModel { PersistMode = ModelPersistMode.OnChange });

        vm.Name = "Grace";
        Assert.Equal("Grace", vm.Model.Name);
        vm.Tags.AddRange(new[] { "math", "code" });
        Assert.Equal(new[] { "math", "code" }, vm.Model.Tags);
        vm.Tags[1] = "ships";
        Assert.Equal(new[] { "math", "ships" }, vm.Model.Tags);
        vm.Tags.Clear();
        Assert.Empty(vm.Model.Tags);
    }

    [Fact]
    public async Task ABindViewModelAttributeNeedsAMatchingViewModelProperty()
    {
        // MissingName points at a view model property that does not exist, AllowedMissingName lets
        // that pass, and NumberName's int cannot bind to the view model's string Name.
        await Assert.ThrowsAsync<MissingMemberException>(() => Start(new NameViewModel<MissingName>()));
        Assert.NotNull((await Start(new NameViewModel<AllowedMissingName>())).Model);
        await Assert.ThrowsAsync<InvalidOperationException>(() => Start(new NameViewModel<NumberName>()));
    }

    [Fact]
    public async Task DiscardChangeAsyncPutsTheModelValuesBack()
    {
        var vm = await Start(new PersonViewModel());
        vm.Model.Age = 30;
        // Age has no [BindViewModel], so it is bound here through expressions; the bind copies the
        // model's 30 into the view model.
        vm.BindModel(() => vm.Model.Age, () => vm.Age, ModelPersistMode.OnSave);
        Assert.Equal(30, vm.Age);

        vm.Age = 31;
        vm.Name = "Grace";
        // Discarding puts back both the expression-bound Age and the attribute-bound Name from the
        // model, which still holds 30 and "Ada".
        await vm.DiscardChangeAsync();

        Assert.Equal(30, vm.Age);
        Assert.Equal("Ada", vm.Name);
    }

    [Fact]
    public async Task ViewModelsBindToEachOther()
    {
        var left = await Start(new PersonViewModel());
        var right = await Start(new OtherViewModel());

        left.BindViewModel(right, () => left.Name, () => right.Title, ViewModelBindingWay.TwoWay);
        Assert.Equal("Ada", right.Title);
        right.Title = "Grace";
        Assert.Equal("Grace", left.Name);

        // One way with converters: Count gets "Grace".Length, which is 5; a back converter is
        // given, but setting Count leaves Name alone.
        left.BindViewModel<Label, string, int>(right, () => left.Name, () => right.Count, ViewModelBindingWay.OneWay, name => name.Length, count => new string('x', count));
        Assert.Equal(5, right.Count);
        right.Count = 9;
        Assert.Equal("Grace", left.Name);

        // The bind itself calls Ping, and each later Age change calls it again. Initialization
        // calls Show once with "Grace" and never again, which gives the three recorded calls.
        left.BindViewModel(right, () => left.Age, () => right.Ping(), ViewModelBindingWay.OneWay);
        left.BindViewModel(right, () => left.Name, name => right.Show(name), ViewModelBindingWay.Initialization);
        left.Age = 3;
        left.Name = "Linus";
        Assert.Equal(new[] { "ping", "Grace", "ping" }, right.Calls);
        // Setting Name to "Linus" updates both live bindings: Title through two-way and Count
        // through its length, 5.
        Assert.Equal(("Linus", 5), (right.Title, right.Count));

        // A two-way binding toward a method throws.
        Assert.Throws<InvalidOperationException>(() => left.BindViewModel(right, () => left.Age, () => right.Ping(), ViewModelBindingWay.TwoWay));
    }

    [Fact]
    public async Task DictionaryEntriesBindToViewModels()
    {
        var other = await Start(new OtherViewModel());
        var titles = new ObservableDictionary<string, string> { ["title"] = "Dr" };
        // Title takes "Dr" as soon as it is bound, follows each set of the entry, and writes its
        // own changes back into it.
        other.BindViewModelDictionary(titles, "title", () => other.Title, ViewModelBindingWay.TwoWay);
        Assert.Equal("Dr", other.Title);
        titles["title"] = "Prof";
        Assert.Equal("Prof", other.Title);
        other.Title = "Sir";
        Assert.Equal("Sir", titles["title"]);

        var vm = await Start(new PersonViewModel());
        var names = new ObservableDictionary<int, string>();
        var changes = new List<DictionaryChangedEventArgs>();
        names.DictionaryChanged += (_, e) => changes.Add(e);
        // In OnSave mode the entry is written only at SaveAsync; the single change reports
        // NewValue true because key 1 was absent.
        vm.BindModelDictionary(names, 1, () => vm.Name, ModelPersistMode.OnSave);
        vm.Name = "Grace";
        Assert.Empty(changes);

        await vm.SaveAsync();
        var change = Assert.Single(changes);
        Assert.Equal((1, "Grace", true), (change.Key, change.Value, change.NewValue));
    }
}
