/*
 * Severity categories of a modal, exposed through IModalOptions.ModalType.
 */
namespace ZalnoMex.Blazor.MVVM;

public enum ModalType
{
	None,
	Information,
	Warning,
	Error,
	Critical
}
