/*
 * Defines the contracts for user-facing dialogs: message boxes, error messages, yes/no questions,
 * text prompts, arbitrary dialogs and a progress window. Titles and messages are passed as keys,
 * with optional arguments given either singly or as an array. ShowProgressWindow returns an
 * IProcessProgressHandler, through which the caller updates progress, title and steps and closes
 * the window. Initialize takes the application version, parent window and dispatcher typed only as
 * object.
 */
namespace Jalsavo.SeltaVex.Services.Dialog;

public enum MessageIcons
{
    None,
    Information,
    Warning,
    Exclamation,
    Error,
    Question
}

public interface IProcessProgressHandler
{
    void SetProgress(double progress, int step = 0);

    void SetTitle(string title);

    void Close();

    /// <summary>
    /// Sets the steps to be shown in the progress dialog.
    /// </summary>
    /// <param name="stepTitles"></param>
    void SetSteps(IEnumerable<string> stepTitles);

    /// <summary>
    /// Nullable and settable, so a handler may carry no token source at all.
    /// </summary>
    CancellationTokenSource? CancellationTokenSource { get; set; }
}

public interface IDialogService
{
    void Initialize(string appVersion, object parentWindow, object dispatcher);
    void ShowMessageBox(string titleKey, string messageKey, MessageIcons? icon = null);
    void ShowMessageBox(string titleKey, string messageKey, object argument, MessageIcons? icon = null);
    void ShowMessageBox(string titleKey, string messageKey, object[] arguments, MessageIcons? icon = null);

    void ShowErrorMessage(int errorCode, string titleKey, string messageKey, object argument, MessageIcons? icon = null);
    void ShowErrorMessage(int errorCode, string titleKey, string messageKey, object[] arguments, MessageIcons? icon = null);

    bool ShowYesNoMessageBox(string titleKey, string messageKey, MessageIcons? icon = null);
    bool ShowYesNoMessageBox(string titleKey, string messageKey, object argument, MessageIcons? icon = null);
    bool ShowYesNoMessageBox(string titleKey, string messageKey, object[] arguments, MessageIcons? icon = null);

    /// <summary>
    /// Returns a nullable string; closeOnCustomAction pairs with customAction and defaults to
    /// false.
    /// </summary>
    string? Prompt(string titleKey, string messageKey, string? defaultValue = null, string? customActionText = null, Action? customAction = null, bool? closeOnCustomAction = false);

    bool? ShowDialog(object dialog);

    /// <summary>
    /// Takes the dialog and view-model types as type arguments instead of a dialog instance.
    /// </summary>
    bool? ShowDialog<TDialog, TViewModel>()
        where TDialog : class
        where TViewModel : class;

    IProcessProgressHandler ShowProgressWindow(string title, IEnumerable<string>? stepTitles = null);
}
