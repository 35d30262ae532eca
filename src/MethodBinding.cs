/*
 * Binds a view-model property on the left to a method call on the right. Each constructor compiles
 * the method-call expression and keeps the left property's name; the four-parameter form also
 * compiles a getter and keeps a converter. Execute ignores direction and save mode. The first two
 * forms just call the method with its captured arguments. The third reads the left property and
 * hands its value to the method, converted when the types differ.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace ZalnoMex.Blazor.MVVM;

internal class MethodBinding<TLeftModel,TRightModel> : IBinding 
{
    private readonly Action _callMethodAction;

    public MethodBinding(IViewModel<TLeftModel> leftViewModel, IViewModel<TRightModel> rightViewModel, LambdaExpression leftExpression,
        Expression<Action> rightExpression,
        ViewModelBindingWay bindingWay)
    {
        BindingWay = bindingWay;
        LeftObject = leftViewModel;
        RightObject = rightViewModel;
        _callMethodAction = rightExpression.Compile();
        
        // The left expression must be a property access; only its name is kept, and in this form
        // the lambda itself is never compiled.
        var leftMember = (MemberExpression)leftExpression.Body;
        var leftPropertyInfo = leftMember.Member as PropertyInfo;
        LeftPropertyName = leftPropertyInfo.Name;
        
        // The right body must be a method call, e.g. () => vm.Reload(); its name becomes
        // RightMemberName.
        var rightMember = (MethodCallExpression)rightExpression.Body;
        var rightMethodInfo = rightMember.Method;
        RightMemberName = rightMethodInfo.Name;
    }

    public ViewModelBindingWay BindingWay { get; }
    
    public object LeftObject { get; }
    
    public object RightObject { get; }
    
    public string LeftPropertyName { get; }
    
    public string RightMemberName { get; }
    
    public void Execute(ViewModelBindingSetDirection setDirection, bool saveMode, object? explicitValue = null)
    {
        // Direction, saveMode and explicitValue are ignored; every execution just runs the
        // compiled call.
        _callMethodAction();
    }
}

internal class MethodBinding<TLeftModel,TRightModel,TValue> : IBinding 
{
    private readonly Action _callMethodAction;
    
    public MethodBinding(IViewModel<TLeftModel> leftViewModel, IViewModel<TRightModel> rightViewModel, 
        Expression<Func<TValue>> leftExpression,
        Expression<Action> rightExpression,
        ViewModelBindingWay bindingWay)
    {
        BindingWay = bindingWay;
        LeftObject = leftViewModel;
        RightObject = rightViewModel;
        
        _callMethodAction = rightExpression.Compile();
        
        var leftMember = (MemberExpression)leftExpression.Body;
        var leftPropertyInfo = leftMember.Member as PropertyInfo;
        LeftPropertyName = leftPropertyInfo.Name;
        
        var rightMember = (MethodCallExpression)rightExpression.Body;
        var rightMethodInfo = rightMember.Method;
        RightMemberName = rightMethodInfo.Name;
    }
    
    public ViewModelBindingWay BindingWay { get; }
    
    public object LeftObject { get; }
    
    public object RightObject { get; }
    
    public string LeftPropertyName { get; }
    
    public string RightMemberName { get; }
    public void Execute(ViewModelBindingSetDirection setDirection, bool saveMode, object? explicitValue = null)
    {
        // As in the untyped form, the typed left expression only supplies a name, and the call
        // runs regardless of direction.
        _callMethodAction();
    }
}

internal class MethodBinding<TLeftModel,TRightModel,TLeftValue,TRightValue> : IBinding 
{
    private readonly Func<TLeftValue> _getPropertyValueFunc;
    private readonly Action<TRightValue> _callMethodAction;
    /// <summary>
    /// Used only when TLeftValue and TRightValue differ; with equal types the value is passed
    /// through unchanged.
    /// </summary>
    private readonly Converter<TLeftValue, TRightValue> _converter;
    
    public MethodBinding(IViewModel<TLeftModel> leftViewModel, IViewModel<TRightModel> rightViewModel, 
        Expression<Func<TLeftValue>> leftExpression,
        Expression<Action<TRightValue>> rightExpression,
        ViewModelBindingWay bindingWay, Converter<TLeftValue,TRightValue> converter)
    {
        BindingWay = bindingWay;
        LeftObject = leftViewModel;
        RightObject = rightViewModel;
        _converter = converter;
        _getPropertyValueFunc = leftExpression.Compile();
        _callMethodAction = rightExpression.Compile();
        
        var leftMember = (MemberExpression)leftExpression.Body;
        var leftPropertyInfo = leftMember.Member as PropertyInfo;
        LeftPropertyName = leftPropertyInfo.Name;
        
        var rightMember = (MethodCallExpression)rightExpression.Body;
        var rightMethodInfo = rightMember.Method;
        RightMemberName = rightMethodInfo.Name;
    }
    
    public ViewModelBindingWay BindingWay { get; }
    
    public object LeftObject { get; }
    
    public object RightObject { get; }
    
    public string LeftPropertyName { get; }
    
    public string RightMemberName { get; }
    public void Execute(ViewModelBindingSetDirection setDirection, bool saveMode, object? explicitValue = null)
    {
        // The left value is read fresh on every execution, not captured at construction.
        var leftPropertyValue = _getPropertyValueFunc();
        // The detour through object lets the compiler accept a cast between two generic types, and
        // it succeeds because the types were just checked equal. Example: with int on the left and
        // string on the right, a converter turning 5 into "5" makes the method receive "5".
        if (typeof(TLeftValue) == typeof(TRightValue))
            _callMethodAction((TRightValue)(object)leftPropertyValue);
        else
            _callMethodAction(_converter(leftPropertyValue));
    }
}
