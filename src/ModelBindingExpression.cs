/*
 * Carries the name, kind and untyped accessors of one bound property. GetDelegate takes the owning
 * object, and SetDelegate takes the owning object and the new value.
 */
namespace ZalnoMex.Blazor.MVVM;

internal class ModelBindingExpression
{
    public ModelBindingExpression(ModelBindingExpressionType type, string propertyName,
        Func<object,object> getDelegate, Action<object, object> setDelegate)
    {
        Type = type;
        PropertyName = propertyName;
        GetDelegate = getDelegate;
        SetDelegate = setDelegate;
    }

    public ModelBindingExpressionType Type { get; }
    public string PropertyName { get; }
    public Func<object, object> GetDelegate { get; }
    
    public Action<object, object> SetDelegate { get; }
}
