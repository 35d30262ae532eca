using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Formulaire associé à un view model.
/// </summary>
public class ViewModelEditForm : EditForm
{
    /// <summary>
    /// Le <see cref="ViewModelBase"/> parent.
    /// </summary>
    [CascadingParameter(Name = nameof(ParentViewModel))]
    private IViewModel<object> ViewModel { get; set; } = null!;

    /// <inheritdoc />
    public override Task SetParametersAsync(ParameterView parameters)
    {
        // On récupère le ViewModel
        ViewModel = parameters.GetValueOrDefault<IViewModel<object>>(nameof(ViewModel))! ?? throw new InvalidOperationException($"Vous devez fournir une valeur au paramètre '{nameof(ViewModel)}'. Englober le composant 'ViewModelEditForm' dans un composant 'ParentViewModel'.");

        // On les autres paramètres
        var newParameters = parameters
            .ToDictionary()
            // On exclu ViewModel parce que c'est un CascadingParameter
            .Except(new KeyValuePair<string, object?>[] { new(nameof(ViewModel), ViewModel) })
            // On transmet aussi au composant EditForm le paramètre Model attendu et inatteignable
            .Append(new(nameof(Model), ViewModel));

        // Rebuilt into a dictionary because ParameterView can only be created from one.
        var newDictionary = newParameters.ToDictionary(k => k.Key, v => v.Value);
        // Model is set to the view model, so the form edits the view model itself.
        var newParameterView = ParameterView.FromDictionary(newDictionary);

        return base.SetParametersAsync(newParameterView);
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        // Runs after the base has built its EditContext, giving the view model the same context
        // the form uses.
        ViewModel.EditContext = EditContext;
    }
}
