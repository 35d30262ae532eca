/*
 * Renders a template once for each model of the cascaded parent view model, but only when that
 * parent is a model list of TModel. Models are filtered, and the template receives each model's
 * key from the parent's key selector. The selector is also cascaded, by type, to the rendered
 * children so nested views use the same keys. When there is no parent, or the parent is not a
 * list, nothing is rendered.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZalnoMex.Blazor.MVVM;

public class ForeachModels<TModel> : ComponentBase where TModel : class
{
	[CascadingParameter(Name = nameof(ParentViewModel))]
	public IViewModel<object>? ParentViewModel { get; set; }

	[Parameter]
	public RenderFragment<int> Template { get; set; }

	[Parameter]
	public Func<TModel, bool> Filter { get; set; } = _ => true;

	private IViewModelList<TModel> ViewModelList => ParentViewModel as IViewModelList<TModel>;
	private Func<TModel, int> KeySelector => (ParentViewModel as WithBindingViewModelBase<TModel>)?.KeySelector;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (ViewModelList != null)
		{
			builder.OpenComponent<CascadingValue<Func<TModel, int>>>(0);
			// A fixed cascade is read once by descendants, so later changes to the selector are
			// not pushed to them.
			builder.AddAttribute(1, "IsFixed", true);
			builder.AddAttribute(2, "Value", KeySelector);
			builder.AddAttribute(3, "ChildContent", (RenderFragment)((childBuilder) => {
				foreach (TModel model in ViewModelList.Where(Filter))
				{
					// Every item uses the same sequence number; only the key passed to the
					// template differs.
					childBuilder.AddContent(4, Template(KeySelector(model)));
				}
			}));
			builder.CloseComponent();
		}
	}
}
