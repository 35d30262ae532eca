/*
 * A modal button: label, styling, visibility, optional template, action, and whether it closes the
 * modal.
 */
using Microsoft.AspNetCore.Components;

namespace ZalnoMex.Blazor.MVVM;

public interface IModalButton
{
	IModalOptions Options { get; set; }
	string Text { get; }
	bool CloseModal { get; }
	string CssClass { get; }
	bool Visible { get; }
	RenderFragment? Template { get; }

	void Execute();
	void Show();
	void Hide();
}
