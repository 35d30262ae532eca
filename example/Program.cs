/*
 * Starts the WebAssembly example: mounts App on #app, adds the library's services, one shared
 * PeopleStore, and a new view model on each resolve.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using ZalnoMex.Blazor.MVVM;
using ZalnoMex.Blazor.MVVM.Example;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");

builder.Services.AddZalnoMexBlazorMVVM();
builder.Services.AddSingleton<PeopleStore>();
builder.Services.AddTransient<PersonViewModel>();
builder.Services.AddTransient<PeopleViewModel>();
builder.Services.AddTransient<PersonItemViewModel>();

await builder.Build().RunAsync();
