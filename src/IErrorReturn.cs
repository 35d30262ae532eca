/*
 * Error result carrying a message, passed to the view models' error events.
 */
namespace ZalnoMex.Blazor.MVVM;

public interface IErrorReturn
{
	public string ErrorMessage { get; set; }
}
