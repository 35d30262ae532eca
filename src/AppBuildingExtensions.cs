/*
 * Registers the library's three services as singletons in a dependency injection container and
 * returns the same collection so calls can chain.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace ZalnoMex.Blazor.MVVM;

public static class AppBuildingExtensions
{
    /// <summary>
    /// Enregistre les services ZalnoMex.Blazor.MVVM.
    /// </summary>
    /// <param name="services">La collection de services.</param>
    /// <param name="options">Les options du service <see cref="IMediaQueriesService"/>.</param>
    public static IServiceCollection AddZalnoMexBlazorMVVM(this IServiceCollection services, MediaQueriesServiceOptions? options = default)
    {
        // A null collection fails here, before anything is registered.
        if (services == null) throw new ArgumentNullException(nameof(services));

        #region Services enregistrés
        // A factory is used because the media queries service needs the JavaScript runtime from
        // the provider and the captured options, and it runs on first resolution.
        services.AddSingleton<IMediaQueriesService>(serviceProvider => CreateMediaQueriesService(serviceProvider, options));
        services.AddSingleton<INavigationService, NavigationService>();
        services.AddSingleton<IModalService, ModalService>();
        #endregion

        return services;
    }

    private static MediaQueriesService CreateMediaQueriesService(IServiceProvider serviceProvider, MediaQueriesServiceOptions? options)
    {
        var jsRuntime = serviceProvider.GetRequiredService<Microsoft.JSInterop.IJSRuntime>();
        return new MediaQueriesService(jsRuntime, options);
    }
}
