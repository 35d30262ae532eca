/*
 * Settings of one modal: handle, type, title and buttons, plus a settable result and modal.
 */
namespace ZalnoMex.Blazor.MVVM;

public interface IModalOptions
{
	string HandleGuid { get; }
	ModalType ModalType { get; }
	string Title { get; }

	IModalButton? CloseButton { get; }
	List<IModalButton> Buttons { get; }
	IModalResult? Result { get; set; }
	IModal? Modal { get; set; }
}
