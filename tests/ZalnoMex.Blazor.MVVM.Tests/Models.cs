/*
 * Supplies the models and view models the tests bind. PersonViewModel exposes its overridable
 * hooks as settable properties. A test can change the persist mode, creation timing, rollback,
 * deletion, leaving and the create, save and delete callbacks without subclassing, and a null
 * callback falls back to the base hook. The [BindViewModel] attributes on Person, Shelf and the
 * three name models drive the attribute bindings. InterfaceViewModel implements a view model
 * interface with no library base class.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace ZalnoMex.Blazor.MVVM.Tests;

public class Person
{
    public Person() { }
    public Person(string name) => Name = name;

    [BindViewModel] public string Name { get; set; } = "Ada";
    [BindViewModel] public ListProxy<string> Tags { get; } = new();
    public int Age { get; set; }
}

/// <summary>A view model whose hooks each test sets.</summary>
public class PersonViewModel : ViewModelBase<Person>
{
    private string _name;
    private int _age;

    /// <summary>
    /// Hands each change of Tags to SetCollectionProperty, through which the collection tests see
    /// their adds, replaces and clears.
    /// </summary>
    public PersonViewModel() => Tags.CollectionChanged += SetCollectionProperty;

    [Required] public string Name { get => _name; set => SetProperty(ref _name, value, nameof(Name)); }
    public int Age { get => _age; set => SetProperty(ref _age, value, nameof(Age)); }
    public ListProxy<string> Tags { get; } = new();

    /// <summary>
    /// Defaults: OnSave persistence, model creation at initialization, no rollback on a save error,
    /// deletion allowed and leaving always accepted.
    /// </summary>
    public ModelPersistMode PersistMode { get; set; } = ModelPersistMode.OnSave;
    public CreateModelOn CreateOn { get; set; } = CreateModelOn.Initialized;
    public bool Rollback { get; set; }
    public bool Deletable { get; set; } = true;
    public Func<Task<object>> Create { get; set; }
    public Func<object, Task<object>> Save { get; set; }
    public Func<object, Task<object>> Delete { get; set; }
    public Func<LocationChangingEventArgs, bool> Leave { get; set; } = _ => true;
    public List<string> Saved { get; } = new();

    public override ModelPersistMode ModelPersistMode => PersistMode;
    public override CreateModelOn CreateModelOn => CreateOn;
    protected override bool RollbackOnSaveError => Rollback;
    public override bool CanDelete() => Deletable;
    public override Task<object> OnCreateAsync() => Create?.Invoke() ?? base.OnCreateAsync();
    public override async Task<object> OnSaveAsync(object model)
    {
        Saved.Add(((Person)model).Name);
        // Records the name before saving, so a test can see each save that ran; with no Save
        // callback the result is a boxed true.
        return Save is null ? true : await Save(model);
    }
    public override Task<object> OnDeleteAsync(object model) => Delete?.Invoke(model) ?? base.OnDeleteAsync(model);
    public override Task<bool> OnLocationChangingAsync(LocationChangingEventArgs args) => Task.FromResult(Leave(args));
}

/// <summary>An item of <see cref="PeopleViewModel"/>, finding its model in its parent.</summary>
public class PersonItemViewModel : PersonViewModel
{
    /// <summary>
    /// The model is looked up in the parent list view model, not created.
    /// </summary>
    public PersonItemViewModel() => Create = () => Task.FromResult<object>(FindModelInParent());

    [RefreshParent] public string Note { get => _note; set => SetProperty(ref _note, value, nameof(Note)); }
    private string _note;
}

public class PeopleViewModel : ViewModelListBase<Person>
{
    public Person[] People { get; set; } = Array.Empty<Person>();
    public List<object> SavedMany { get; } = new();
    public Func<IEnumerable<object>, Task<object>> DeleteMany { get; set; }

    public override Task<IEnumerable<object>> OnCreateManyAsync() => Task.FromResult(People.Cast<object>());
    public override Task<object> OnSaveManyAsync(IEnumerable<object> models)
    {
        // Records every model handed to a save and reports success.
        SavedMany.AddRange(models);
        return Task.FromResult<object>(true);
    }
    public override Task<object> OnDeleteManyAsync(IEnumerable<object> models) => DeleteMany?.Invoke(models) ?? base.OnDeleteManyAsync(models);
}

/// <summary>A bound collection whose items can move.</summary>
public class Books : ObservableCollection<string>
{
    /// <summary>
    /// ObservableCollection has no AddRange, so this adds one item at a time, raising one Add per
    /// item.
    /// </summary>
    public void AddRange(IEnumerable<string> items) { foreach (var item in items) Add(item); }
}

/// <summary>
/// Books has no setter, so the model's collection can only be changed in place, never replaced.
/// </summary>
public class Shelf { [BindViewModel] public Books Books { get; } = new(); }

public class ShelfViewModel : ViewModelBase<Shelf>
{
    public ShelfViewModel() => Books.CollectionChanged += SetCollectionProperty;
    public Books Books { get; } = new();
}

public class Label
{
    public string Text { get; set; }
}

/// <summary>A second view model, the right side of view-model bindings.</summary>
public class OtherViewModel : ViewModelBase<Label>
{
    private string _title;
    private int _count;
    public string Title { get => _title; set => SetProperty(ref _title, value, nameof(Title)); }
    public int Count { get => _count; set => SetProperty(ref _count, value, nameof(Count)); }
    /// <summary>
    /// Records each Ping and Show call in order, so a test can check which bound method ran and
    /// with what value.
    /// </summary>
    public List<string> Calls { get; } = new();
    public void Ping() => Calls.Add("ping");
    public void Show(string text) => Calls.Add(text);
}

public class TestError : IErrorReturn
{
    public string ErrorMessage { get; set; }
}

/// <summary>A view model over any model, for the [BindViewModel] rules.</summary>
public class NameViewModel<TModel> : ViewModelBase<TModel> where TModel : class
{
    public string Name { get; set; }
}

/// <summary>
/// MissingName names a property that NameViewModel lacks, AllowedMissingName allows that mismatch,
/// and NumberName's int Name differs in type from the view model's string Name.
/// </summary>
public class MissingName { [BindViewModel(ViewModelPropertyName = "Missing")] public string Name { get; set; } }
public class AllowedMissingName { [BindViewModel(ViewModelPropertyName = "Missing", AllowUnmatch = true)] public string Name { get; set; } }
public class NumberName { [BindViewModel] public int Name { get; set; } }

/// <summary>An app's own view model, which implements the interface and no library base class.</summary>
public class InterfaceViewModel : DispatchProxy
{
    /// <summary>
    /// Task-returning members get a completed task and all others get null, so each awaited call
    /// ends at once.
    /// </summary>
    protected override object Invoke(MethodInfo method, object[] args) =>
        method.ReturnType == typeof(Task) ? Task.CompletedTask : null;
}

public class InterfaceView : ViewBase<IViewModel<Person>, Person> { }
