/*
 * A test validator built on AsyncValidatorBase that records each cancellation token, waits on
 * Gate, then clears and may re-add the Name message for a PersonViewModel. Last exposes the most
 * recently initialized instance to tests.
 */
using Microsoft.AspNetCore.Components.Forms;

namespace ZalnoMex.Blazor.MVVM.Tests.Views;

/// <summary>Refuses the name "Taken" once the test releases <see cref="Gate"/>.</summary>
public class NameValidator : AsyncValidatorBase
{
    public static NameValidator Last { get; private set; }
    /// <summary>
    /// Starts completed, so validation runs straight through until a test assigns a pending source.
    /// </summary>
    public TaskCompletionSource Gate { get; set; } = Completed();
    public List<CancellationToken> Tokens { get; } = new();

    protected override void OnInitialized()
    {
        base.OnInitialized();
        Last = this;
    }

    protected override async Task<bool> OnFieldChanged(FieldIdentifier fieldIdentifier, CancellationToken cancellationToken)
    {
        Tokens.Add(cancellationToken);
        await Gate.Task;
        // A validation cancelled while waiting on Gate throws here and leaves the message store
        // untouched.
        cancellationToken.ThrowIfCancellationRequested();
        MessageStore.Clear(fieldIdentifier);
        if (fieldIdentifier.Model is PersonViewModel { Name: "Taken" } && fieldIdentifier.FieldName == nameof(PersonViewModel.Name))
            MessageStore.Add(fieldIdentifier, "Name taken");
        return true;
    }

    public static TaskCompletionSource Completed()
    {
        var source = new TaskCompletionSource();
        source.SetResult();
        return source;
    }
}
