/*
 * Supplies the current MediaQueries and raises an event when they change.
 */
namespace ZalnoMex.Blazor.MVVM;

public interface IMediaQueriesService
{
	event Action<MediaQueries> MediaQueriesChanged;

	MediaQueries GetMediaQueries();

}
