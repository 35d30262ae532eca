/*
 * Synchronises a model property with a view-model property in both directions. The generic form
 * compiles typed getters and builds setters from expressions. The non-generic form takes
 * ready-made delegates from ModelBindingExpression and passes the model or view model to them as
 * the target. In both forms, LeftToRight always copies model to view model, while RightToLeft
 * copies back only when the persist mode allows it.
 */
using System.Linq.Expressions;
using System.Reflection;
using ZalnoMex.Blazor.MVVM.Extensions;

namespace ZalnoMex.Blazor.MVVM;

internal class ModelBinding<TModel,TValue> : IBinding
{
    private readonly Func<TValue> _getModelPropertyValueFunc;
    private readonly Func<TValue> _getViewModelPropertyValueFunc;
    private readonly Action<TValue> _setModelPropertyValueAction;
    private readonly Action<TValue> _setViewModelPropertyValueAction;
    private readonly ModelPersistMode _persistMode;

    public ModelBinding(TModel model, IViewModel<TModel> viewModel,
        Expression<Func<TValue>> modelExpression,
        Expression<Func<TValue>> viewModelExpression,
        ModelPersistMode persistMode)
    {
        // Model bindings are always two-way; the way is fixed here rather than passed in.
        BindingWay = ViewModelBindingWay.TwoWay;
        LeftObject = model;
        RightObject = viewModel;
        _persistMode = persistMode;
        
        // Getters are compiled once here; each Execute reads the current values through them.
        _getModelPropertyValueFunc = modelExpression.Compile();
        _getViewModelPropertyValueFunc = viewModelExpression.Compile();

        // Both expressions must be property accesses; their property names become the left and
        // right member names.
        var modelMemberExpression = (MemberExpression)modelExpression.Body;
        var modelPropertyInfo = modelMemberExpression.Member as PropertyInfo;
        LeftPropertyName = modelPropertyInfo.Name;
        _setModelPropertyValueAction = modelPropertyInfo.CreatePropertySetAction<TValue>(LeftObject);
       

        var viewModelMemberExpression = (MemberExpression)viewModelExpression.Body;
        var viewModelPropertyInfo = viewModelMemberExpression.Member as PropertyInfo;
        RightMemberName = viewModelPropertyInfo.Name;
        _setViewModelPropertyValueAction = viewModelPropertyInfo.CreatePropertySetAction<TValue>(RightObject);
    }
    
    public ViewModelBindingWay BindingWay { get; }
    
    public object LeftObject { get; }
    
    public object RightObject { get; }
    
    public string LeftPropertyName { get; }
    
    public string RightMemberName { get; }
    
    public void Execute(ViewModelBindingSetDirection setDirection, bool saveMode, object? explicitValue = null)
    {
        switch (setDirection)
        {
            case ViewModelBindingSetDirection.LeftToRight:
                _setViewModelPropertyValueAction(_getModelPropertyValueFunc());
                break;
            case ViewModelBindingSetDirection.RightToLeft:
                // Writes back when the mode is OnChange or when the call comes from a save. OnSave
                // with saveMode false does nothing, and OnSave with saveMode true writes. Both
                // operands of the non-short-circuit | are plain booleans, so the result is the
                // same as with ||.
                if (_persistMode == ModelPersistMode.OnChange| saveMode)
                    _setModelPropertyValueAction(_getViewModelPropertyValueFunc());
                break;
        }
    }
}

internal class ModelBinding<TModel> : IBinding
{
    /// <summary>
    /// These delegates take the target object as their first argument, so a compiled delegate can
    /// be shared through the expression cache across instances.
    /// </summary>
    private readonly Func<object,object> _getModelPropertyValueFunc;
    private readonly Func<object,object> _getViewModelPropertyValueFunc;
    private readonly Action<object,object> _setModelPropertyValueAction;
    private readonly Action<object, object> _setViewModelPropertyValueAction;
    private readonly ModelPersistMode _persistMode;

    public ModelBinding(TModel model, IViewModel<TModel> viewModel,
        ModelBindingExpression modelExpression,
        ModelBindingExpression viewModelExpression,
        ModelPersistMode persistMode)
    {
        BindingWay = ViewModelBindingWay.TwoWay;
        LeftObject = model;
        RightObject = viewModel;
        _persistMode = persistMode;


        LeftPropertyName = modelExpression.PropertyName;
        _getModelPropertyValueFunc = modelExpression.GetDelegate;
        _setModelPropertyValueAction = modelExpression.SetDelegate;


        RightMemberName = viewModelExpression.PropertyName;
        _getViewModelPropertyValueFunc = viewModelExpression.GetDelegate;
        _setViewModelPropertyValueAction = viewModelExpression.SetDelegate;
    }

    public ViewModelBindingWay BindingWay { get; }

    public object LeftObject { get; }

    public object RightObject { get; }

    public string LeftPropertyName { get; }
    public string RightMemberName { get; }

    public void Execute(ViewModelBindingSetDirection setDirection, bool saveMode, object? explicitValue = null)
    {
        switch (setDirection)
        {
            case ViewModelBindingSetDirection.LeftToRight:
                // For a collection property, this set delegate clears the view-model collection
                // and refills it from the model's, keeping the same collection instance.
                _setViewModelPropertyValueAction(RightObject, _getModelPropertyValueFunc(LeftObject));
                break;
            case ViewModelBindingSetDirection.RightToLeft:
                // Same persist rule as in the generic form.
                if (_persistMode == ModelPersistMode.OnChange | saveMode)
                    _setModelPropertyValueAction(LeftObject, _getViewModelPropertyValueFunc(RightObject));
                break;
        }
    }
}
