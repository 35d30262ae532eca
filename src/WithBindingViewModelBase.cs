using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using ZalnoMex.Blazor.MVVM.Extensions;
using ZalnoMex.Blazor.MVVM.Helpers;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Abstract base for a screen view model over a TModel record: it runs create, validate, save and
/// delete, keeps the parent and child tree, and links properties, methods and dictionary entries to
/// other view models. The rules about when a model is created, how it is persisted and whether a
/// failed save is undone come from virtual members that subclasses override.
/// </summary>
public abstract class WithBindingViewModelBase<TModel> : IViewModel<TModel>, IDisposable
    where TModel : class
{
    private readonly List<IBinding> _bindings = new List<IBinding>();
    private int _key;
    private Action _stateHasChanged;
    private List<IViewModel<object>> _childrenViewModels;
    private ViewModelSavingState _savingState;
    private EditContext _editContext;
    #region properties

    /// <summary>
    /// La fonction Func TModel -> int qui
    /// est utilisée par défaut pour l'accesseur Key (uniquement son get)
    /// </summary>
    public Func<TModel, int> KeySelector { get; set; } = ViewHelper.DefaultModelKeySelector<TModel>();

    /// <summary>
    /// Noms des propriétés associés aux collections observées.
    /// </summary>
    internal Dictionary<object, string> CollectionPropertyNames { get; } = new Dictionary<object, string>();
    #endregion

    #region events
    /// <inheritdoc />
    public event EventHandler<ViewModelPropertyChangedEventArgs> PropertyChanged;

    /// <inheritdoc />
    public event EventHandler<ViewModelCollectionChangedEventArgs> CollectionChanged;

    /// <inheritdoc />
    public event Action CreateStart;

    /// <inheritdoc />
    public event Action CreateEnd;

    /// <inheritdoc />
    public event Action SaveStart;

    /// <inheritdoc />
    public event Action SaveEnd;

    /// <inheritdoc />
    public event Action DeleteStart;

    /// <inheritdoc />
    public event Action DeleteEnd;

    /// <inheritdoc />
    public event Func<IViewModel<object>, Task> CreateSuccess;

    /// <inheritdoc />
    public event Func<IViewModel<object>, Task> SaveSuccess;

    /// <inheritdoc />
    public event Func<IViewModel<object>, Task> DeleteSuccess;

    /// <inheritdoc />
    public event Func<IErrorReturn, Task> CreateError;

    /// <inheritdoc />
    public event Func<IErrorReturn, Task> SaveError;

    /// <inheritdoc />
    public event Func<IErrorReturn, Task> DeleteError;
    #endregion

    #region abstract members
    /// <summary>
    /// Binde une propriété du modèle à une propriété du view model.
    /// </summary>
    public abstract void BindModel<TValue>(Expression<Func<TValue>> modelExpression, Expression<Func<TValue>> viewModelExpression, ModelPersistMode persistMode);

    /// <summary>
    /// Binde un élément d'un <see cref="ObservableDictionary{TKey, TValue}"/> à une propriété du modèle.
    /// </summary>
    public abstract void BindModelDictionary<TKey, TValue>(ObservableDictionary<TKey, TValue> dictionary, TKey key, Expression<Func<TValue>> rightExpression, ModelPersistMode modelPersistMode);

    /// <summary>
    /// Défini le modèle du view model.
    /// </summary>
    public abstract void SetModel(TModel model);

    /// <summary>
    /// Corps fonctionnel de la méthode CreateAsync.
    /// </summary>
    internal abstract Task<bool> InternalCreateAsync();

    /// <summary>
    /// Noms des propriétés du modèle qui ont changé.
    /// </summary>
    internal abstract IEnumerable<string> ChangedModelProperties();

    /// <summary>
    /// Implémentation interne de la définition d'une propriété.
    /// </summary>
    internal abstract void InternalSetProperty(string propertyName);

    /// <summary>
    /// Implémentation interne de la modification d'une collection.
    /// </summary>
    internal abstract void InternalModifyCollection(string propertyName, NotifyCollectionChangedEventArgs args);
    #endregion

    #region implementation IViewModel

    /// <inheritdoc />
    public abstract TModel Model { get; protected set; }

    /// <inheritdoc />
    public int Key
    {
        get => _key;
        set
        {
            // The key can be set only once. After it holds a value other than 0, further sets are
            // ignored. Setting it to 0 leaves it unset, so a later set still succeeds.
            if (_key != 0)
                return;
            _key = value;
        }
    }

    /// <inheritdoc />
    public EditContext EditContext
    {
        get => _editContext;
        set
        {
            if (_editContext == value)
                return;
            _editContext = value;
        }
    }

    /// <inheritdoc />
    public Action StateHasChanged
    {
        get => _stateHasChanged;
        set
        {
            // The first callback to be set is kept, and later ones are ignored. A null value
            // leaves it unset.
            if (_stateHasChanged is not null)
                return;
            _stateHasChanged = value;
        }
    }

    /// <inheritdoc />
    public IViewModel<object> ParentViewModel { get; set; }

    /// <inheritdoc />
    public IList<IViewModel<object>> ChildrenViewModels
    {
        get
        {
            if (_childrenViewModels == null)
                _childrenViewModels = new List<IViewModel<object>>();
            return _childrenViewModels;
        }
    }

    /// <inheritdoc />
    public virtual CreateModelOn CreateModelOn => CreateModelOn.Initialized;

    /// <inheritdoc />
    public virtual ModelPersistMode ModelPersistMode => ModelPersistMode.OnSave;

    /// <inheritdoc />
    public ViewModelSavingState SavingState
    {
        // Only the root owns a saving state. A child always reads its parent's state, so IsSaving
        // and CanSave reflect the save of the whole tree.
        get
        {
            if (ParentViewModel != null)
                return ParentViewModel.SavingState;
            return _savingState;
        }
        internal set => _savingState = value;
    }

    /// <inheritdoc />
    public bool IsSaving => SavingState.IsSaving;

    /// <inheritdoc />
    public bool IsLoading { get; internal set; } = true;

    /// <inheritdoc />
    public bool IsDeleting { get; internal set; }

    /// <inheritdoc />
    public bool IsSelfOrChildrenLoading => IsLoading || ChildrenViewModels.Any(a => a.IsSelfOrChildrenLoading);

    /// <inheritdoc />
    public int Level { get; private set; }

    /// <summary>
    /// Si <see langword="true"/> le contenu du modèle en cour de modification quand le
    /// <see cref="ViewModelSavingState"/> sera défait.
    /// </summary>
    protected virtual bool RollbackOnSaveError => false;

    /// <inheritdoc />
    internal bool InternalCanSave { get; set; }
    #endregion

    #region implementation IViewModel methods

    /// <summary>
    /// Valide le EditContext courant et toutes les instances de Editform des view model enfants.
    /// </summary>
    /// <returns></returns>
    public async Task<bool> ValidateAsync()
    {
        bool ok = true;
        foreach (var child in ChildrenViewModels)
        {
            // The '&' operator is not short-circuit, so every child is validated even after one
            // has failed. This lets all forms show their errors at the same time. This EditContext
            // is skipped whenever any child fails.
            ok = await child.ValidateAsync() & ok;
        }

        if (!ok)
            return false;

        //Si pas d'edit context, return true
        if (EditContext is null)
            return true;

        //Sinon on valide
        return await EditContext.ValidateAsync();
    }

    /// <inheritdoc />
    public TModel FindModelInParent()
    {
        var parentViewModelItems = ParentViewModel as IViewModelList<TModel>;
        if (parentViewModelItems == null)
            return default;
        return parentViewModelItems.SearchItem(Key);
    }

    /// <inheritdoc />

    public virtual bool CanCreate() => true;

    /// <inheritdoc />
    public virtual bool CanSave() => !IsSaving && ((_childrenViewModels == null || !_childrenViewModels.Any()) || (_childrenViewModels != null && _childrenViewModels.Any(a => a.CanSave())));

    /// <inheritdoc />
    public virtual bool CanDelete() => true;

    /// <inheritdoc />
    public void Refresh()
    {
        StateHasChanged?.Invoke();
    }
    #endregion

    #region life cycle events
    /// <summary>
    /// These flags guard against repeated lifecycle calls, and each one is set the first time its
    /// handler runs.
    /// </summary>
    protected bool Initialized { get; private set; }

    protected bool InitializedAsync { get; private set; }

    protected bool ParametersSets { get; private set; }

    protected bool ParametersSetsAsync { get; private set; }

    protected bool FirstRendered { get; private set; }

    protected bool FirstRenderedAsync { get; private set; }
    #endregion
    #region implementation
    /// <summary>
    /// Libération des ressources managées.
    /// </summary>
    protected virtual void DisposeManagedResources() { }

    /// <summary>
    /// Appelée avant de quitter la page de la vue par <see cref="INavigationService.NavigateTo"/> ;
    /// <see langword="false"/> annule la navigation.
    /// </summary>
    public virtual Task<bool> OnLocationChangingAsync(LocationChangingEventArgs args) => Task.FromResult(true);
    #endregion

    #region BindViewModel
    public void BindViewModel<TRightModel, TValue>(IViewModel<TRightModel> rightViewModel, Expression<Func<TValue>> leftExpression, Expression<Func<TValue>> rightExpression, ViewModelBindingWay bindingWay)
    {
        AddBinding<TRightModel, TValue, TValue>(rightViewModel, leftExpression, rightExpression, bindingWay, null, null);
    }

    public void BindViewModel<TRightModel, TLeftValue, TRightValue>(IViewModel<TRightModel> rightViewModel, Expression<Func<TLeftValue>> leftExpression, Expression<Func<TRightValue>> rightExpression, ViewModelBindingWay bindingWay, Converter<TLeftValue, TRightValue> leftToRightConverter, Converter<TRightValue, TLeftValue> rightToLeftConverter)
    {
        AddBinding(rightViewModel, leftExpression, rightExpression, bindingWay, leftToRightConverter, rightToLeftConverter);
    }

    public void BindViewModel<TRightModel, TLeftValue>(IViewModel<TRightModel> rightViewModel, Expression<Func<TLeftValue>> leftExpression, Expression<Action> rightExpression, ViewModelBindingWay bindingWay)
    {
        AddBinding(rightViewModel, leftExpression, rightExpression, bindingWay);
    }

    public void BindViewModel<TRightModel, TLeftValue>(IViewModel<TRightModel> rightViewModel, Expression<Func<TLeftValue>> leftExpression, Expression<Action<TLeftValue>> rightExpression, ViewModelBindingWay bindingWay)
    {
        AddBinding<TRightModel, TLeftValue, TLeftValue>(rightViewModel, leftExpression, rightExpression, bindingWay, null);
    }

    public void BindViewModel<TRightModel, TLeftValue, TRightValue>(IViewModel<TRightModel> rightViewModel, Expression<Func<TLeftValue>> leftExpression, Expression<Action<TRightValue>> rightExpression, ViewModelBindingWay bindingWay, Converter<TLeftValue, TRightValue> converter)
    {
        AddBinding(rightViewModel, leftExpression, rightExpression, bindingWay, converter);
    }

    private void BindViewModel<TRightModel>(IViewModel<TRightModel> rightViewModel, LambdaExpression leftExpression, Expression<Action> rightExpression, ViewModelBindingWay bindingWay)
    {
        AddBinding(rightViewModel, leftExpression, rightExpression, bindingWay);
    }
    #endregion

    #region BindViewModelDictionary
    /// <summary>
    /// Bindes an <see cref="ObservableDictionary{TKey, TValue}"/> element to another item of any <see cref="IViewModel{TModel}"/> model
    /// with <see cref="ModelPersistMode.OnChange"/> mode.
    /// </summary>
    /// <typeparam name="TKey">Le type de clé du dictionnaire</typeparam>
    /// <typeparam name="TValue">Le type de valeur accessible dans le dictionnaire via le binding.</typeparam>
    /// <param name="dictionary">Dictionnaire</param>
    /// <param name="key">Clé de l'élément du dictionnaire à binder</param>
    /// <param name="rightExpression">Le binding de du view model de destination</param>
    /// <param name="bindingWay">Direction du binding</param>
    public void BindViewModelDictionary<TKey, TValue>(ObservableDictionary<TKey, TValue> dictionary, TKey key, Expression<Func<TValue>> rightExpression, ViewModelBindingWay bindingWay)
    {
        AddBinding<TKey, TValue, TModel>(dictionary, key, this, rightExpression, bindingWay);
    }

    #endregion

    #region life cycle
    /// <summary>
    /// Méthode appelée à l'initialisation du view model.
    /// </summary>
    public virtual void OnInitialized()
    {
        // Each lifecycle handler runs only once, even if the component calls it again. Here the
        // root creates the saving state and a child attaches itself to its parent.
        if (Initialized)
            return;
        Initialized = true;
        if (ParentViewModel is null)
        {
            //Self creation of view
            SavingState = new ViewModelSavingState();
            SavingState.SaveModeChanged += SavingState_SaveModeChanged;
        }
        else
        {
            // A child is one level deeper than its parent. For example, a child of the root has
            // Level 1.
            Level = ParentViewModel.Level + 1;
            ParentViewModel.AddChild(this);
            var refreshParentInfo = RefreshParentStore.RegisterViewModel(GetType());
            if (refreshParentInfo == null)
                return;

            // Each registered entry gives a level count, and the walk climbs that many minus one
            // steps up the parent chain. It stops at the root if the chain is shorter. For
            // example, a count of 1 binds to the direct parent, and a count of 3 binds to the
            // grandparent's parent. The chosen ancestor is then refreshed one-way when the bound
            // property changes.
            foreach (var item in refreshParentInfo)
            {
                var parentVm = ParentViewModel;
                var level = item.Value.Depth;
                while (--level > 0)
                {
                    if (parentVm.ParentViewModel is null)
                        break;
                    parentVm = parentVm.ParentViewModel;
                }
                BindViewModel<object>(parentVm, refreshParentInfo.CreateExpression(this, item.Value.PropertyInfo), () => parentVm.Refresh(), ViewModelBindingWay.OneWay);
            }
        }
    }

    /// <summary>
    /// Méthode appelée à l'initialisation du view model en mode asynchrone
    /// </summary>
    public virtual async Task OnInitializedAsync()
    {
        if (InitializedAsync)
            return;
        InitializedAsync = true;
        if (CreateModelOn == CreateModelOn.Initialized)
            await SetupCreateAsync();
    }

    /// <summary>
    /// Méthode appelée lors de la définition des paramètres.
    /// </summary>
    public virtual void OnParametersSet()
    {
        if (ParametersSets)
            return;
        ParametersSets = true;
    }

    /// <summary>
    /// Méthode appelée lors de la définition des paramètres en mode asynchrone.
    /// </summary>
    public virtual async Task OnParametersSetAsync()
    {
        if (ParametersSetsAsync)
            return;
        ParametersSetsAsync = true;
        if (CreateModelOn == CreateModelOn.ParametersSet)
            await SetupCreateAsync();
    }

    /// <summary>
    /// Méthode appelée après le rendu du view model ou component.
    /// </summary>
    /// <param name="firstRender">Si <see langword="true"/> indique que c'est le premier rendu</param>
    public virtual void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            if (FirstRendered)
                return;
            FirstRendered = true;
        }
    }

    /// <summary>
    /// Méthode appelée après le rendu du view model ou component en mode asynchrone.
    /// </summary>
    /// <param name="firstRender">Si <see langword="true"/> indique que c'est le premier rendu</param>
    public virtual async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            if (FirstRenderedAsync)
                return;

            FirstRenderedAsync = true;
            if (CreateModelOn == CreateModelOn.AfterFirstRender)
            {
                await SetupCreateAsync();
                // No render follows OnAfterRenderAsync, so the view is asked for one to show the
                // model and the end of the loading.
                Refresh();
            }
        }
    }
    #endregion

    #region IInternalViewModel
    internal virtual async Task<bool> SetupCreateAsync()
    {
        var valid = await CreateAsync();
        // IsLoading is cleared even when creation fails, so the screen stops showing loading.
        // CreateSuccess is raised only when creation succeeded.
        IsLoading = false;
        if (valid && CreateSuccess is not null)
            await CreateSuccess(this);

        return valid;
    }

    /// <summary>
    /// Crée le modèle (et les view models des modèles contenus dans des list).
    /// </summary>
    public async Task<bool> CreateAsync()
    {
        return await InternalCreateAsync();
    }

    internal void OnCreateStart() => CreateStart?.Invoke();

    internal void OnCreateEnd() => CreateEnd?.Invoke();

    /// <summary>
    /// Crée le modèle du view model en appelant sont constructeur avec des paramètres si nécessaire. En cas d'erreur
    /// lors de la création il est possible de renvoyer un objet d'un type libre qui sera renvoyé par l'événement OnCreateError.
    /// </summary>
    /// <returns>Le modèle ou un modèle d'erreur si la création a échoué</returns>
    public virtual async Task<object> OnCreateAsync()
    {
        // With null arguments the parameterless constructor is used. Any failure, such as a
        // missing constructor or an exception thrown in it, is returned as an ErrorReturn instead
        // of being thrown.
        var arguments = CreateConstructorArgs();
        try
        {
            return await Task.FromResult(Activator.CreateInstance(typeof(TModel), arguments));
        }
        catch
        {
            return new ErrorReturn();
        }
    }

    /// <summary>
    /// Défini le arguments à utiliser en paramètres pour le constructeur quand le modèle est créé avec <see cref="CreateAsync"/>.
    /// </summary>
    /// <returns>Les paramètres</returns>
    protected virtual object[] CreateConstructorArgs() => null;
    #endregion

    #region implementation ISaveCreateViewModel
    /// <inheritdoc />
    public async Task<bool> SaveAsync()
    {
        //Validation of the model
        SavingState.SaveStart(this, RollbackOnSaveError);
        OnSaveStart();
        var valid = await ValidateAsync();
        if (!valid)
        {
            // When validation fails, the save is closed and SaveEnd is raised. Nothing has been
            // saved and no rollback runs in this case.
            SavingState.SaveEnd(this);
            OnSaveEnd();
            return false;
        }

        //Validation OK
        bool childrenOk = true;
        // The children are copied to an array first, so a child that is added or removed during an
        // awaited save cannot break the loop. The first child that fails ends the loop, and the
        // children after it are not saved.
        var children = ChildrenViewModels.ToArray();
        for (int i = 0; i < children.Length; i++)
        {
            var child = children[i];
            var childOk = await child.SaveAsync();
            if (!childOk)
            {
                childrenOk = false;
                break;
            }
        }

        bool ok = childrenOk;
        // saveFailed is set only when the children all succeeded and this view model's own save
        // then failed. A child failure leaves it false, so no rollback happens at this level and
        // any restore is left to the level where the failure occurred.
        bool saveFailed = false;
        if (ok)
        {
            ok = await InternalSaveAsync();
            saveFailed = !ok;
        }

        if (saveFailed && SavingState.RollbackOnSaveError)
        {
            //Restore the initial state if need
            foreach (var (viewModel, beforeSaveModel) in SavingState.ModelClones)
            {
                try
                {
                    RollbackModel(viewModel, beforeSaveModel);
                    await viewModel.OnSaveAsync(beforeSaveModel);
                }
                catch
                {
                    await OnSaveError(new ErrorReturn() { ErrorMessage = "Une erreur irrécupérable s'est produite." });
                }
            }
        }

        //Fin de sauvegarde
        SavingState.SaveEnd(this);
        OnSaveEnd();

        //Evénement de sauvegarde
        if (ok && SaveSuccess is not null)
        {
            await SaveSuccess(this);
        }

        return ok;
    }

    /// <summary>
    /// Corps fonctionnel de la méthode SaveAsync.
    /// </summary>
    /// <returns><see langword="True"/> si la sauvegarde est effectuée sinon <see langword="false"/></returns>
    internal abstract Task<bool> InternalSaveAsync();

    internal void OnSaveStart() => SaveStart?.Invoke();

    internal void OnSaveEnd() => SaveEnd?.Invoke();

    /// <inheritdoc />
    public virtual async Task<object> OnSaveAsync(object model)
    {
        return await Task.FromResult(true);
    }
    #endregion

    #region implementation ISaveDeleteViewModel
    /// <inheritdoc />
    public async Task<bool> DeleteAsync()
    {
        bool ok;
        // When CanDelete is false, the method still returns true and raises no events. Callers
        // cannot tell a refused delete from a successful one.
        if (CanDelete())
        {
            OnDeleteStart();
            IsDeleting = true;
            try
            {
                var result = await OnDeleteAsync(Model);
                IsDeleting = false;
                // Returning an IErrorReturn from OnDeleteAsync marks the delete as failed without
                // throwing. An exception is reported through DeleteError with a default error.
                if (result is IErrorReturn errorReturn)
                {
                    OnDeleteEnd();
                    await OnDeleteError(errorReturn);
                    return false;
                }
            }
            catch (Exception)
            {
                IsDeleting = false;
                OnDeleteEnd();
                await OnDeleteError();
                return false;
            }

            //Sinon
            OnDeleteEnd();
            if (DeleteSuccess is not null)
                await DeleteSuccess(this);
            ok = true;
        }
        else
            ok = true;
        return ok;
    }

    /// <inheritdoc />
    public virtual async Task<object> OnDeleteAsync(object model)
    {
        return await Task.FromResult(true);
    }

    internal void OnDeleteStart() => DeleteStart?.Invoke();

    internal void OnDeleteEnd() => DeleteEnd?.Invoke();
    #endregion

    #region implementation IChangeNotifier
    /// <inheritdoc />
    public async Task DiscardChangeAsync()
    {
        //Baser sur les propriétés qui ont changé
        var changedModelProperties = ChangedModelProperties();
        // Discarding changes re-applies each binding of a changed model property in its
        // initialization direction, then repeats this down through all children.
        foreach (var changedModelProperty in changedModelProperties)
        {
            var changes = GetBindingChanges(this, changedModelProperty);
            foreach (var change in changes)
            {
                InitializeBinding(change.Binding);
            }
        }
        foreach (var child in ChildrenViewModels)
        {
            await child.DiscardChangeAsync();
        }
    }
    private void RollbackModel(IViewModel<object> viewModel, object beforeSaveModel)
    {
        // The rollback copies every writable public property from the clone back onto the live
        // model, so read-only properties keep their current values.
        foreach (var item in beforeSaveModel.GetType().GetProperties().Where(w => w.CanWrite))
            item.SetValue(viewModel.Model, item.GetValue(beforeSaveModel));
    }
    #endregion

    #region implementation IViewModelMethods
    /// <inheritdoc />
    public void AddChild(IViewModel<object> child)
    {
        ChildrenViewModels.Add(child);
        child.CreateSuccess += Child_CreateSuccess;
        child.SaveSuccess += Child_SaveSuccess;
        child.DeleteSuccess += Child_DeleteSuccess;
    }

    private Task Child_CreateSuccess(IViewModel<object> arg)
    {
        StateHasChanged?.Invoke();
        return Task.CompletedTask;
    }

    private Task Child_SaveSuccess(IViewModel<object> arg)
    {
        StateHasChanged?.Invoke();
        return Task.CompletedTask;
    }

    private Task Child_DeleteSuccess(IViewModel<object> arg)
    {
        StateHasChanged?.Invoke();
        return Task.CompletedTask;
    }
    #endregion

    #region implementation IViewModelMethods (protected)
    /// <summary>
    /// Utilisé dans les implémentations qui ont des propriétés publiques pour les définir en mode de
    /// résolution de dépendances.
    /// </summary>
    /// <typeparam name="T">Le type de propriété</typeparam>
    /// <param name="field">La variable interne qui fait référence à la propriété</param>
    /// <param name="value">La nouvelle valeur de la propriété</param>
    /// <param name="propertyName">Le nom de la propriété</param>
    /// <returns>
    ///   <see langword="true" />La valeur a changé sinon <see langword="false" />
    ///   </returns>
    protected bool SetProperty<T>(ref T field, T value, string propertyName)
    {
        // When the value is unchanged, the method does nothing: no internal hook runs, no event is
        // raised and no render is triggered. This also stops two-way bindings from bouncing back
        // and forth endlessly.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;

        field = value;
        //Implémentation interne
        InternalSetProperty(propertyName);
        OnPropertyChanged(new ViewModelPropertyChangedEventArgs(propertyName, false));
        //Payload
        StateHasChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// utilisé pour la définition de collections en mode de
    /// résolution de dépendances.
    /// </summary>
    /// <param name="sender">La collection</param>
    /// <param name="args">Les arguments de <see cref="INotifyCollectionChanged.CollectionChanged"/></param>
    protected void SetCollectionProperty(object sender, NotifyCollectionChangedEventArgs args)
    {
        // Only collections registered in CollectionPropertyNames are handled. Events from any
        // other collection are ignored.
        if (!CollectionPropertyNames.TryGetValue(sender, out var propertyName))
            return;

        //Implémentation interne
        InternalModifyCollection(propertyName, args);

        //Payload
        StateHasChanged?.Invoke();
    }

    /// <summary>
    /// Event PropertyChanged
    /// </summary>
    /// <param name="args">Les arguments de <see cref="ViewModelPropertyChangedEventArgs"/></param>
    protected void OnPropertyChanged(ViewModelPropertyChangedEventArgs args)
    {
        PropertyChanged?.Invoke(this, args);
    }
    /// <summary>
    /// Event CollectionChanged
    /// </summary>
    /// <param name="args">Les arguments de <see cref="ViewModelCollectionChangedEventArgs"/></param>
    protected void OnCollectionChanged(ViewModelCollectionChangedEventArgs args)
    {
        CollectionChanged?.Invoke(this, args);
    }

    protected async Task OnCreateError(IErrorReturn errorReturn = null)
    {
        if (CreateError is not null)
            await CreateError(errorReturn ?? new ErrorReturn());
    }

    protected async Task OnSaveError(IErrorReturn errorReturn = null)
    {
        if (SaveError is not null)
            await SaveError(errorReturn ?? new ErrorReturn());
    }

    protected async Task OnDeleteError(IErrorReturn errorReturn = null)
    {
        if (DeleteError is not null)
            await DeleteError(errorReturn ?? new ErrorReturn());
    }
    #endregion
    #region binding
    private void AddBinding<TRightModel, TLeftValue, TRightValue>(IViewModel<TRightModel> rightViewModel, Expression<Func<TLeftValue>> leftExpression, Expression<Func<TRightValue>> rightExpression, ViewModelBindingWay bindingWay, Converter<TLeftValue, TRightValue> leftToRightConverter, Converter<TRightValue, TLeftValue> rightToLeftConverter)
    {
        // The left property must have a setter only for TwoWay bindings. The right property must
        // always have one, because it is always written.
        CheckPropertyExpression(true, leftExpression, bindingWay);
        CheckPropertyExpression(false, rightExpression, bindingWay);
        // When the two value types differ, both converters are required, because a binding may
        // have to move the value in either direction.
        if (typeof(TLeftValue) != typeof(TRightValue))
        {
            if (leftToRightConverter == null)
                throw new ArgumentNullException(nameof(leftToRightConverter));
            if (rightToLeftConverter == null)
                throw new ArgumentNullException(nameof(rightToLeftConverter));
        }
        var binding = new PropertyBinding<TModel, TRightModel, TLeftValue, TRightValue>(this, rightViewModel, leftExpression, rightExpression, bindingWay, leftToRightConverter, rightToLeftConverter);
        FinalizeBinding(binding, rightViewModel);
    }

    private void AddBinding<TRightModel, TLeftValue>(IViewModel<TRightModel> rightViewModel, Expression<Func<TLeftValue>> leftExpression, Expression<Action> rightExpression, ViewModelBindingWay bindingWay)
    {
        CheckPropertyExpression(true, leftExpression, bindingWay);
        CheckMethodExpression(rightExpression, bindingWay);
        var binding = new MethodBinding<TModel, TRightModel, TLeftValue>(this, rightViewModel, leftExpression, rightExpression, bindingWay);
        FinalizeBinding(binding, rightViewModel);
    }

    private void AddBinding<TRightModel, TLeftValue, TRightValue>(IViewModel<TRightModel> rightViewModel, Expression<Func<TLeftValue>> leftExpression, Expression<Action<TRightValue>> rightExpression, ViewModelBindingWay bindingWay, Converter<TLeftValue, TRightValue> leftToRightConverter)
    {
        CheckPropertyExpression(true, leftExpression, bindingWay);
        CheckMethodExpression(rightExpression, bindingWay);
        if (typeof(TLeftValue) != typeof(TRightValue) && leftToRightConverter == null)
            throw new ArgumentNullException(nameof(leftToRightConverter));
        var binding = new MethodBinding<TModel, TRightModel, TLeftValue, TRightValue>(this, rightViewModel, leftExpression, rightExpression, bindingWay, leftToRightConverter);
        FinalizeBinding(binding, rightViewModel);
    }

    private void AddBinding<TRightModel>(IViewModel<TRightModel> rightViewModel, LambdaExpression leftExpression, Expression<Action> rightExpression, ViewModelBindingWay bindingWay)
    {
        CheckModelExpression(leftExpression);
        CheckMethodExpression(rightExpression, bindingWay);
        var binding = new MethodBinding<TModel, TRightModel>(this, rightViewModel, leftExpression, rightExpression, bindingWay);
        FinalizeBinding(binding, rightViewModel);
    }

    private void AddBinding<TKey, TValue, TRightModel>(ObservableDictionary<TKey, TValue> dictionary, TKey key, IViewModel<TRightModel> rightViewModel, Expression<Func<TValue>> rightExpression, ViewModelBindingWay bindingWay)
    {
        if (dictionary == null)
            throw new ArgumentNullException(nameof(dictionary));
        if (key == null)
            throw new ArgumentNullException(nameof(key));
        CheckModelExpression(rightExpression);
        var binding = new DictionaryBinding<TKey, TValue, TModel>(dictionary, key, this, rightExpression, bindingWay, ModelPersistMode.OnChange);
        FinalizeBinding(binding, dictionary, rightViewModel);
    }

    internal static void CheckPropertyExpression<TValue>(bool isLeftProperty, Expression<Func<TValue>> expression, ViewModelBindingWay bindingWay)
    {
        CheckNotNullExpression(expression);
        if (!(expression.Body is MemberExpression { Member: PropertyInfo propertyInfo }))
            throw new InvalidOperationException("L'expression fourni doit faire appel à une property.");
        if (isLeftProperty)
        {
            if (bindingWay == ViewModelBindingWay.TwoWay && !propertyInfo.CanWrite)
                throw new InvalidOperationException($"En cas de binding TwoWay la property {propertyInfo.Name} doit posséder un accesseur get et set.");
        }
        else
        {
            if (!propertyInfo.CanWrite)
                throw new InvalidOperationException($"La property {propertyInfo.Name} de destination doit posséder un accesseur get et set.");
        }
    }

    private static void CheckMethodExpression(Expression<Action> expression, ViewModelBindingWay bindingWay)
    {
        CheckNotNullExpression(expression);
        if (expression.Body.NodeType != ExpressionType.Call)
            throw new InvalidOperationException("L'expression fourni doit faire appel à une méthode.");
        if (bindingWay == ViewModelBindingWay.TwoWay)
            throw new InvalidOperationException("Les bindings de méthode n'admettent pas la direction TwoWay.");
    }

    private static void CheckMethodExpression<TValue>(Expression<Action<TValue>> expression, ViewModelBindingWay bindingWay)
    {
        CheckNotNullExpression(expression);
        if (expression.Body.NodeType != ExpressionType.Call)
            throw new InvalidOperationException("L'expression fourni doit faire appel à une méthode.");
        if (bindingWay == ViewModelBindingWay.TwoWay)
            throw new InvalidOperationException("Les bindings de méthode n'admettent pas la direction TwoWay.");
    }

    internal static void CheckModelExpression<TValue>(Expression<Func<TValue>> expression)
    {
        CheckNotNullExpression(expression);
        if (!(expression.Body is MemberExpression { Member: PropertyInfo propertyInfo }))
            throw new InvalidOperationException("L'expression fourni doit faire appel à une property.");

        if (!propertyInfo.CanWrite)
            throw new InvalidOperationException($"La property {propertyInfo.Name} de destination doit posséder un accesseur get et set.");
    }

    internal static void CheckModelExpression(LambdaExpression expression)
    {
        CheckNotNullExpression(expression);
        // This version assumes the body is a member expression over a property. Any other body
        // throws a cast or null error here instead of the InvalidOperationException that the
        // generic overload throws.
        var propertyInfo = ((MemberExpression)expression.Body).Member as PropertyInfo;
        if (!propertyInfo.CanWrite)
            throw new InvalidOperationException($"La property {propertyInfo.Name} de destination doit posséder un accesseur get et set.");
    }

    private static void CheckNotNullExpression(Expression expression)
    {
        if (expression == null)
            throw new ArgumentNullException(nameof(expression));
    }

    internal void FinalizeBinding<TRightModel>(IBinding binding, IViewModel<TRightModel> rightViewModel)
    {
        _bindings.Add(binding);
        // A new binding is run once right away, so that the target starts in step with its source
        // before any change events arrive.
        InitializeBinding(binding);
        SubscribeEvents(rightViewModel, true);
    }

    internal void FinalizeBinding<TKey, TValue, TRightModel>(IBinding binding, ObservableDictionary<TKey, TValue> dictionary, IViewModel<TRightModel> rightViewModel)
    {
        _bindings.Add(binding);
        // A dictionary binding starts from the entry's current value. The left side is the
        // dictionary, so this view model's own events are not subscribed.
        InitializeBinding(binding, dictionary.ValueFromKeyRef(binding.LeftPropertyName));
        SubscribeEvents(rightViewModel, false);
        SubscribeEvents(dictionary);
    }

    private void SubscribeEvents<TRightModel>(IViewModel<TRightModel> rightViewModel, bool subscribeLeftEvents)
    {
        if (subscribeLeftEvents)
        {
            // Each handler is removed before it is added, so binding the same view model several
            // times leaves only one subscription and each change is handled once.
            PropertyChanged -= ViewModel_PropertyChanged;
            CollectionChanged -= ViewModel_CollectionChanged;

        }
        if (rightViewModel is not null)
        {
            rightViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            rightViewModel.CollectionChanged -= ViewModel_CollectionChanged;
        }
        if (subscribeLeftEvents)
        {
            PropertyChanged += ViewModel_PropertyChanged;
            CollectionChanged += ViewModel_CollectionChanged;
        }
        if (rightViewModel is not null)
        {
            rightViewModel.PropertyChanged += ViewModel_PropertyChanged;
            rightViewModel.CollectionChanged += ViewModel_CollectionChanged;
        }

    }

    private void SubscribeEvents<TKey, TValue>(ObservableDictionary<TKey, TValue> dictionary)
    {
        dictionary.DictionaryChanged -= Dictionary_DictionaryChanged;
        dictionary.DictionaryChanged += Dictionary_DictionaryChanged;
    }

    private static void InitializeBinding(IBinding propertyBinding, object explicitValue = null)
        => ExecuteBinding(propertyBinding, true, true, false, explicitValue);

    private IEnumerable<BindingChange> GetBindingChanges(object changedObject, string propertyName)
    {
        return _bindings.Match(changedObject, propertyName);
    }

    /// <summary>
    /// Initialization bindings run only during initial setup and only from left to right. OneWay
    /// bindings ignore changes on the right side. TwoWay bindings copy toward whichever side did
    /// not change.
    /// </summary>
    private static void ExecuteBinding(IBinding binding, bool isLeftObjectChange, bool initialization, bool saveMode, object explicitValue = null)
    {
        switch (binding.BindingWay)
        {
            case ViewModelBindingWay.Initialization:
                if (!initialization || !isLeftObjectChange)
                    return;
                binding.Execute(ViewModelBindingSetDirection.LeftToRight, saveMode, explicitValue);
                break;
            case ViewModelBindingWay.OneWay:
                if (!isLeftObjectChange)
                    return;
                binding.Execute(ViewModelBindingSetDirection.LeftToRight, saveMode, explicitValue);
                break;
            case ViewModelBindingWay.TwoWay:
                binding.Execute(isLeftObjectChange
                    ? ViewModelBindingSetDirection.LeftToRight
                    : ViewModelBindingSetDirection.RightToLeft, saveMode, explicitValue);
                break;
        }
    }

    private void ViewModel_PropertyChanged(object sender, ViewModelPropertyChangedEventArgs e)
    {
        var changes = GetBindingChanges(sender, e.PropertyName);
        if (!changes.Any())
            return;

        foreach (var change in changes)
        {
            ExecuteBinding(change.Binding, change.IsLeftObjectChange, false, e.SaveMode);
        }
    }

    private void Dictionary_DictionaryChanged(object sender, DictionaryChangedEventArgs e)
    {
        var changes = GetBindingChanges(sender, e.Key.KeyRef());
        if (!changes.Any())
            return;

        foreach (var change in changes)
        {
            // For dictionary changes, the event's NewValue flag is passed as the initialization
            // argument, so Initialization-way bindings react only when it is set. Save mode is
            // always false here.
            ExecuteBinding(change.Binding, change.IsLeftObjectChange, e.NewValue, false, e.Value);
        }
    }

    private void ViewModel_CollectionChanged(object sender, ViewModelCollectionChangedEventArgs e)
    {
        var changes = GetBindingChanges(sender, e.PropertyName);
        if (!changes.Any())
            return;

        foreach (var change in changes)
        {
            ExecuteBinding(change.Binding, change.IsLeftObjectChange, false, e.SaveMode);
        }
    }
    #endregion

    #region event change of save mode
    private void SavingState_SaveModeChanged(object sender, bool e)
    {
        Refresh();
    }
    #endregion

    #region dispose methods

    private bool _disposedValue;

    /// <summary>
    /// <inheritdoc cref="Dispose()"/>
    /// </summary>
    /// <param name="disposing">Si <see langword="true"/> libère les ressources managées.</param>
    private void Dispose(bool disposing)
    {
        // Disposal runs once. Calling it again does nothing.
        if (!_disposedValue)
        {
            if (disposing)
            {
                // A disposed child leaves its parent, which then no longer validates or saves it.
                ParentViewModel?.ChildrenViewModels.Remove(this);
                DisposeManagedResources();
            }
            _disposedValue = true;
        }
    }

    /// <summary>
    /// <see cref="IDisposable"/>
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
