/*
 * Shows and closes modals; its two events have the same signatures as ShowModal and CloseModal,
 * and the hosting modal component is held in ModalComponent.
 */
using Microsoft.AspNetCore.Components;

namespace ZalnoMex.Blazor.MVVM;

public interface IModalService
{
	public event Func<RenderFragment<IModalOptions>, IModalOptions, Task<IModalResult>>? ShowModalRequested;
	public event Func<IModalResult, Task>? CloseModalRequested;

	IModal? ModalComponent { get; set; }

	Task<IModalResult> ShowModal(RenderFragment<IModalOptions> content, IModalOptions options);
	Task CloseModal(IModalResult result);
}
