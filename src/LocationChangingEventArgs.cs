using System;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Données de la demande de changement d’URL.
/// </summary>
public sealed class LocationChangingEventArgs : EventArgs
{
    /// <summary>
    /// Initialise les <see cref="LocationChangingEventArgs"/>.
    /// </summary>
    /// <param name="requestedUrl">L’URL demandée.</param>
    public LocationChangingEventArgs(string requestedUrl)
    {
        // Holds the URL as given, without converting it to absolute form.
        RequestedUrl = requestedUrl;
    }

    /// <summary>
    /// Obtient l’URL demandée.
    /// </summary>
    public string RequestedUrl { get; }
}
