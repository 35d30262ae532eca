/*
 * A binding between members of two objects, applied by Execute in a chosen direction.
 */
namespace ZalnoMex.Blazor.MVVM;

internal interface IBinding
{
	ViewModelBindingWay BindingWay { get; }
	object LeftObject { get; }
	object RightObject { get; }
	string LeftPropertyName { get; }
	string RightMemberName { get; }

	void Execute(ViewModelBindingSetDirection setDirection, bool saveMode, object? explicitValue = null);
}
