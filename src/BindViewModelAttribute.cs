namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Binds a model property to the view model property of the same name, or of
/// <see cref="ViewModelPropertyName"/>, when the view model creates its model.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class BindViewModelAttribute : Attribute
{
    /// <summary>
    /// The view model property; blank means the model property's own name.
    /// </summary>
    public string ViewModelPropertyName { get; set; }

    /// <summary>
    /// Skips the binding, instead of throwing <see cref="MissingMemberException"/>, when the view
    /// model has no such property.
    /// </summary>
    public bool AllowUnmatch { get; set; }
}
