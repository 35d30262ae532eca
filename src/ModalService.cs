using Microsoft.AspNetCore.Components;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// <see cref="IModalService"/> that hands show and close requests to the host component subscribed
/// to its events.
/// </summary>
public class ModalService : IModalService
{
    /// <inheritdoc />
    public event Func<RenderFragment<IModalOptions>, IModalOptions, Task<IModalResult>> ShowModalRequested;

    /// <inheritdoc />
    public event Func<IModalResult, Task> CloseModalRequested;

    /// <inheritdoc />
    public IModal ModalComponent { get; set; }

    /// <inheritdoc />
    public Task<IModalResult> ShowModal(RenderFragment<IModalOptions> content, IModalOptions options)
        => ShowModalRequested?.Invoke(content, options) ?? throw new InvalidOperationException($"No modal host is subscribed to {nameof(ShowModalRequested)}.");

    /// <inheritdoc />
    public Task CloseModal(IModalResult result) => CloseModalRequested?.Invoke(result) ?? Task.CompletedTask;
}
