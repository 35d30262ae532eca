/*
 * Outcome of a modal, holding an arbitrary state object.
 */
namespace ZalnoMex.Blazor.MVVM;

public interface IModalResult
{
	object State { get; }

}
