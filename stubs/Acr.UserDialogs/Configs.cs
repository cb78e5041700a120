// Stand-in for Acr.UserDialogs' dialog settings: what a caller hands to Alert and ActionSheet.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";

        /// <summary>
        /// Runs when the user presses OK.
        /// </summary>
        public Action OnAction { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; set; }
        public Action Action { get; set; }
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
        void Hide();
    }
}
