using System.Reflection;

namespace ZalnoMex.Blazor.MVVM.Extensions;

/// <summary>
/// Helpers the bindings use to name dictionary entries and to set properties.
/// </summary>
internal static class BindingExtensions
{
    /// <summary>
    /// The member name under which a binding refers to the dictionary entry of this key; equal keys
    /// give equal names.
    /// </summary>
    public static string KeyRef<TKey>(this TKey key) => $"[{key}]";

    /// <summary>
    /// An action that sets this property on <paramref name="target"/>.
    /// </summary>
    public static Action<T> CreatePropertySetAction<T>(this PropertyInfo propertyInfo, object target)
        => value => propertyInfo.SetValue(target, value);
}
