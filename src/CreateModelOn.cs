/*
 * Lifecycle stages a view model can report through its CreateModelOn property.
 */
namespace ZalnoMex.Blazor.MVVM;

public enum CreateModelOn
{
	Initialized = 0,
	ParametersSet = 1,
	AfterFirstRender = 2
}
