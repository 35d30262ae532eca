/*
 * Pairs a model property with its view-model property. Name and type come from the view-model
 * side, which ModelBindingInfo uses as the key.
 */
using System.Reflection;

namespace ZalnoMex.Blazor.MVVM;

internal class ModelBindingPropertyInfo
{
    public Type PropertyType => ViewModelPropertyInfo.PropertyType;
    public string PropertyName => ViewModelPropertyInfo.Name;
    public PropertyInfo ModelPropertyInfo { get; set; }
    public PropertyInfo ViewModelPropertyInfo { get; set; }
}
