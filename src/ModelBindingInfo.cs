/*
 * Holds the model/view-model property pairs for one type pair, keyed by view-model property name,
 * and compiles untyped accessors for them. Add validates each pair before storing it. Types must
 * be equal; collections implementing INotifyCollectionChanged must be read-only with Clear and
 * AddRange, and other properties must be settable. CreateModelExpression and
 * CreateViewModelExpression look the pair up by name and reuse a compiled ModelBindingExpression
 * from ModelBindingStore when one exists for that PropertyInfo. Otherwise they build, cache and
 * return a new one.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq.Expressions;
using System.Reflection;

namespace ZalnoMex.Blazor.MVVM;

internal class ModelBindingInfo : IEnumerable<KeyValuePair<string,ModelBindingPropertyInfo>>
{
    private readonly Dictionary<string, ModelBindingPropertyInfo> _propertyInfos = 
        new Dictionary<string, ModelBindingPropertyInfo>();
    
    public int Count => _propertyInfos.Count;

    public bool Contains(string propertyName) => _propertyInfos.ContainsKey(propertyName);

    public void Add(PropertyInfo modelPropertyInfo, PropertyInfo viewModelPropertyInfo)
    {
        // Pairs are keyed by the view-model name, so two model properties pointing to the same
        // view-model property are rejected here.
        if (Contains(viewModelPropertyInfo.Name))
            throw new InvalidOperationException(
                $"La property '{viewModelPropertyInfo.Name}' de la ViewModel '{modelPropertyInfo.DeclaringType}' ne peut pas être bind plusieurs fois. Veillez à ne pas fournir plusieurs fois le même nom de property dans les attributs '{typeof(BindViewModelAttribute)}' du model.");
        // Types must match exactly and no conversion is done, so int against long fails here.
        if (modelPropertyInfo.PropertyType != viewModelPropertyInfo.PropertyType)
            throw new InvalidOperationException($"Le type de la property {modelPropertyInfo.DeclaringType}.{modelPropertyInfo.Name} ({modelPropertyInfo.PropertyType}) " +
                                                $"est différent de celui de de la property {viewModelPropertyInfo.DeclaringType}.{viewModelPropertyInfo.Name} ({viewModelPropertyInfo.PropertyType}).");
        // Collections are synchronised by content: the set delegate built in CreateExpression
        // calls Clear and then AddRange on the existing instance. So both methods must exist, and
        // neither side may have a setter.
        if (typeof(INotifyCollectionChanged).IsAssignableFrom(modelPropertyInfo.PropertyType))
        {
            if (modelPropertyInfo.PropertyType.GetMethod("AddRange") == null)
                throw new InvalidOperationException($"La propriété '{modelPropertyInfo.Name}' du type '{modelPropertyInfo.DeclaringType}' " +
                                                    $"doit posséder une méthode 'Addrange'");

            if (modelPropertyInfo.PropertyType.GetMethod("Clear") == null)
                throw new InvalidOperationException($"La propriété '{modelPropertyInfo.Name}' du type '{modelPropertyInfo.DeclaringType}' " +
                                                    $"doit posséder une méthode 'Clear'");

            if (modelPropertyInfo.CanWrite)
                throw new InvalidOperationException($"La propriété '{modelPropertyInfo.Name}' du type '{modelPropertyInfo.DeclaringType}' " +
                                                    $"ne peut pas posséder d'accesseur set");

            if (viewModelPropertyInfo.CanWrite)
                throw new InvalidOperationException($"La propriété '{viewModelPropertyInfo.Name}' du type '{viewModelPropertyInfo.DeclaringType}' " +
                                                    $"ne peut pas posséder d'accesseur set");
        }
        else
        {
            // Plain properties are synchronised by assignment, so both sides need a setter.
            if(!modelPropertyInfo.CanWrite)
                throw new InvalidOperationException($"La propriété '{modelPropertyInfo.Name}' du type '{modelPropertyInfo.DeclaringType}' " +
                                                    $"doit posséder un accesseur set");
            if(!viewModelPropertyInfo.CanWrite)
                throw new InvalidOperationException($"La propriété '{viewModelPropertyInfo.Name}' du type '{viewModelPropertyInfo.DeclaringType}' " +
                                                    $"doit posséder un accesseur set");
        }

        ModelBindingPropertyInfo modelBindingPropertyInfo = new()
        {
            ModelPropertyInfo = modelPropertyInfo,
            ViewModelPropertyInfo = viewModelPropertyInfo,
        };
        // The earlier Contains check means this Add never meets a duplicate key.
        _propertyInfos.Add(modelBindingPropertyInfo.PropertyName, modelBindingPropertyInfo);
    }
    
    public ModelBindingExpression CreateModelExpression(string propertyName, object model)
    {
        return CreateExpression(propertyName, model, true);
    }
    public ModelBindingExpression CreateViewModelExpression(string propertyName, object viewModel)
    {
        return CreateExpression(propertyName, viewModel, false);
    }

    private ModelBindingExpression CreateExpression(string propertyName, object @object, bool isModel)
    {
        var propertyInfo = GetProperty(propertyName,isModel);
        // Cached per PropertyInfo, so every later object bound through the same property gets the
        // same delegates.
        if(ModelBindingStore.TryGetStoredExpression(propertyInfo, out var expression))
            return expression;
        
        // The parameter is typed object and cast with TypeAs to the runtime type of the object
        // given now, so the delegates accept any object reference.
        var objectType = @object.GetType();
        var parameterExpression = Expression.Parameter(typeof(object), isModel ? "objectModel" : "objectViewModel");
        var unaryExpression = Expression.TypeAs(parameterExpression, objectType);
        Expression propertyExpression = Expression.Property(unaryExpression, propertyInfo);

        Func<object, object> getLambdaFunc;
        Action<object, object> reassignLambdaAction;
        bool isSingleValueProperty; 
        
        // Collection branch: the getter returns the collection itself. The setter clears the
        // target's collection, then calls AddRange with the new value converted to the property
        // type. Example: setting a list holding 1, 2 onto a list holding 7 leaves 1, 2 in the
        // target instance.
        if (typeof(INotifyCollectionChanged).IsAssignableFrom(propertyInfo.PropertyType))
        {
            isSingleValueProperty = false;
            var getLambdaExpression = Expression.Lambda<Func<object, object>>(propertyExpression, parameterExpression);
            getLambdaFunc = getLambdaExpression.Compile();
            
            var parameterExpressionPropertyValue =
                Expression.Parameter(typeof(object), "propertyValue");
            var convertNewValueExpression =
                Expression.Convert(parameterExpressionPropertyValue, propertyInfo.PropertyType);
            
            var clearMethodInfo = propertyInfo.PropertyType.GetMethod("Clear");
            var clearMethodCallExpression = Expression.Call(propertyExpression, clearMethodInfo);
            
            var addRangeMethodInfo = propertyInfo.PropertyType.GetMethod("AddRange");
            var addRangeCallExpression = Expression.Call(propertyExpression, addRangeMethodInfo, convertNewValueExpression);

            // Clear must run before AddRange; otherwise the old items would stay ahead of the new
            // ones.
            var blockExpression = Expression.Block(clearMethodCallExpression, addRangeCallExpression);
            
            var reassignLambdaExpression = Expression.Lambda<Action<object, object>>(blockExpression, parameterExpression, parameterExpressionPropertyValue);
            reassignLambdaAction = reassignLambdaExpression.Compile();
        }
        else
        {
            isSingleValueProperty = true;
        
            // Value types must be boxed so the body fits Func<object, object>; reference types
            // convert implicitly.
            if (propertyInfo.PropertyType.IsValueType)
                propertyExpression = Expression.Convert(propertyExpression,typeof(object));
        
            var getLambdaExpression = Expression.Lambda<Func<object, object>>(propertyExpression, parameterExpression);
            getLambdaFunc = getLambdaExpression.Compile();
        
            var parameterExpressionPropertyValue =
                Expression.Parameter(typeof(object), "propertyValue");
            var convertNewValueExpression =
                Expression.Convert(parameterExpressionPropertyValue, propertyInfo.PropertyType);
        
            // A second property access is built as the assignment target, because
            // propertyExpression may now be wrapped in the boxing conversion and can no longer be
            // assigned.
            var accessorPropertyExpression = Expression.Property(unaryExpression, propertyInfo);
            var assignExpression = Expression.Assign(accessorPropertyExpression, convertNewValueExpression);
            var reassignLambdaExpression = Expression.Lambda<Action<object, object>>(assignExpression, parameterExpression, parameterExpressionPropertyValue);
            reassignLambdaAction = reassignLambdaExpression.Compile();
        }
        
        // Property marks a plain value, and Collection a collection synchronised by content.
        var modelBindingExpression = new ModelBindingExpression(isSingleValueProperty ? ModelBindingExpressionType.Property: ModelBindingExpressionType.Collection,
            propertyName, getLambdaFunc, reassignLambdaAction);
        // If another thread stored an expression first, the store keeps that one and this call
        // still returns its own equivalent instance.
        ModelBindingStore.StorePropertyExpression(propertyInfo,modelBindingExpression);
        
        return modelBindingExpression;

    }
    
    private PropertyInfo GetProperty(string propertyName, bool isModel)
    {
        // An unregistered name throws KeyNotFoundException from the dictionary indexer.
        var propertyInfo = _propertyInfos[propertyName];
        return isModel ? propertyInfo.ModelPropertyInfo : propertyInfo.ViewModelPropertyInfo;
    }

    public IEnumerator<KeyValuePair<string, ModelBindingPropertyInfo>> GetEnumerator()
    {
        return _propertyInfos.GetEnumerator();
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
