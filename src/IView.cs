/*
 * A view component tied to a view model and its model: key, parent view model, extra attributes,
 * media queries, URL, and save and delete.
 */
namespace ZalnoMex.Blazor.MVVM;

public interface IView<TViewModel, TModel> : IDisposable where TViewModel : class, IViewModel<TModel> where TModel : class
{
	int Key { get; set; }

	TViewModel ViewModel { get; set; }
	IViewModel<object>? ParentViewModel { get; set; }
	IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }
	MediaQueries MediaQueries { get; }
	string Url { get;}

	Task<bool> SaveAsync();
	Task<bool> DeleteAsync();

}
