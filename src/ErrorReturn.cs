/*
 * Plain settable holder for an error message, exposed through IErrorReturn.
 */
namespace ZalnoMex.Blazor.MVVM;

internal class ErrorReturn : IErrorReturn
{
    public string ErrorMessage { get; set; }
}
