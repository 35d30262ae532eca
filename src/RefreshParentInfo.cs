/*
 * Records, for one view-model type, the properties marked with RefreshParentAttribute and their
 * depths, keyed by property name. It can also build a parameterless getter lambda for one of them
 * on a given view-model instance.
 */
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;

namespace ZalnoMex.Blazor.MVVM;

internal class RefreshParentInfo : IEnumerable<KeyValuePair<string, (int Depth, PropertyInfo PropertyInfo)>>
{
    private readonly Dictionary<string, (int Depth, PropertyInfo PropertyInfo)> _propertyRefreshingParent = 
        new Dictionary<string, (int Depth, PropertyInfo PropertyInfo)>();
    public void Add(PropertyInfo propertyInfo, int depth)
    {
        // Dictionary.Add throws ArgumentException if the same name is added twice.
        _propertyRefreshingParent.Add(propertyInfo.Name, (depth, propertyInfo));
    }

    public int Count => _propertyRefreshingParent.Count;
    
    public LambdaExpression CreateExpression(IViewModel<object> viewModel, PropertyInfo propertyInfo)
    {
        // The constant takes the runtime type of the view model, so properties of the concrete
        // class can be read. The result is a Func<PropertyType> lambda whose body is a property
        // access, the shape the MethodBinding constructors read a name from.
        var constantViewModelExpression = Expression.Constant(viewModel);
        var memberExpression = Expression.Property(constantViewModelExpression, propertyInfo);
        var funcType = typeof(Func<>).MakeGenericType(propertyInfo.PropertyType);
        return Expression.Lambda(funcType, memberExpression);
    }
    
    public IEnumerator<KeyValuePair<string, (int Depth, PropertyInfo PropertyInfo)>> GetEnumerator()
    {
        return _propertyRefreshingParent.GetEnumerator();
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
