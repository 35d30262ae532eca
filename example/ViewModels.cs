using System.ComponentModel.DataAnnotations;

namespace ZalnoMex.Blazor.MVVM.Example;

public class Person
{
    [BindViewModel] public string Name { get; set; }
}

/// <summary>The example's data, kept in memory.</summary>
public class PeopleStore
{
    public List<Person> People { get; } = new() { new() { Name = "Ada" }, new() { Name = "Linus" } };
}

/// <summary>Edits the first person of the store; the model takes the name at save.</summary>
public class PersonViewModel(PeopleStore store) : ViewModelBase<Person>
{
    private string _name;

    [Required] public string Name { get => _name; set => SetProperty(ref _name, value, nameof(Name)); }

    public override Task<object> OnCreateAsync() => Task.FromResult<object>(store.People[0]);
}

public class PeopleViewModel(PeopleStore store) : ViewModelListBase<Person>
{
    public override Task<IEnumerable<object>> OnCreateManyAsync() => Task.FromResult(store.People.Cast<object>());
}

/// <summary>An item of <see cref="PeopleViewModel"/>, finding its model in its parent.</summary>
public class PersonItemViewModel : ViewModelBase<Person>
{
    private string _name;

    public string Name { get => _name; set => SetProperty(ref _name, value, nameof(Name)); }

    public override Task<object> OnCreateAsync() => Task.FromResult<object>(FindModelInParent());
}
