/*
 * Binds a property of one view model to a property of another, with optional conversion between
 * their value types. The constructor compiles getters for both sides and builds a setter for the
 * right side; it builds one for the left side only for TwoWay bindings. Execute copies in the
 * requested direction. It casts directly when the two value types are equal and otherwise applies
 * the matching converter.
 */
using System.Linq.Expressions;
using ZalnoMex.Blazor.MVVM.Extensions;
using System.Reflection;

namespace ZalnoMex.Blazor.MVVM;

internal class PropertyBinding<TLeftModel,TRightModel,TLeftValue,TRightValue> : IBinding
{
    private readonly Func<TLeftValue> _getLeftPropertyValueFunc;
    private readonly Func<TRightValue> _getRightPropertyValueFunc;
    private readonly Action<TLeftValue> _setLeftPropertyValueAction;
    private readonly Action<TRightValue> _setRightPropertyValueAction;
    private readonly Converter<TLeftValue, TRightValue> _leftToRightConverter;
    private readonly Converter<TRightValue, TLeftValue> _rightToLeftConverter;
    
    public PropertyBinding(IViewModel<TLeftModel> leftViewModel, 
        IViewModel<TRightModel> rightViewModel, Expression<Func<TLeftValue>> leftExpression, 
        Expression<Func<TRightValue>> rightExpression, ViewModelBindingWay bindingWay, 
        Converter<TLeftValue, TRightValue> leftToRightConverter, Converter<TRightValue, TLeftValue> rightToLeftConverter)
    {
        BindingWay = bindingWay;
        LeftObject = leftViewModel;
        RightObject = rightViewModel;
        // Converters are used only when TLeftValue and TRightValue differ.
        _leftToRightConverter = leftToRightConverter;
        _rightToLeftConverter = rightToLeftConverter;
        _getLeftPropertyValueFunc = leftExpression.Compile();
        _getRightPropertyValueFunc = rightExpression.Compile();
        
        // Both expressions must be property accesses; other bodies fail the cast or leave the
        // PropertyInfo null.
        var leftMemberExpression = (MemberExpression)leftExpression.Body;
        var leftPropertyInfo = leftMemberExpression.Member as PropertyInfo;
        LeftPropertyName = leftPropertyInfo.Name;
        // Outside TwoWay the left setter is not built, and the field stays null.
        if(BindingWay == ViewModelBindingWay.TwoWay)
            _setLeftPropertyValueAction = leftPropertyInfo.CreatePropertySetAction<TLeftValue>(LeftObject);

        var rightMemberExpression = (MemberExpression)rightExpression.Body;
        var rightPropertyInfo = rightMemberExpression.Member as PropertyInfo;
        RightMemberName = rightPropertyInfo.Name;
        _setRightPropertyValueAction = rightPropertyInfo.CreatePropertySetAction<TRightValue>(RightObject);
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
                var leftPropertyValue = _getLeftPropertyValueFunc();
                // Equal types pass through a cast via object, which the compiler needs for generic
                // parameters. Example: int to string with a converter mapping 5 to "5" sets the
                // right property to "5".
                if (typeof(TLeftValue) == typeof(TRightValue))
                    _setRightPropertyValueAction((TRightValue)(object)leftPropertyValue);
                else
                    _setRightPropertyValueAction(_leftToRightConverter(leftPropertyValue));
                break;
            case ViewModelBindingSetDirection.RightToLeft:
                // Reverses the flow: reads the right property and writes the left one, using the
                // right-to-left converter when the types differ.
                var rightPropertyValue = _getRightPropertyValueFunc();
                if (typeof(TLeftValue) == typeof(TRightValue))
                    _setLeftPropertyValueAction((TLeftValue)(object)rightPropertyValue);
                else
                    _setLeftPropertyValueAction(_rightToLeftConverter(rightPropertyValue));
                break;
        }
    }
}
