namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// A per-view-type cache telling whether the view model overrides
/// <see cref="WithBindingViewModelBase{TModel}.OnLocationChangingAsync"/>, locked on registration.
/// </summary>
internal static class LocationChangingRegisterStore
{
    private static readonly Dictionary<Type, bool> _store = new();

    public static bool Register(Type viewType)
    {
        lock (_store)
        {
            if (_store.TryGetValue(viewType, out var overridden))
                return overridden;

            // The view model type is the first generic argument of the ViewBase the view derives from.
            var baseType = viewType;
            while (baseType != null && !(baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(ViewBase<,>)))
                baseType = baseType.BaseType;

            var method = baseType?.GetGenericArguments()[0].GetMethod(nameof(WithBindingViewModelBase<object>.OnLocationChangingAsync), new[] { typeof(LocationChangingEventArgs) });
            overridden = method != null && method.GetBaseDefinition().DeclaringType != method.DeclaringType;
            _store.Add(viewType, overridden);

            return overridden;
        }
    }

    public static void SetupRegistration<TViewModel, TModel>(IView<TViewModel, TModel> view, INavigationService navigationService)
        where TViewModel : class, IViewModel<TModel> where TModel : class
    {
        if (!Register(view.GetType()) || navigationService is not NavigationService ns || view.ViewModel is not WithBindingViewModelBase<TModel> viewModel)
            return;

        ns.RegisterToLocationChanging(view.Url, viewModel.OnLocationChangingAsync);
    }
}
