/*
 * Contract of the component that displays modal content built from options, with footer toggling.
 */
using Microsoft.AspNetCore.Components;

namespace ZalnoMex.Blazor.MVVM;

public interface IModal: IDisposable
{
	IModalOptions? Options { get; set; }
	RenderFragment<IModalOptions> Content { get; set; }
	ComponentBase? RenderedContent { get; set; }
	bool Visible { get; set; }
	void ShowFooter();
	void HideFooter();

}
