/*
 * Builds and caches the property pairings between a model type and a view-model type, and caches
 * compiled accessors per PropertyInfo. RegisterBinding builds a pairing only on the first request
 * for a type pair. CreateBinding scans public properties for BindViewModelAttribute and matches
 * each one to a view-model property by name. The expression cache is filled by
 * ModelBindingInfo.CreateExpression.
 */
using System.Reflection;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// A process-wide cache of binding maps and compiled expressions. Each dictionary is locked on
/// use, so concurrent first registrations stay consistent.
/// </summary>
internal static class ModelBindingStore
{
    private static readonly Dictionary<(Type modelType,Type viewModelType),ModelBindingInfo> _store = new ();
    private static readonly Dictionary<PropertyInfo,ModelBindingExpression> _expressionStore = new();

    public static ModelBindingInfo RegisterBinding(Type modelType, Type viewModelType)
    {
        lock (_store)
        {
            if (!_store.TryGetValue((modelType, viewModelType), out var binding))
            {
                // A failure in CreateBinding throws before Add, so nothing is cached and the next
                // call tries again.
                binding = CreateBinding(modelType, viewModelType);
                _store.Add((modelType,viewModelType), binding);
            }

            return binding;
        }
    }
    
    private static ModelBindingInfo CreateBinding(Type modelType, Type viewModelType)
    {
        var modelBindingInfo = new ModelBindingInfo();
        var propertyInfos = modelType.GetProperties();
        foreach (var propertyInfo in propertyInfos)
        {
            var attribute = propertyInfo.GetCustomAttribute<BindViewModelAttribute>();
            if (attribute is null)
            {
                continue;
            }
            
            // An empty or whitespace name falls back to the model property's own name, so an
            // attribute without a name on Title binds to the view model's Title.
            var viewModelPropertyName = string.IsNullOrWhiteSpace(attribute.ViewModelPropertyName)
                ? propertyInfo.Name
                : attribute.ViewModelPropertyName;
            
            var viewModelPropertyInfo = viewModelType.GetProperty(viewModelPropertyName);
            if (viewModelPropertyInfo is null)
            {
                // AllowUnmatch skips the missing property instead of throwing.
                if(attribute.AllowUnmatch)
                    continue;
                throw new MissingMemberException($"Aucune propriété sous le nom '{viewModelPropertyName}' n'existe dans la classe '{viewModelType}'");
            }

            modelBindingInfo.Add(propertyInfo,viewModelPropertyInfo);


        }
        
        // A type pair with no bound properties yields null, and RegisterBinding caches that null
        // too, so callers get null for such pairs on every call.
        return modelBindingInfo.Count==0 ? null : modelBindingInfo;
    }

    public static bool TryGetStoredExpression(PropertyInfo propertyInfo,out ModelBindingExpression expression)
    {
        lock (_expressionStore)
            return _expressionStore.TryGetValue(propertyInfo,out expression);
    }
    
    public static void StorePropertyExpression(PropertyInfo propertyInfo, ModelBindingExpression expression)
    {
        lock (_expressionStore)
        {
            // The first stored expression wins; later ones for the same property are ignored.
            if(_expressionStore.ContainsKey(propertyInfo))
                return;
            _expressionStore.Add(propertyInfo,expression);
        }
    }
}
