/*
 * Base for embedded views that need the same tap-locked popup and alert helpers as pages. Popups
 * are pushed and popped through the view's Navigation. Alerts are shown with Acr UserDialogs, with
 * the auto-lock timer paused while an alert is open. A push is skipped when the top popup already
 * has the same type.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using PosSmartDevices.Common;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PosSmartDevices.Pages.Base
{
    public class ContentViewBase : ContentView, ITapLock
    {
        public TapLockVars TapLockVars { get; set; }

        /// <summary>
        /// Being async void, callers cannot await it, but the tap lock is held until the push has
        /// finished.
        /// </summary>
        public async void ShowPopupPage(PopupPage page)
        {

            if (page == null)
            {
                ShowErrorMessage(AppResources.ErrorInOpeningPage);
                return;
            }
            if (PopupNavigation.Instance.PopupStack.Count != 0)
            {
                if (PopupNavigation.Instance.PopupStack.LastOrDefault().GetType() == page.GetType())
                    return;
            }

            if (this.AcquireTapLock())
            {
                await Navigation.PushPopupAsync(page);
                this.ReleaseTapLock();
            }
        }

        public async void RemovePopupPage()
        {
            // Skipped while the tap lock is held, so a pop requested during another tapped action
            // does not happen.
            if (this.AcquireTapLock())
            {
                // Pops the topmost page of the popup stack.
                await Navigation.PopPopupAsync();
                this.ReleaseTapLock();
            }
        }

        protected void ShowMessage(string title, string message, string cancel)
        {
            if (this.AcquireTapLock())
            {
                AlertConfig config = new AlertConfig()
                {
                    Title = title,
                    Message = message,
                    OkText = cancel
                };
                // The timer stays stopped while the dialog is up and restarts when the user
                // dismisses it.
                config.OnAction += AutoLockTimer.Start;

                UserDialogs.Instance.Alert(config);
                AutoLockTimer.Stop();

                this.ReleaseTapLock();
            }
        }

        protected void ShowErrorMessage(string message)
        {
            // Goes through ShowMessage, so an error raised while the tap lock is held is not
            // shown.
            ShowMessage(AppResources.Error, message, AppResources.Ok);
        }
    }
}
