// Stand-in for the Android platform's page dialogs (Page.DisplayAlert, Page.DisplayActionSheet):
// nothing is drawn, so each dialog is recorded in PageDialogs.Shown and the run plays the user,
// pressing a button of a shown dialog (PageDialog.Press) or queueing the buttons to press in
// PageDialogs.Answers. A dialog with no answer stays open.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class PageDialogs
    {
        private static readonly object subscriber = new object();
        private static readonly List<PageDialog> shown = new List<PageDialog>();

        /// <summary>
        /// Every dialog shown so far, oldest first.
        /// </summary>
        public static IReadOnlyList<PageDialog> Shown
        {
            get
            {
                lock (shown)
                    return shown.ToArray();
            }
        }

        /// <summary>
        /// Buttons the user will press, in order: each dialog that opens takes the next one.
        /// </summary>
        public static ConcurrentQueue<string> Answers { get; } = new ConcurrentQueue<string>();

        internal static void Listen()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) => Show(new PageDialog(page, args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) => Show(new PageDialog(page, args)));
        }

        private static void Show(PageDialog dialog)
        {
            lock (shown)
                shown.Add(dialog);
            if (Answers.TryDequeue(out string answer))
                dialog.Press(answer);
        }
    }

    public class PageDialog
    {
        private readonly AlertArguments alert;
        private readonly ActionSheetArguments actionSheet;

        internal PageDialog(Page page, AlertArguments alert)
        {
            Page = page;
            this.alert = alert;
            Title = alert.Title;
            Message = alert.Message;
            Buttons = new[] { alert.Accept, alert.Cancel }.Where(b => b != null).ToArray();
        }

        internal PageDialog(Page page, ActionSheetArguments actionSheet)
        {
            Page = page;
            this.actionSheet = actionSheet;
            Title = actionSheet.Title;
            Buttons = new[] { actionSheet.Destruction }.Concat(actionSheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { actionSheet.Cancel }).Where(b => b != null).ToArray();
        }

        public Page Page { get; }

        public bool IsActionSheet => actionSheet != null;

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        public bool IsAnswered { get; private set; }

        /// <summary>
        /// Closes the dialog with that button: an alert answers whether it was the accept button,
        /// an action sheet answers the button's text.
        /// </summary>
        public void Press(string button)
        {
            if (IsAnswered)
                return;
            IsAnswered = true;
            if (alert != null)
                alert.SetResult(button != null && button == alert.Accept);
            else
                actionSheet.SetResult(button);
        }
    }
}
