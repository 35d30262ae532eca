using Microsoft.AspNetCore.Components;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Cascades a view model under the fixed name "ParentViewModel"; only receivers asking for that
/// name get it.
/// </summary>
public sealed class ParentViewModel : CascadingValue<IViewModel<object>>
{
	public ParentViewModel()
	{
		// Fixed, so swapping the value later does not re-render receivers.
		IsFixed = true;
		Name = "ParentViewModel";
	}

}
