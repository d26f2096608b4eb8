using SolmeTix;
using SolmeTix.Extended.Core;
using static System.TaskExtentionMethods;

namespace SolmeTix.Extended.XamarinForms
{
    /// <summary> 
    /// Simplify user interactions: Notifications, Errors, Questions... 
    /// All methods should return NotificationShell 
    /// </summary>
    public class SimpleInteractionsExtention : PageExtention, ISimpleInteractions
    {

        /// <summary> Ask user with two variants: Yes or No</summary>
        public INotification<NotificationResult> AskUser(string message, string title = null, string cancelButtonTitle = null, string acceptButtonTitle = null)
        {
            // Cancel is the result if Close is called before the user answers.
            var shell = new NotificationShell<NotificationResult>(NotificationResult.Cancel);

            // Accept maps to Ok, the other button to Denied. Default button titles apply when none
            // are given. TrySetResult lets whichever comes first, the answer or Close, decide the
            // result.
            Page.DisplayAlert(title, message, acceptButtonTitle ?? "Далее", cancelButtonTitle ?? "Отмена")
                .ContinueWith(t => shell.Awaiter.TrySetResult(t.Result ? NotificationResult.Ok : NotificationResult.Denied));

            return shell;
        }

        /// <summary> Show one button with 'Ок'</summary>
        public INotification<bool?> ShowError(string message, string title = null, string acceptButtonTitle = null)
        {
            // Close yields false. Pressing the button yields true.
            var shell = new NotificationShell<bool?>(false);

            Page.DisplayAlert(title, message, acceptButtonTitle ?? "Ок").ContinueWith(t => shell.Awaiter.TrySetResult(true));

            return shell;
        }

        /// <summary> Show an ordinary notification with 'Ок'</summary>
        public INotification<Void> ShowFastNotification(string message, string title = null)
        {
            // Completes with default whether dismissed by the user or closed.
            var shell = new NotificationShell<Void>(default);

            Page.DisplayAlert(title, message, "Ок").ContinueWith(t => shell.Awaiter.TrySetResult(default));

            return shell;
        }

        /// <summary> Show a warning the same way as an error </summary>
        public INotification<bool?> ShowWarning(string message, string title = null, string acceptButtonTitle = null) => ShowError(message, title, acceptButtonTitle);


    }
}
