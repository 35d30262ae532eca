namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Représente un lien <see cref="INavigationService"/> pour les components Blazor.
/// </summary>
public interface ICancellableNavLink : IDisposable
{
    /// <summary>
    /// Force le refresh du <see cref="ICancellableNavLink"/>.
    /// </summary>
    /// <remarks>
    /// Cette méthode est déclenché par le <see cref="INavigationService"/>.
    /// </remarks>
    void Refresh();
}
