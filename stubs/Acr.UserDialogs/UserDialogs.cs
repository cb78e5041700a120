// Stand-in for Acr.UserDialogs: nothing is drawn here, so each dialog is recorded in
// UserDialogs.Shown and the run plays the user, pressing a button of a shown dialog
// (ShownDialog.Press) or queueing the buttons to press in UserDialogs.Answers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Alert(AlertConfig config);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        void ActionSheet(ActionSheetConfig config);

        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, object maskType = null);
    }

    public static class UserDialogs
    {
        private static readonly List<ShownDialog> shown = new List<ShownDialog>();

        public static IUserDialogs Instance { get; } = new RecordedUserDialogs();

        /// <summary>
        /// The platform head hands in its activity; nothing here needs it.
        /// </summary>
        public static void Init(object activity)
        {
        }

        /// <summary>
        /// Every dialog shown so far, oldest first.
        /// </summary>
        public static IReadOnlyList<ShownDialog> Shown
        {
            get
            {
                lock (shown)
                    return shown.ToArray();
            }
        }

        /// <summary>
        /// Buttons the user will press, in order: each alert, confirm or action sheet that opens
        /// takes the next one, and it is pressed once the caller has gone on.
        /// </summary>
        public static ConcurrentQueue<string> Answers { get; } = new ConcurrentQueue<string>();

        // How long the user takes to press a queued answer when no synchronization context
        // orders it after the caller.
        private static readonly TimeSpan reactionTime = TimeSpan.FromMilliseconds(100);

        internal static void Show(ShownDialog dialog, bool takesAnswer)
        {
            lock (shown)
                shown.Add(dialog);

            if (!takesAnswer || !Answers.TryDequeue(out string answer))
                return;

            // Never inside the call that opened the dialog.
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null)
                context.Post(_ => dialog.Press(answer), null);
            else
                Task.Delay(reactionTime).ContinueWith(_ => dialog.Press(answer));
        }
    }

    public enum DialogKind
    {
        Alert,
        Confirm,
        ActionSheet,
        Loading
    }

    /// <summary>
    /// One dialog as the user sees it.
    /// </summary>
    public class ShownDialog
    {
        private readonly Action<string> _press;
        private int _open = 1;

        internal ShownDialog(DialogKind kind, string title, string message, string okText, string cancelText, IEnumerable<string> options, Action<string> press)
        {
            Kind = kind;
            Title = title;
            Message = message;
            OkText = okText;
            CancelText = cancelText;
            Options = (options ?? Enumerable.Empty<string>()).ToList();
            _press = press;
        }

        public DialogKind Kind { get; }
        public string Title { get; internal set; }
        public string Message { get; }
        public string OkText { get; }
        public string CancelText { get; }
        public IReadOnlyList<string> Options { get; }
        public int PercentComplete { get; internal set; }
        public bool IsOpen => _open == 1;

        /// <summary>
        /// The user presses the button with this text: an alert's OK, a confirm's OK or cancel
        /// text, an action sheet's option. The dialog closes; a closed dialog takes no press.
        /// </summary>
        public void Press(string button)
        {
            if (Interlocked.Exchange(ref _open, 0) == 1)
                _press?.Invoke(button);
        }

        public void PressOk()
        {
            Press(OkText);
        }

        public void PressCancel()
        {
            Press(CancelText);
        }

        internal void Close()
        {
            Interlocked.Exchange(ref _open, 0);
        }
    }

    internal class RecordedUserDialogs : IUserDialogs
    {
        public void Alert(AlertConfig config)
        {
            UserDialogs.Show(new ShownDialog(DialogKind.Alert, config.Title, config.Message, config.OkText, null, null,
                button => config.OnAction?.Invoke()), true);
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            okText = okText ?? "OK";
            cancelText = cancelText ?? "Cancel";
            UserDialogs.Show(new ShownDialog(DialogKind.Confirm, title, message, okText, cancelText, null,
                button => answer.SetResult(button == okText)), true);
            return answer.Task;
        }

        public void ActionSheet(ActionSheetConfig config)
        {
            List<ActionSheetOption> options = (config.Options ?? new List<ActionSheetOption>()).ToList();
            UserDialogs.Show(new ShownDialog(DialogKind.ActionSheet, config.Title, null, null, null, options.Select(option => option.Text),
                button => options.FirstOrDefault(option => option.Text == button)?.Action?.Invoke()), true);
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, object maskType = null)
        {
            var dialog = new ShownDialog(DialogKind.Loading, title, null, null, cancelText, null, button => onCancel?.Invoke());
            if (show)
                UserDialogs.Show(dialog, false);
            else
                dialog.Close();
            return new ProgressDialog(dialog);
        }
    }

    internal class ProgressDialog : IProgressDialog
    {
        private readonly ShownDialog _dialog;

        public ProgressDialog(ShownDialog dialog)
        {
            _dialog = dialog;
        }

        public string Title
        {
            get => _dialog.Title;
            set => _dialog.Title = value;
        }

        public int PercentComplete
        {
            get => _dialog.PercentComplete;
            set => _dialog.PercentComplete = value;
        }

        public void Hide()
        {
            _dialog.Close();
        }

        public void Dispose()
        {
            Hide();
        }
    }
}
