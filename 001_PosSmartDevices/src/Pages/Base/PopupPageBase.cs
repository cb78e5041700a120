/*
 * Base for popup pages, following the same tap-lock, same-type and auto-lock conventions as
 * ContentPageBase. Touch activity comes in from outside through SendTouchEvent, which raises
 * OnTapped and so resets the auto-lock timer. Popups are pushed through PopupNavigation.Instance
 * and full pages modally through App.Navigator. When a popup disappears, it hands barcode focus
 * back to the page beneath before raising OnClose.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using PosSmartDevices.Common;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PosSmartDevices.Pages.Base
{
    public class PopupPageBase : PopupPage, ITapLock
    {
        public TapLockVars TapLockVars { get; set; }

        /// <summary>
        /// Lets code outside the popup report a touch; the constructor has hooked OnTapped to the
        /// timer reset.
        /// </summary>
        public void SendTouchEvent()
        {
            OnTapped?.Invoke();
        }
        public event Action OnClose = () => { };
        /// <summary>
        /// Both events start with an empty handler, so raising them never hits null.
        /// </summary>
        public event Action OnTapped = () => { };

        public PopupPageBase()
        {
            OnTapped += OnScreenTouch;
        }

        private void OnScreenTouch()
        {
            ResetAutoLockTimer(this);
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
                // The restart is tied to the user dismissing the dialog; until then the timer
                // stays stopped.
                config.OnAction += AutoLockTimer.Start;

                UserDialogs.Instance.Alert(config);

                AutoLockTimer.Stop();

                this.ReleaseTapLock();
            }
        }

        protected void ShowErrorMessage(string message)
        {
            // Uses AlertManager directly, so unlike ShowMessage it ignores the tap lock and leaves
            // the timer running.
            AlertManager.DisplayAlert(AppResources.Error, message, AppResources.Ok);
        }

        protected async void AcceptCancelCallBack(MessagingCenterArgs args)
        {
            // When CheckTabLock is false the lock is not taken, but ReleaseTapLock still runs
            // afterwards.
            if (args.CheckTabLock == false || this.AcquireTapLock())
            {
                bool accept = await AlertManager.DisplayAlert(args.Title, args.Message, args.AcceptText, args.CancelText);
                if (accept)
                    args.Accept?.Invoke(accept);
                else
                    args.Cancel?.Invoke(true);
                this.ReleaseTapLock();
            }
        }

        protected void ShowNoInternetConnectionAlert()
        {
            // Routed through ShowMessage, so it is tap-locked and pauses the auto-lock timer,
            // unlike the ContentPageBase version.
            ShowMessage(AppResources.ConnectionError, AppResources.NoInternetConnectionMsg, AppResources.Cancel);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void ResetAutoLockTimer(object obj)
        {
            AutoLockTimer.Reset();
        }


        public void ShowPopupPage(PopupPage page)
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
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Pushed through the shared PopupNavigation instance; the lock is released
                    // once the push is queued, not when it completes.
                    await PopupNavigation.Instance.PushAsync(page);
                });

                this.ReleaseTapLock();
            }
        }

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
                // Awaited, so the lock is kept until the popup is on the stack.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await PopupNavigation.Instance.PushAsync(page);
                });

                this.ReleaseTapLock();
            }
        }

        public void ShowPage(ContentPageBase page)
        {
            if (page == null)
            {
                ShowErrorMessage(AppResources.ErrorInOpeningPage);
                return;
            }
            // Same-type check against App.Navigator's modal stack, as in ContentPageBase.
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
            // Focus is handed back before GC.Collect and OnClose run.
            RestFocusOnBarcodeEntry();
            GC.Collect();
            OnClose();
        }

        private void RestFocusOnBarcodeEntry()
        {
            // Needs an exact RootPage type (a derived type does not match) and exactly one entry
            // on the popup stack.
            if (Parent.GetType() == typeof(RootPage) && PopupNavigation.Instance.PopupStack.Count == 1)
            {
                RootPage rootPage = Parent as RootPage;
                // Focus goes only to a MaterialView that is the current page of the RootPage's
                // detail NavigationPage.
                if (rootPage?.Detail is NavigationPage navigationPage && navigationPage.CurrentPage is MaterialView currentPage)
                    currentPage.SetBarcodeEntryFocused();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Consumes the hardware back press, so it cannot close the popup.
            return true;
        }
    }
}
