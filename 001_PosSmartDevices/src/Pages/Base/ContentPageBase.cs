/*
 * Base for full-screen pages. It hides the navigation bar and back button, swallows the hardware
 * back press, and turns each tap or swipe into an auto-lock timer reset plus a barcode-entry
 * refocus. Alerts and navigation go through the ITapLock helpers (AcquireTapLock and
 * ReleaseTapLock). Each push is skipped when a page of the same type is already on top of the
 * stack it targets. RunIsBusyTask and RunIsBusyTaskAsync give subclasses a separate one-at-a-time
 * guard through IsLocked.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Common;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PosSmartDevices.Pages.Base
{
    public class ContentPageBase : MR.Gestures.ContentPage, ITapLock, IDisposable
    {
        public TapLockVars TapLockVars { get; set; }

        /// <summary>
        /// Starts with an empty handler so OnDisappearing can raise it without a null check.
        /// </summary>
        public event Action OnClose = () => { };

		public ContentPageBase()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            // Swipes share the tap handler, so either gesture counts as user activity.
            TappedCommand = new Command(OnTapped);
            SwipedCommand = new Command(OnTapped);
        }

        private void OnTapped(object obj)
        {
            RestFocusOnBarcodeEntry();
            ResetAutoLockTimer(obj);
        }

        private void ResetAutoLockTimer(object obj)
        {
            AutoLockTimer.Reset();
        }

        private void RestFocusOnBarcodeEntry()
        {
            // Refocuses only when this page is a MaterialView and no popup is open, so inputs
            // inside a popup keep their focus.
            if (this is MaterialView materialView && PopupNavigation.Instance.PopupStack.Reverse().Count() == 0)
                materialView.SetBarcodeEntryFocused();
        }

        protected void ShowNoInternetConnectionAlert()
        {
            AlertManager.DisplayAlert(AppResources.ConnectionError, AppResources.NoInternetConnectionMsg, AppResources.Cancel);
        }

        public async void AcceptCancelCallBack(MessagingCenterArgs args)
        {
            // When CheckTabLock is false the dialog is shown without taking the lock, yet
            // ReleaseTapLock still runs afterwards.
            if (args.CheckTabLock == false || this.AcquireTapLock())
            {
                bool accept = await AlertManager.DisplayAlert(args.Title, args.Message, args.AcceptText, args.CancelText);
                // Both callbacks receive true; which one runs tells the caller what the user
                // chose.
                if (accept) args.Accept?.Invoke(accept);
                else args.Cancel?.Invoke(true);
                this.ReleaseTapLock();
            }
        }

        protected void ShowErrorMessage(string title, string message)
        {
            Acr.UserDialogs.AlertConfig config = new Acr.UserDialogs.AlertConfig()
            {
                Title = title,
                Message = message,
                OkText = AppResources.Ok
            };
            // The auto-lock timer is stopped once the alert is shown and restarted by OnAction
            // when the user dismisses it, so the device does not lock over an open message.
            config.OnAction += AutoLockTimer.Start;
            Acr.UserDialogs.UserDialogs.Instance.Alert(config);
            AutoLockTimer.Stop();
        }

        protected void ShowInfoMessage(string message)
        {
            Acr.UserDialogs.AlertConfig config = new Acr.UserDialogs.AlertConfig()
            {
                Title = AppResources.Info,
                Message = message,
                OkText = AppResources.Ok
            };

            config.OnAction += AutoLockTimer.Start;

            Acr.UserDialogs.UserDialogs.Instance.Alert(config);
            AutoLockTimer.Stop();
        }

        protected void ShowSuccessMessage(string message, string title)
        {
            Acr.UserDialogs.AlertConfig config = new Acr.UserDialogs.AlertConfig()
            {
                Title = title,
                Message = message,
                OkText = AppResources.Ok
            };

            config.OnAction += AutoLockTimer.Start;

            Acr.UserDialogs.UserDialogs.Instance.Alert(config);
            AutoLockTimer.Stop();
        }

        /// <summary>
        /// Unlike the two-argument overload, this one uses AlertManager and leaves the auto-lock
        /// timer running.
        /// </summary>
        protected void ShowErrorMessage(string message)
        {
            AlertManager.DisplayAlert(AppResources.Error, message, AppResources.Ok);
        }

        protected void ShowAlertMessage(string title, string message, Action onOkClick)
        {
            AlertManager.DisplayAlert(title, message, onOkClick);
        }

        protected void ShowMessage(string title, string message, string cancel)
        {
            // If another tapped action holds the lock, the message is dropped rather than queued.
            if (this.AcquireTapLock())
            {
                AlertManager.DisplayAlert(title, message, cancel);
                this.ReleaseTapLock();
            }
        }

        public void ShowPopupPage(PopupPage page)
        {
            if (page == null)
            {
                ShowErrorMessage(AppResources.ErrorInOpeningPage);
                return;
            }
            // Stops a second popup of the same type from being stacked, for example after a double
            // tap; the call returns silently.
            if (PopupNavigation.Instance.PopupStack.Count != 0)
            {
                if (PopupNavigation.Instance.PopupStack.LastOrDefault().GetType() == page.GetType())
                    return;
            }

            if (this.AcquireTapLock())
            {
                // The push is only queued on the main thread, so the lock is released before the
                // popup has actually opened.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushPopupAsync(page);
                });

                this.ReleaseTapLock();
            }
        }

        /// <summary>
        /// Same checks as ShowPopupPage, but the push is awaited, so the tap lock is held until the
        /// popup is on the stack and callers can continue after it.
        /// </summary>
        public async Task ShowPopupPageAsync(PopupPage page)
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
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await Navigation.PushPopupAsync(page);
                });

                this.ReleaseTapLock();
            }
        }

        /// <summary>
        /// Pushes modally on App.Navigator's navigation, and the same-type check is made against
        /// its modal stack.
        /// </summary>
        public void ShowPage(ContentPageBase page)
        {
            if (page == null)
            {
                ShowErrorMessage(AppResources.ErrorInOpeningPage);
                return;
            }
            if (App.Navigator.Navigation.ModalStack.Count != 0)
            {
                if (App.Navigator.Navigation.ModalStack.LastOrDefault().GetType() == page.GetType())
                    return;
            }

            if (this.AcquireTapLock())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.Navigator.Navigation.PushModalAsync(page);
                });

                this.ReleaseTapLock();
            }
        }

        public async Task ShowPageAsync(ContentPageBase page)
        {
            if (page == null)
            {
                ShowErrorMessage(AppResources.ErrorInOpeningPage);
                return;
            }
            if (App.Navigator.Navigation.ModalStack.Count != 0)
            {
                if (App.Navigator.Navigation.ModalStack.LastOrDefault().GetType() == page.GetType())
                    return;
            }

            if (this.AcquireTapLock())
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await App.Navigator.Navigation.PushModalAsync(page);
                });

                this.ReleaseTapLock();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a full collection each time a page leaves the screen, before any OnClose
            // subscribers run.
            GC.Collect();
            OnClose();
        }

        public virtual void Dispose()
        {
            // Only suppresses finalisation; the method is virtual so subclasses can release their
            // own resources.
            GC.SuppressFinalize(this);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so pages close only through their
            // own controls.
            return true;
        }

        /// <summary>
        /// Busy flag shared by both RunIsBusyTask overloads on this page instance.
        /// </summary>
        private bool IsLocked { get; set; }

        protected async Task RunIsBusyTaskAsync(Func<Task> awaitableTask, bool isForcedLock = false)
        {
            // A call made while another is still running is dropped, not queued; passing
            // isForcedLock as true skips the task outright.
            if (IsLocked || isForcedLock)
                return;

            IsLocked = true;
            try
            {
                await awaitableTask();
            }
            finally
            {
                // Cleared in finally, so a task that throws does not block later calls.
                IsLocked = false;
            }
        }

        /// <summary>
        /// Synchronous twin; the flag is cleared as soon as the action returns, so it only blocks
        /// calls made from inside the action itself.
        /// </summary>
        protected void RunIsBusyTask(Action awaitableTask, bool isForcedLock = false)
        {
            if (IsLocked || isForcedLock)
                return;

            IsLocked = true;
            try
            {
                awaitableTask();
            }
            finally
            {
                IsLocked = false;
            }
        }
    }
}
