using Microsoft.AspNetCore.Components;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Cascades a view model under the fixed name "ParentViewModel"; only receivers asking for that
/// name get it.
/// </summary>
public sealed class ParentViewModel : CascadingValue<IViewModel<object>>, IComponent
{
	public ParentViewModel()
	{
		// Fixed, so swapping the value later does not re-render receivers.
		IsFixed = true;
		Name = "ParentViewModel";
	}

	/// <summary>
	/// The base class resets Name and IsFixed on each parameter set, so they are passed on with
	/// the parameters.
	/// </summary>
	Task IComponent.SetParametersAsync(ParameterView parameters)
	{
		var values = new Dictionary<string, object>(parameters.ToDictionary()) { [nameof(Name)] = Name, [nameof(IsFixed)] = IsFixed };
		return SetParametersAsync(ParameterView.FromDictionary(values));
	}
}
