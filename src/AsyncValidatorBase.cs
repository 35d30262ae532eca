using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using ZalnoMex.Blazor.MVVM.Exceptions;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Composant permettant la validation asynchrone des entrées.
/// </summary>
public abstract class AsyncValidatorBase : ComponentBase, IDisposable
{
    /// <summary>
    /// Liste interne des champs en cours de validation.
    /// </summary>
    private readonly HashSet<FieldValidationInfo> _validatingFields = new();

    /// <summary>
    /// Objet permettant de faire du <see cref="lock"/>.
    /// </summary>
    private readonly object _syncRoot = new();

    /// <summary>
    /// <see cref="TaskCompletionSource"/> permettant de contrôler si la tâche est terminée ou pas.
    /// </summary>
    private TaskCompletionSource? _validationTaskCompletionSource;

    /// <summary>
    /// Objet interne permettant de suivre la validation.
    /// </summary>
    private Task? _validatingTask;

    /// <summary>
    /// Méthode qui sera appelée pour chaque champs envoyés dans <see cref="ValidationRequested"/> où une modification est détecté.
    /// </summary>
    /// <param name="fieldIdentifier">Le <see cref="FieldIdentifier"/> du champs modifié.</param>
    /// <param name="cancellationToken">Le cancellation token.</param>
    /// <returns>True s'il y a des changements, false sinon.</returns>
    protected abstract Task<bool> OnFieldChanged(FieldIdentifier fieldIdentifier, CancellationToken cancellationToken);

    /// <summary>
    /// Événement appelée à chaque début d'une série de validation asynchrone.
    /// </summary>
    public event Action? ValidationStart;

    /// <summary>
    /// Événement appelée à chaque fin d'une série de validation asynchrone.
    /// </summary>
    public event Action? ValidationEnd;

    /// <summary>
    /// Événement appelée à chaque début d'une validation asynchrone sur un champs.
    /// </summary>
    public event Action<FieldIdentifier>? FieldValidationStart;

    /// <summary>
    /// Événement appelée à chaque fin d'une validation asynchrone sur un champs.
    /// </summary>
    public event Action<FieldIdentifier>? FieldValidationEnd;

    /// <summary>
    /// Déclenche l'événement <see cref="ValidationStart"/>.
    /// </summary>
    protected void OnValidationStart() => ValidationStart?.Invoke();

    /// <summary>
    /// Déclenche l'événement <see cref="ValidationEnd"/>.
    /// </summary>
    protected void OnValidationEnd() => ValidationEnd?.Invoke();

    /// <summary>
    /// Déclenche l'événement <see cref="FieldValidationStart"/>.
    /// </summary>
    /// <param name="fieldIdentifier">Le numéro d’identification du champ à valider.</param>
    /// <exception cref="ArgumentNullException">Si <paramref name="fieldIdentifier"/> est nul.</exception>
    protected void OnFieldValidationStart(FieldIdentifier fieldIdentifier)
    {
        // A default FieldIdentifier has no model or name, so it is treated as a missing argument.
        if (fieldIdentifier.Equals(default(FieldIdentifier))) throw new ArgumentNullException(nameof(fieldIdentifier));
        FieldValidationStart?.Invoke(fieldIdentifier);
    }

    /// <summary>
    /// Déclenche l'événement <see cref="FieldValidationEnd"/>.
    /// </summary>
    /// <param name="fieldIdentifier">Le numéro d’identification du champ à valider.</param>
    /// <exception cref="ArgumentNullException">Si <paramref name="fieldIdentifier"/> est nul.</exception>
    protected void OnFieldValidationEnd(FieldIdentifier fieldIdentifier)
    {
        // Same rule as the start event: a default identifier is rejected before any handler sees
        // it.
        if (fieldIdentifier.Equals(default(FieldIdentifier))) throw new ArgumentNullException(nameof(fieldIdentifier));
        FieldValidationEnd?.Invoke(fieldIdentifier);
    }

    /// <summary>
    /// Le <see cref="EditContext"/> fourni en cascade par le formulaire parent.
    /// </summary>
    [CascadingParameter]
    protected EditContext EditContext { get; set; } = null!;

    /// <summary>
    /// <see cref="Task"/> où la validation asynchrone est en cours.
    /// </summary>
    public Task Validating
    {
        get
        {
            lock (_syncRoot)
            {
                // Never null after OnInitialized, which stores an already completed task, so
                // callers can await it before any validation runs.
                return _validatingTask!;
            }
        }
        private set
        {
            lock (_syncRoot)
            {
                _validatingTask = value;
            }
        }
    }

    /// <summary>
    /// Gestionnaire de messages de validation pour la <see cref="EditContext"/> en cours.
    /// </summary>
    protected ValidationMessageStore MessageStore { get; private set; } = null!;

    /// <summary>
    /// Annule la validation asynchrone en cours.
    /// </summary>
    public void Cancel()
    {
        lock (_syncRoot)
        {
            // Only a pending series is cancelled; completing an already completed source would
            // throw.
            if (_validationTaskCompletionSource != null && !_validationTaskCompletionSource.Task.IsCompleted) _validationTaskCompletionSource.SetCanceled();

            // Every running field check gets its token cancelled, then the set is emptied so the
            // next field starts a new series.
            foreach (FieldValidationInfo validatingField in _validatingFields)
            {
                validatingField.Cancel();
            }

            _validatingFields.Clear();
        }
    }

    /// <inheritdoc />
    public override Task SetParametersAsync(ParameterView parameters)
    {
        // The EditContext is read here and the remaining parameters are dropped, so this component
        // accepts no other parameters; without a parent form it throws at once.
        EditContext = parameters.GetValueOrDefault<EditContext>(nameof(EditContext))! ?? throw new InvalidOperationException(string.Format(ExceptionMessages.AsyncValidatorBase_NoEditContext, nameof(EditContext), nameof(EditForm), nameof(ViewModelEditForm)));

        // Passing an empty view keeps the base class from assigning parameters a second time.
        return base.SetParametersAsync(ParameterView.Empty);
    }

    /// <summary>
    /// Appelé lors de l’initialisation du composant.
    /// </summary>
    protected override void OnInitialized()
    {
        MessageStore = new(EditContext);
        EditContext.OnFieldChanged += EditContext_OnFieldChanged;
        EditContext.OnValidationRequested += EditContext_OnValidationRequested;

        // A completed source is stored so Validating is awaitable and reports done until the first
        // change.
        _validationTaskCompletionSource = new();
        // On transmet le statut complet
        _validationTaskCompletionSource.SetResult();
        Validating = _validationTaskCompletionSource.Task;
    }

    /// <summary>
    /// Désabonne le validateur du <see cref="EditContext"/> quand le composant est retiré.
    /// </summary>
    public void Dispose()
    {
        EditContext.OnFieldChanged -= EditContext_OnFieldChanged;
        EditContext.OnValidationRequested -= EditContext_OnValidationRequested;
    }

    /// <summary>
    /// async void because it is an event handler; an exception thrown in OnFieldChanged is not
    /// caught here, except the cancellation of its own check.
    /// </summary>
    private async void EditContext_OnFieldChanged(object? sender, FieldChangedEventArgs e)
    {
        OnFieldValidationStart(e.FieldIdentifier);
        // The UI is refreshed only when the check reports changed messages.
        if (await AwaitFieldValidation(e.FieldIdentifier)) EditContext!.NotifyValidationStateChanged();
        OnFieldValidationEnd(e.FieldIdentifier);
    }

    private async void EditContext_OnValidationRequested(object? sender, ValidationRequestedEventArgs e)
    {
        var fieldToValidate = new List<FieldIdentifier>();
        // Every public property of the model is checked, not only the fields already edited.
        foreach (string propertyName in EditContext!.Model.GetType().GetProperties().Select(s => s.Name))
        {
            var fieldIdentifier = EditContext!.Field(propertyName);
            if (!fieldIdentifier.Equals(default(FieldIdentifier))) fieldToValidate.Add(fieldIdentifier);
        }

        // With no fields, no start or end event is raised.
        if (!fieldToValidate.Any()) return;

        OnValidationStart();

        var validationTasks = new Task<bool>[fieldToValidate.Count];
        for (int i = 0; i < validationTasks.Length; i++)
        {
            // All fields are started before any is awaited, so the checks run side by side inside
            // one series.
            validationTasks[i] = AwaitFieldValidation(fieldToValidate[i]);
        }

        var changes = await Task.WhenAll(validationTasks);
        OnValidationEnd();

        // A single refresh after all checks, rather than one per field.
        if (changes.Any(a => a)) EditContext!.NotifyValidationStateChanged();
    }

    private async Task<bool> AwaitFieldValidation(FieldIdentifier fieldIdentifier)
    {
        var fieldValidationInfo = StartNewFieldValidation(fieldIdentifier);
        // The token is cancelled if the same field changes again before this check ends, or on
        // Cancel; a check that honours it reports no change.
        try
        {
            return await OnFieldChanged(fieldValidationInfo.FieldIdentifier, fieldValidationInfo.Token);
        }
        catch (OperationCanceledException) when (fieldValidationInfo.Token.IsCancellationRequested)
        {
            return false;
        }
        finally
        {
            // On termine la validation du champ, même en cas d'erreur
            StopFieldValidation(fieldValidationInfo);
        }
    }

    private void StartValidation()
    {
        lock (_syncRoot)
        {
            // Cancels a series still pending, so awaiters of the old Validating task see
            // cancellation instead of waiting forever.
            if (_validationTaskCompletionSource != null && !_validationTaskCompletionSource.Task.IsCompleted) _validationTaskCompletionSource.SetCanceled();

            // On crée la nouvelle tâche
            _validationTaskCompletionSource = new();
            Validating = _validationTaskCompletionSource.Task;
        }
    }

    private void StopValidation()
    {
        // A cancelled or already completed series is left as is, because setting a result on it
        // would throw.
        if (_validationTaskCompletionSource != null && !_validationTaskCompletionSource.Task.IsCompleted) _validationTaskCompletionSource.SetResult();
    }

    /// <summary>
    /// Démarre une nouvelle série de validation pour le champ <paramref name="fieldIdentifier"/>.
    /// </summary>
    /// <param name="fieldIdentifier">Le champ à valider.</param>
    private FieldValidationInfo StartNewFieldValidation(FieldIdentifier fieldIdentifier)
    {
        // Locks the field set, not _syncRoot, so start and stop of fields are serialised with each
        // other; StartValidation then takes _syncRoot inside this lock.
        lock (_validatingFields)
        {
            // On créer la session de vérification si elle n'existe pas encore
            if (!_validatingFields.Any()) StartValidation();

            // Si nous avons déjà une validation en cours sur ce champ, on l’annule d'abord
            if (_validatingFields.TryGetValue(fieldIdentifier, out var f))
            {
                // The earlier check for the same field is cancelled and removed before its
                // replacement is added, so the set holds at most one entry per field.
                try { f.Cancel(); }
                catch (OperationCanceledException) { }
                finally { _validatingFields.Remove(f); }
            }

            // A fresh token source for each run, so cancelling the old run never affects the new
            // one.
            f = new FieldValidationInfo(fieldIdentifier);
            _validatingFields.Add(f);

            return f;
        }
    }

    private void StopFieldValidation(FieldValidationInfo fieldValidationInfo)
    {
        lock (_validatingFields)
        {
            // The last field leaving the set ends the series and completes Validating. A check
            // replaced by a newer one of the same field leaves the newer entry in the set.
            if (_validatingFields.TryGetValue(fieldValidationInfo, out var current) && ReferenceEquals(current, fieldValidationInfo))
                _validatingFields.Remove(fieldValidationInfo);

            // La session est à 0 ?
            if (!_validatingFields.Any()) StopValidation();
        }
    }

    /// <summary>
    /// Info interne sur le statut de la validation d'un champ.
    /// </summary>
    private class FieldValidationInfo : IEquatable<FieldIdentifier>
    {
        /// <summary>
        /// La <see cref="CancellationTokenSource"/> du champ.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = null!;

        /// <summary>
        /// Initialise le <see cref="FieldValidationInfo"/>.
        /// </summary>
        /// <param name="fieldIdentifier">Un <see cref="FieldIdentifier"/> en cours de validation.</param>
        public FieldValidationInfo(FieldIdentifier fieldIdentifier)
            : this(fieldIdentifier, true) // Par defaut on créer une CancellationTokenSource
        {
        }

        /// <summary>
        /// Initialise le <see cref="FieldValidationInfo"/>.
        /// </summary>
        /// <param name="fieldIdentifier">Un <see cref="FieldIdentifier"/> en cours de validation.</param>
        /// <param name="createCancellationToken">Indique s'il faut créer une nouvelle <see cref="CancellationTokenSource"/>.</param>
        private FieldValidationInfo(FieldIdentifier fieldIdentifier, bool createCancellationToken)
        {
            // When false the token source stays null, so Token and Cancel must not be used on such
            // an instance; only the cast from FieldIdentifier builds one, for lookups.
            if (createCancellationToken) _cancellationTokenSource = new();
            FieldIdentifier = fieldIdentifier;
        }

        /// <summary>
        /// Le <see cref="FieldIdentifier"/> en cours de validation.
        /// </summary>
        public FieldIdentifier FieldIdentifier { get; }

        /// <summary>
        /// Le <see cref="CancellationToken"/> associé à la <see cref="CancellationTokenSource"/> officiant pour le champ.
        /// </summary>
        public CancellationToken Token => _cancellationTokenSource.Token;

        /// <summary>
        /// Annule l'opération de ce champ.
        /// </summary>
        public void Cancel() => _cancellationTokenSource.Cancel();

        /// <inheritdoc/>
        public bool Equals(FieldIdentifier other) => FieldIdentifier.Equals(other);

        /// <inheritdoc/>
        public override bool Equals(object? obj)
        {
            // Equality and hash use only the field, so a lookup key made from a FieldIdentifier
            // finds the running entry.
            if (obj is FieldValidationInfo fieldValidationInfo) return Equals(fieldValidationInfo.FieldIdentifier);
            return false;
        }

        /// <inheritdoc/>
        public override int GetHashCode() => HashCode.Combine(FieldIdentifier.FieldName, FieldIdentifier.Model);

        #region Opérateurs de casting
        /// <summary>
        /// Opérateur pour comparer avec un <see cref="FieldIdentifier"/>.
        /// </summary>
        /// <param name="fieldValidationInfo">Le <see cref="FieldValidationInfo"/>.</param>
        /// <param name="fieldIdentifier">Le <see cref="FieldIdentifier"/>.</param>
        public static bool operator ==(FieldValidationInfo fieldValidationInfo, FieldIdentifier fieldIdentifier) => fieldValidationInfo.Equals(fieldIdentifier);

        /// <inheritdoc />
        public static bool operator !=(FieldValidationInfo fieldValidationInfo, FieldIdentifier fieldIdentifier) => !(fieldValidationInfo == fieldIdentifier);

        /// <summary>
        /// Opérateur de cast vers un <see cref="FieldIdentifier"/>.
        /// </summary>
        /// <param name="fieldValidationInfo">Le <see cref="FieldValidationInfo"/>.</param>
        public static implicit operator FieldIdentifier(FieldValidationInfo fieldValidationInfo) => fieldValidationInfo.FieldIdentifier;

        /// <summary>
        /// Opérateur de cast vers un <see cref="FieldValidationInfo"/>.
        /// </summary>
        /// <param name="fieldIdentifier">Le <see cref="FieldIdentifier"/>.</param>
        public static implicit operator FieldValidationInfo(FieldIdentifier fieldIdentifier) => new(fieldIdentifier, false);
        #endregion
    }
}
