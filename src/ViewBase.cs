/*
 * A base Blazor component that hosts an injected view model and forwards each lifecycle step to
 * it. OnInitialized captures the URL and the media queries, subscribes to media query changes and
 * registers the view with LocationChangingRegisterStore. It then gives the view model its render
 * callback, parent, key and key selector before calling the view model's OnInitialized. Later
 * lifecycle calls refresh the render callback and delegate to the view model. Dispose removes the
 * subscription and the navigation registration, then disposes the view model.
 */
using Microsoft.AspNetCore.Components;

namespace ZalnoMex.Blazor.MVVM;

public abstract class ViewBase<TViewModel, TModel> : ComponentBase, IView<TViewModel, TModel> where TViewModel : class, IViewModel<TModel> where TModel : class
{
	private int _key;
	private bool _disposedValue;

	[Inject]
	private IMediaQueriesService MediaQueriesService { get; set; }

	[Inject]
	private INavigationService NavigationService { get; set; }

	[Parameter]
	public int Key
	{
		get { return _key; }
			
		set
		{
			// The key can be set only while it is 0, so the first non-zero value stays: setting 5
			// and then 7 leaves 5, while setting 0 leaves the key open.
			if (_key != 0)
				return;

			_key = value;
		}
	}


	[Inject]
	public TViewModel ViewModel { get; set; }

	[CascadingParameter(Name = nameof(ParentViewModel))]
	public IViewModel<object>? ParentViewModel { get; set; }

	/// <summary>
	/// When no Func&lt;TModel, int&gt; is cascaded, this defaults to the model's hash code.
	/// ForeachModels cascades its parent's selector, matched by type.
	/// </summary>
	[CascadingParameter]
	internal Func<TModel, int> KeySelector { get; set; } = ViewHelper.DefaultModelKeySelector<TModel>();

	[Parameter(CaptureUnmatchedValues = true)]
	public IReadOnlyDictionary<string, object> AdditionalAttributes { get; set; }

	public MediaQueries MediaQueries { get; private set; }
	public string Url { get; private set; }

	public virtual async Task<bool> SaveAsync()
	{
		return await ViewModel.SaveAsync();
	}

	public virtual async Task<bool> DeleteAsync()
	{
		return await ViewModel.DeleteAsync();
	}

	/// <summary>
	/// Override point, called during Dispose after the view model has been disposed.
	/// </summary>
	protected virtual void DisposeManagedResources() { }

	/// <summary>
	/// Called after MediaQueries has been updated from the service event.
	/// </summary>
	protected virtual void OnMediaQueriesChanged(MediaQueries mediaQueries) { }

	protected override void OnInitialized()
	{
		// Url is assigned only here, so Dispose later unregisters with this same value even if the
		// location has changed since.
		Url = NavigationService.Uri;
		MediaQueries = MediaQueriesService.GetMediaQueries();

		MediaQueriesService.MediaQueriesChanged += MediaQueriesService_MediaQueriesChanged;
		LocationChangingRegisterStore.Register(GetType());
		LocationChangingRegisterStore.SetupRegistration<TViewModel, TModel>(this, NavigationService);

		// These are set before ViewModel.OnInitialized so the view model's own initialization sees
		// its render callback, parent and key; Key is 0 when no parameter was supplied.
		ViewModel.StateHasChanged = StateHasChanged;
		ViewModel.ParentViewModel = ParentViewModel;
		ViewModel.Key = Key;

		// Only the library's view models hold a key selector.
		if (ViewModel is WithBindingViewModelBase<TModel> viewModel)
			viewModel.KeySelector = KeySelector;

		ViewModel.OnInitialized();
	}

	private void MediaQueriesService_MediaQueriesChanged(MediaQueries mediaQueries)
	{
		MediaQueries = mediaQueries;
		OnMediaQueriesChanged(mediaQueries);
	}

	protected override async Task OnInitializedAsync()
	{
		await ViewModel.OnInitializedAsync();
	}

	protected override void OnParametersSet()
	{
		ViewModel.StateHasChanged = StateHasChanged;
		ViewModel.OnParametersSet();
	}

	protected override async Task OnParametersSetAsync()
	{
		await ViewModel.OnParametersSetAsync();
	}

	protected override void OnAfterRender(bool firstRender)
	{
		if (firstRender)
			ViewModel.StateHasChanged = StateHasChanged;

		ViewModel.OnAfterRender(firstRender);
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		await ViewModel.OnAfterRenderAsync(firstRender);
	}

	private void Dispose(bool disposing)
	{
		if (!_disposedValue)
		{
			if (disposing)
			{
				// Only the concrete NavigationService offers unregistration; other
				// INavigationService implementations skip this step.
				if(NavigationService is NavigationService ns)
					ns.UnregisterToLocationChanging(Url);

				// The service keeps a reference to this handler until it is unsubscribed, which
				// would keep raising it on a disposed view.
				MediaQueriesService.MediaQueriesChanged -= MediaQueriesService_MediaQueriesChanged;

				ViewModel.Dispose();
				DisposeManagedResources();
			}

			// Once set, the flag turns any repeated Dispose call into a no-op.
			_disposedValue = true;
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
