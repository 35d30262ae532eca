/*
 * Keeps one entry of an ObservableDictionary in step with a view-model property. The constructor
 * compiles the view-model expression into a getter and builds a setter from its PropertyInfo.
 * Execute either pushes an explicit value into the view model, or copies the view-model value into
 * the dictionary under the fixed key.
 */
using System.Linq.Expressions;
using System.Reflection;
using ZalnoMex.Blazor.MVVM.Extensions;

namespace ZalnoMex.Blazor.MVVM;

internal class DictionaryBinding<TKey,TValue,TModel> : IBinding
{
    private readonly Func<TValue> _rightGetFunc;
    private readonly Action<TValue> _rightSetAction;
    private readonly TKey _key;
    private readonly ModelPersistMode _modelPersistMode;
    
    public DictionaryBinding(ObservableDictionary<TKey, TValue> dictionary, TKey key, 
        IViewModel<TModel> viewModel, Expression<Func<TValue>> rightExpression, 
        ViewModelBindingWay bindingWay, ModelPersistMode modelPersistMode)
    {
        BindingWay = bindingWay;
        LeftPropertyName = key.KeyRef();
        LeftObject = dictionary;
        RightObject = viewModel;
        _key = key;
        _modelPersistMode = modelPersistMode;
        _rightGetFunc = rightExpression.Compile();
        // The expression must be a plain property access such as () => vm.Name; any other body
        // fails this cast or leaves rightPropertyInfo null.
        var rightMember = (MemberExpression)rightExpression.Body;
        var rightPropertyInfo = rightMember.Member as PropertyInfo;
        RightMemberName = rightPropertyInfo.Name;
        _rightSetAction = rightPropertyInfo.CreatePropertySetAction<TValue>(RightObject);
    }

    public ViewModelBindingWay BindingWay { get; }
    
    public object LeftObject { get; }
    
    public object RightObject { get; }
    
    public string LeftPropertyName { get; }
    
    public string RightMemberName { get; }

    /// <inheritdoc />
    public void Execute(ViewModelBindingSetDirection setDirection, bool saveMode, object? explicitValue = null)
    {
        switch (setDirection)
        {
            case ViewModelBindingSetDirection.LeftToRight:
                // A null explicit value leaves the view model untouched, so null is never pushed
                // from the dictionary side.
                if(explicitValue is null)
                    return;
                _rightSetAction(((TValue)explicitValue));
                break;
            case ViewModelBindingSetDirection.RightToLeft:
                // Only TwoWay bindings write back. In OnSave mode the write waits for a save call:
                // saveMode false returns here, and saveMode true stores the current view-model
                // value under _key.
                if(BindingWay != ViewModelBindingWay.TwoWay || (_modelPersistMode==ModelPersistMode.OnSave && !saveMode))
                    return;
                var observableDictionary = LeftObject as ObservableDictionary<TKey, TValue>;
                observableDictionary[_key] = _rightGetFunc();
                break;
        }
    }
}
