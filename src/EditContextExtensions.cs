using Microsoft.AspNetCore.Components.Forms;
using System.Threading.Tasks;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Méthodes d'extension pour <see cref="EditContext"/>.
/// </summary>
public static class EditContextExtensions
{
    /// <summary>
    /// Exécute toutes les règles de validation associées à l’instance de <see cref="EditContext"/>.
    /// </summary>
    /// <param name="editContext">Le <see cref="EditContext"/>.</param>
    /// <param name="fieldNames">(inutilisé) Le nom des champs à vérifier.</param>
    /// <returns>Indique si les champs sont valides.</returns>
    public static bool Validate(this EditContext editContext, params string[] fieldNames)
    {
        // fieldNames is ignored; the whole EditContext is always validated.
        return editContext.Validate();
    }

    /// <inheritdoc cref="Validate(EditContext, string[])"/>
    /// <param name="editContext"/>
    /// <param name="fieldNames"/>
    /// <returns/>
    public static async Task<bool> ValidateAsync(this EditContext editContext, params string[] fieldNames)
    {
        bool isValid = Validate(editContext, fieldNames);
        // Runs synchronously; the task is already complete when returned.
        return await Task.FromResult(isValid);
    }
}
