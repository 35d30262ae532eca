/*
 * Drives the form features through a rendered PersonFormView and its NameValidator. Before each
 * change the test sets the validator's Gate to hold that asynchronous check open. Tokens are read
 * for cancellation, and Validating is awaited as the task of the current series of checks. The
 * tests cover a data-annotation failure blocking a save, superseded and cancelled checks with
 * their start and end events, components refused outside their parent, and EditContext answers.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Xunit;
using ZalnoMex.Blazor.MVVM.Tests.Views;

namespace ZalnoMex.Blazor.MVVM.Tests;

/// <summary>Jobs 11 to 13: edit forms, asynchronous validation, EditContext validation.</summary>
public class FormTests : TestBase
{
    [Fact]
    public async Task AnEditFormGivesItsContextAndAnInvalidFieldBlocksTheSave()
    {
        var cut = Render<PersonFormView>();
        var vm = cut.Instance.ViewModel;
        // The form's EditContext is built over the view model itself, so the annotations it checks
        // are those of the view model, such as [Required] on Name.
        Assert.Same(vm, vm.EditContext.Model);

        // Clearing the name breaks [Required]: the save returns false, the message is rendered and
        // OnSaveAsync never runs, so Saved stays empty.
        cut.Find("#name").Change("");
        Assert.False(await cut.InvokeAsync(() => vm.SaveAsync()));
        Assert.Contains("The Name field is required.", cut.Markup);
        Assert.Empty(vm.Saved);

        // A failed validation closes the save, so the next one stores the name.
        cut.Find("#name").Change("Linus");
        Assert.True(await cut.InvokeAsync(() => vm.SaveAsync()));
        Assert.Equal("Linus", vm.Model.Name);
        Assert.Equal(new[] { "Linus" }, vm.Saved);
    }

    [Fact]
    public void AnEditFormOutsideAViewModelIsRefused()
    {
        // A ViewModelEditForm with no enclosing view model throws, and its message names
        // ParentViewModel.
        var exception = Assert.Throws<InvalidOperationException>(() => Render<ViewModelEditForm>());
        Assert.Contains("ParentViewModel", exception.Message);
    }

    [Fact]
    public async Task AnAsyncValidatorChecksAChangedField()
    {
        var cut = Render<PersonFormView>();
        var validator = NameValidator.Last;
        var events = new List<string>();
        validator.FieldValidationStart += f => events.Add("field start " + f.FieldName);
        validator.FieldValidationEnd += f => events.Add("field end " + f.FieldName);

        // A superseded check that ends first leaves the series to the newer one.
        var (first, second) = (new TaskCompletionSource(), new TaskCompletionSource());
        // Each change starts a check held by the gate set just before it; the second change
        // cancels the first check's token.
        validator.Gate = first;
        cut.Find("#name").Change("Tak");
        validator.Gate = second;
        cut.Find("#name").Change("Taken");
        Assert.True(validator.Tokens[^2].IsCancellationRequested);
        // Releasing the superseded check first must not complete the series, which still waits for
        // the "Taken" check.
        await cut.InvokeAsync(first.SetResult);
        Assert.False(validator.Validating.IsCompleted);

        await cut.InvokeAsync(second.SetResult);
        await validator.Validating;
        // Each check raises its own start and end, so there are two starts and then two ends, and
        // the newer check's error is rendered.
        await cut.WaitForAssertionAsync(() => Assert.Equal(new[] { "field start Name", "field start Name", "field end Name", "field end Name" }, events));
        Assert.Contains("Name taken", cut.Markup);

        // A superseded check that ends last finds the series already completed.
        (first, second) = (new TaskCompletionSource(), new TaskCompletionSource());
        validator.Gate = first;
        cut.Find("#name").Change("Tak");
        validator.Gate = second;
        cut.Find("#name").Change("Taken");
        await cut.InvokeAsync(second.SetResult);
        await validator.Validating;
        // Events 5 to 8 follow the first four; the stale check still raises its end last, after
        // the series has completed.
        await cut.InvokeAsync(first.SetResult);
        await cut.WaitForAssertionAsync(() => Assert.Equal(8, events.Count));
        Assert.Equal("field end Name", events[^1]);
    }

    [Fact]
    public async Task AValidationRequestChecksEveryFieldAndCanBeCancelled()
    {
        var cut = Render<PersonFormView>();
        var validator = NameValidator.Last;
        var events = new List<string>();
        validator.ValidationStart += () => events.Add("start");
        validator.ValidationEnd += () => events.Add("end");
        validator.Gate = new TaskCompletionSource();

        // Validating the EditContext starts a check of every field, held open by the gate; Cancel
        // then cancels the series task and every recorded token.
        await cut.InvokeAsync(() => cut.Instance.ViewModel.EditContext.Validate());
        var validating = validator.Validating;
        validator.Cancel();

        Assert.True(validating.IsCanceled);
        Assert.All(validator.Tokens, token => Assert.True(token.IsCancellationRequested));
        // Even once released, the cancelled series raises its start and its end once each.
        await cut.InvokeAsync(validator.Gate.SetResult);
        await cut.WaitForAssertionAsync(() => Assert.Equal(new[] { "start", "end" }, events));
    }

    [Fact]
    public void AnAsyncValidatorOutsideAFormIsRefused()
    {
        // Rendered with no enclosing form, the validator throws with a message naming EditContext,
        // EditForm and ViewModelEditForm.
        var exception = Assert.Throws<InvalidOperationException>(() => Render<NameValidator>());
        Assert.Contains(nameof(EditContext), exception.Message);
        Assert.Contains(nameof(EditForm), exception.Message);
        Assert.Contains(nameof(ViewModelEditForm), exception.Message);
    }

    [Fact]
    public async Task ValidateAnswersAsTheEditContext()
    {
        // No model is created here, so Name stays null and fails [Required] in both the field
        // check and the whole-context check until it is set.
        var vm = new PersonViewModel();
        var context = new EditContext(vm);
        context.EnableDataAnnotationsValidation(Services);

        Assert.False(context.Validate(nameof(vm.Name)));
        Assert.False(await context.ValidateAsync());
        vm.Name = "Ada";
        Assert.True(context.Validate(nameof(vm.Name)));
        Assert.True(await context.ValidateAsync());
    }
}
