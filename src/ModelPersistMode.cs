/*
 * Persist modes accepted by BindModel and BindModelDictionary, and reported by IViewModel.
 */
namespace ZalnoMex.Blazor.MVVM;

public enum ModelPersistMode
{
	OnChange,
	OnSave
}
