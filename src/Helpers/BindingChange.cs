namespace ZalnoMex.Blazor.MVVM.Helpers;

/// <summary>
/// A binding touched by a change, and whether the change came from its left object.
/// </summary>
internal sealed record BindingChange(IBinding Binding, bool IsLeftObjectChange);

/// <summary>
/// Finds the bindings that a member change concerns.
/// </summary>
internal static class BindingChangeExtensions
{
    /// <summary>
    /// The bindings whose left or right member is <paramref name="propertyName"/> on the very
    /// instance <paramref name="changedObject"/>.
    /// </summary>
    public static IEnumerable<BindingChange> Match(this List<IBinding> bindings, object changedObject, string propertyName)
    {
        var changes = new List<BindingChange>();
        foreach (var binding in bindings)
        {
            if (ReferenceEquals(binding.LeftObject, changedObject) && binding.LeftPropertyName == propertyName)
                changes.Add(new BindingChange(binding, true));
            if (ReferenceEquals(binding.RightObject, changedObject) && binding.RightMemberName == propertyName)
                changes.Add(new BindingChange(binding, false));
        }
        return changes;
    }
}
