/*
 * Defines the view model contracts that views drive. IViewModel exposes one model together with
 * lifecycle hooks that mirror a Blazor component, create, save and delete operations paired with
 * On* handlers, start, end, success and error events, and links to parent and child view models.
 * IViewModelList extends this to a collection of models that raises collection and per-model
 * change events and adds batch create, save and delete. BindViewModel and BindModel overloads
 * connect a property, given as an expression, to another view model, to the model, or to an entry
 * of an ObservableDictionary. Both interfaces are covariant in the model type, so a view model of
 * a class model can be held as IViewModel<object>.
 */
using Microsoft.AspNetCore.Components.Forms;
using System.Collections.Specialized;
using System.Linq.Expressions;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Because of covariance, a list is cascaded as IViewModel&lt;object&gt;, and ForeachModels casts
/// it back to IViewModelList&lt;TModel&gt; to enumerate the models.
/// </summary>
public interface IViewModelList<out TModel>: IViewModel<TModel>, IDisposable, IEnumerable<TModel>, INotifyCollectionChanged where TModel : class
{
	event Action<object, TModel>? ModelChanged;

	int RemoveAll(Predicate<TModel> predicate);

	TModel? SearchItem(int key);

	Task<bool> CreateManyAsync();
	Task<IEnumerable<object>> OnCreateManyAsync();
	Task<object?> OnSaveManyAsync(IEnumerable<object> models);
	Task<bool> DeleteManyAsync(Func<TModel, bool> modelSelector);
	Task<object?> OnDeleteManyAsync(IEnumerable<object> models);
}

public interface IViewModel<out TModel> : IDisposable
{
	event EventHandler<ViewModelPropertyChangedEventArgs>? PropertyChanged;
	event EventHandler<ViewModelCollectionChangedEventArgs>? CollectionChanged;

	event Action? CreateStart;
	event Action? CreateEnd;
	event Action? SaveStart;
	event Action? SaveEnd;
	event Action? DeleteStart;
	event Action? DeleteEnd;

	event Func<IViewModel<object>, Task>? CreateSuccess;
	event Func<IViewModel<object>, Task>? SaveSuccess;
	event Func<IViewModel<object>, Task>? DeleteSuccess;
	event Func<IErrorReturn, Task>? CreateError;
	event Func<IErrorReturn, Task>? SaveError;
	event Func<IErrorReturn, Task>? DeleteError;

	TModel Model { get; }
	EditContext? EditContext { get; set; }

	/// <summary>
	/// ViewBase copies its Key parameter here during OnInitialized, before it calls the view
	/// model's own OnInitialized.
	/// </summary>
	int Key { get; set; }
	/// <summary>
	/// ViewBase assigns its StateHasChanged here on initialization, on every parameter set and on
	/// first render, which lets the view model ask the view to re-render.
	/// </summary>
	Action StateHasChanged { get; set; }
	IViewModel<object>? ParentViewModel { get; set; }
	IList<IViewModel<object>> ChildrenViewModels { get; }

	CreateModelOn CreateModelOn { get; }
	ModelPersistMode ModelPersistMode { get; }
	ViewModelSavingState SavingState { get; }

	bool IsLoading { get; }
	bool IsSelfOrChildrenLoading { get; }
	bool IsSaving { get; }
	bool IsDeleting { get; }
	int Level { get; }


	Task<bool> ValidateAsync();
	TModel? FindModelInParent();

	bool CanCreate();
	bool CanSave();
	bool CanDelete();
	void Refresh();

	void AddChild(IViewModel<object> child);

	/// <summary>
	/// The overloads differ by the right side: a readable member, with or without a pair of
	/// converters, or an action expression that takes no argument, the left value, or the left
	/// value after conversion.
	/// </summary>
	void BindViewModel<TRightModel, TValue>(IViewModel<TRightModel> rightViewModel, Expression<Func<TValue>> leftExpression, Expression<Func<TValue>> rightExpression, ViewModelBindingWay bindingWay);
	void BindViewModel<TRightModel, TLeftValue, TRightValue>(IViewModel<TRightModel> rightViewModel, Expression<Func<TLeftValue>> leftExpression, Expression<Func<TRightValue>> rightExpression, ViewModelBindingWay bindingWay, Converter<TLeftValue, TRightValue> leftToRightConverter, System.Converter<TRightValue, TLeftValue> rightToLeftConverter);
	void BindViewModel<TRightModel, TLeftValue>(IViewModel<TRightModel> rightViewModel, Expression<Func<TLeftValue>> leftExpression, Expression<Action> rightExpression, ViewModelBindingWay bindingWay);
	void BindViewModel<TRightModel, TLeftValue>(IViewModel<TRightModel> rightViewModel, Expression<Func<TLeftValue>> leftExpression, Expression<Action<TLeftValue>> rightExpression, ViewModelBindingWay bindingWay);
	void BindViewModel<TRightModel, TLeftValue, TRightValue>(IViewModel<TRightModel> rightViewModel, Expression<Func<TLeftValue>> leftExpression, Expression<Action<TRightValue>> rightExpression, ViewModelBindingWay bindingWay, System.Converter<TLeftValue, TRightValue> converter);
	/// <summary>
	/// Links a view model property to a model member; the persist mode is OnChange or OnSave.
	/// </summary>
	void BindModel<TValue>(Expression<Func<TValue>> modelExpression, Expression<Func<TValue>> viewModelExpression, ModelPersistMode persistMode);
	void BindViewModelDictionary<TKey, TValue>(ObservableDictionary<TKey, TValue> dictionary, TKey key, Expression<Func<TValue>> leftExpression, ViewModelBindingWay bindingWay);
	void BindModelDictionary<TKey, TValue>(ObservableDictionary<TKey, TValue> dictionary, TKey key, Expression<Func<TValue>> leftExpression, ModelPersistMode modelPersistMode);

	/// <summary>
	/// ViewBase forwards each of its matching lifecycle overrides to these methods, in Blazor's
	/// order.
	/// </summary>
	void OnInitialized();
	Task OnInitializedAsync();

	void OnParametersSet();
	Task OnParametersSetAsync();

	void OnAfterRender(bool firstRender);
	Task OnAfterRenderAsync(bool firstRender);

	Task<bool> CreateAsync();
	Task<object?> OnCreateAsync();

	Task<bool> SaveAsync();

	/// <summary>
	/// Save the model.
	/// </summary>
	/// <param name="model">Object to save. It's always the model provieded by the ViewModel.Model property.</param>
	Task<object?> OnSaveAsync(object model);

	Task<bool> DeleteAsync();
	Task<object?> OnDeleteAsync(object model);

	Task DiscardChangeAsync();
}

/// <summary>
/// Direction in which IBinding.Execute copies a value.
/// </summary>
internal enum ViewModelBindingSetDirection { LeftToRight, RightToLeft }

public enum ViewModelBindingWay { Initialization, OneWay, TwoWay }
internal enum ModelBindingExpressionType { Property, Collection }
