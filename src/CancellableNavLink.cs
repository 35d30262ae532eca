using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Lien de navigation utilisant le <see cref="INavigationService"/>.
/// </summary>
public class CancellableNavLink : ComponentBase, ICancellableNavLink, IDisposable
{
    private string? _href;
    private string? _absoluteUri;

    [Inject]
    private INavigationService NavigationService { get; set; } = null!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;

    /// <summary>
    /// Obtient ou définit le contenu dont cet élément <see cref="CancellableNavLink"/> doit servir de lien.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Obtient ou définit un nom de classe CSS à appliquer à cet élément <see cref="CancellableNavLink"/> lorsque l’URL de l’élément correspond à l’URL actuelle.
    /// </summary>
    [Parameter]
    public string? ActiveClass { get; set; }

    /// <summary>
    /// Obtient ou définit une valeur représentant la URL qui doit être correspondante pour que cet élément soit considéré comme étant actif.
    /// </summary>
    [Parameter]
    public NavLinkMatch Match { get; set; }

    /// <summary>
    /// Obtient ou définit un dictionnaire d’attributs supplémentaires qui seront ajoutés à l’élément HTML final.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object?> AdditionalAttributes { get; set; } = null!;

    /// <summary>
    /// Force le refresh du <see cref="CancellableNavLink"/>.
    /// </summary>
    public void Refresh() => StateHasChanged();

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // Registration lets the navigation service call Refresh when the location changes; it is
        // undone in Dispose.
        NavigationService.RegisterLinkComponent(this);
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Récupération du lien
        if (AdditionalAttributes != null && AdditionalAttributes.TryGetValue("href", out var h) && h is string s) _href = s;

        // The absolute form is used because the page comparison below compares against
        // NavigationService.Uri.
        _absoluteUri = _href == null ? null : NavigationService.ToAbsoluteUri(_href).AbsoluteUri;
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        // class and href are filtered out here; class is merged in CssClass, href is handled by
        // the click.
        builder.AddMultipleAttributes(2, InternalAdditionalAttributes);
        // onmouseup instead of onclick so a middle click, which raises no click, is seen too.
        builder.AddAttribute(3, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// An inactive link gets an empty class, not null, so CssClass still produces its string.
    /// </summary>
    private string? InternalActiveClass => IsActivePage ? ActiveClass : string.Empty;

    private string? CssClass
    {
        get
        {
            string? activeClass = InternalActiveClass;

            // Récupération des classes supplémentaires
            if (AdditionalAttributes == null || !AdditionalAttributes.TryGetValue("class", out object? c)) return activeClass;

            // Vérification du type de valeur
            if (c is not string s) return activeClass;

            // The active class comes first, then the caller's classes, separated by a space.
            return $"{activeClass} {s}";
        }
    }

    private string? HRef => _href;

    private bool IsCurrentPage => NavigationService.Uri == _absoluteUri;

    /// <summary>
    /// A prefix match makes a parent path active for all its subpaths; a link with no href is never
    /// active.
    /// </summary>
    private bool IsActivePage => Match == NavLinkMatch.All ? IsCurrentPage : _absoluteUri != null && NavigationService.Uri.StartsWith(_absoluteUri);

    private IReadOnlyDictionary<string, object?> InternalAdditionalAttributes => AdditionalAttributes
        // On élimine "class"
        ?.Where(AttributesPredicate)
        .ToDictionary(k => k.Key, v => v.Value);

    private async Task OnClick(MouseEventArgs args)
    {
        Console.WriteLine("OnClick");
        // Clicking a link to the current page does nothing.
        if (string.IsNullOrEmpty(HRef) || IsCurrentPage) return;

        // Needs an in-process runtime and a page script named openInNewTab.
        if (IsMiddleClick(args)) ((IJSInProcessRuntime)JSRuntime).InvokeVoid("openInNewTab", _absoluteUri);
        else await NavigationService.NavigateTo(HRef!);
    }

    /// <summary>
    /// Indique si <paramref name="args"/> contient des information pour un clic sur la molette de la souris.
    /// </summary>
    /// <param name="args">Les <see cref="MouseEventArgs"/></param>
    /// <returns>True si <paramref name="args"/> contient des information pour un clic sur la molette de la souris, false sinon.</returns>
    private static bool IsMiddleClick(MouseEventArgs args)
    {
        Console.WriteLine($"IsMiddleClick : {args.Button == 1} {args.Button} {args.Buttons}");
        // Button 1 is the middle button; Buttons 4 is the middle-button bit in the pressed-button
        // mask.
        return args.Button == 1 || args.Buttons == 4;
    }

    /// <summary>
    /// Permet de conserver les attributs supplémentaires mais pas ceux utilisés par le composant.
    /// </summary>
    /// <param name="keyValuePair">Un pair clé-valeur.</param>
    /// <returns>True si l’attribut n’est pas à filtrer, false sinon.</returns>
    private static bool AttributesPredicate(KeyValuePair<string, object?> keyValuePair)
    {
        return keyValuePair.Key != "class" && keyValuePair.Key != "href";
    }

    #region Dispose Pattern
    private bool _disposedValue;

    /// <summary>
    /// Libère les ressources non managées.
    /// </summary>
    /// <param name="disposing">Indique si managées doivent être libérées.</param>
    private void Dispose(bool disposing)
    {
        // Check to see if Dispose has already been called.
        if (!_disposedValue)
        {
            // If disposing equals true, dispose all managed and unmanaged resources.
            if (disposing)
            {
                // Unregistered only once, so a second Dispose does not touch the service again.
                NavigationService.UnregisterLinkComponent(this);
            }

            // Indiquez que la libération a été effectuée
            _disposedValue = true;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
