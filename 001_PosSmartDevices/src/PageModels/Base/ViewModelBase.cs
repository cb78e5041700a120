/*
 * Base class for page view models that shares the in-memory repository, the current user,
 * connectivity checks, device authentication and popup navigation. Views subscribe to its message
 * events, and derived classes call the protected Request methods, which only raise those events,
 * so the base itself shows nothing. Connectivity checks ask the common service and compare the
 * answer with the shared ConnectionStatus.LastServiceStatus, so OnServiceLost and OnServiceBack
 * run only when the state changes. A successful device check also writes the shift open or shift
 * close URL into shared constants.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using Plugin.Connectivity;
using PosSmartDevices.Utilities;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.Base
{
    public class ViewModelBase : BindableBase
    {
        /// <summary>
        /// Set to a GeneralServiceSwitchHandler in the constructor; derived classes can assign
        /// another handler to change what happens when the service drops or returns.
        /// </summary>
        protected IServiceSwitchHandler ServiceHandler;
        /// <summary>
        /// Captured once at construction from the shared repository accessor, while CurrentUser
        /// calls the accessor again on every read.
        /// </summary>
        public InMemoryDataRepository InMemoryDataRepository { get; } = InMemoryDataRepository.GetInMemoryDataRepository();
        public PosEmployee CurrentUser => InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser;
        public bool HasInternetConnection
        {
            get
            {
                // This reports only whether the device has a network; it does not ask the POS
                // service, unlike IsServiceAvailable.
                return CrossConnectivity.Current.IsConnected;
            }
        }
        public Command DoneCommand { get; set; }

        private bool _isOnBackground;

        public bool IsOnBackground
        {
            get { return _isOnBackground; }
            set { SetProperty(ref _isOnBackground, value); }
        }

        /// <summary>
        /// Every event starts with an empty delegate, so a request raised before any view
        /// subscribes is dropped instead of failing.
        /// </summary>
        public event Action<MessagingCenterArgs> AcceptCancelMessageEvent = delegate { };
        public event Action NoInternetConnectionEvent = delegate { };
        public event Action<string> AlertMessageEvent = delegate { };
        public event Action<string, string> SuccessMessageEvent = delegate { };
        public event Action<string> ErrorMessageEvent = delegate { };
        public event Action<string, string> ErrorMessageAlertEvent = delegate { };
        public event Action<string> WarningMessageEvent = delegate { };

        
        public ViewModelBase()
        {
            ServiceHandler = new GeneralServiceSwitchHandler();
            IsOnBackground = false;
        }
        
        protected virtual async Task<bool> OnServiceLost()
        {
            return await ServiceHandler.HandleServiceLost();
        }

        protected virtual async Task<bool> OnServiceBack()
        {
            // If the resync after the service returns fails, a transfer error is shown and false
            // is returned.
            if (!await ServiceHandler.HandleServiceBack())
            {
                ErrorMessageRequest(Resources.AppResources.ErrorInTransferData + " OnServiceBack");
                return false;
            }
            return true;
        }

        protected virtual void ShowNoInternetConnectionAlert()
        {
            NoInternetConnectionEvent();
        }
        protected virtual void ShowServiceUnavailableAlert()
        {
            ErrorMessageRequest(Resources.AppResources.WrongConnectionInfo);
        }

        protected virtual void ShowInternetUnavailableAlert()
        {
            ErrorMessageRequest(Resources.AppResources.NoIntenertConnectionError);
        }
        protected void AcceptCancelMessageRequest(string message, Action onAcceptCallBack, string acceptText = null, string cancelText = null, string title = "Title", bool CheckTabLock = true, Action onCancelCallback = null)
        {
            // Auto lock is paused while the dialog waits, and both the Accept and Cancel callbacks
            // restart it, so the view must invoke one of them or the timer stays stopped.
            AutoLockTimer.Stop();
            if (string.IsNullOrEmpty(cancelText))
                cancelText = Resources.AppResources.Cancel;
            if (string.IsNullOrEmpty(acceptText))
                acceptText = Resources.AppResources.Ok;
            // The title parameter defaults to the literal "Title", but an explicitly passed null
            // or empty title falls back to the localized resource.
            if (string.IsNullOrEmpty(title))
                title = Resources.AppResources.Title;
            AcceptCancelMessageEvent(new MessagingCenterArgs
            {
                Message = message,
                Accept = accept =>
                {
           
                    AutoLockTimer.Start();
                    // The accept callback runs only when the view passes true.
                    if (accept)
                        onAcceptCallBack();
                    
                },
                Cancel = cancel =>
                {
          
                    AutoLockTimer.Start();
                    // The cancel callback is optional and runs only when the view passes true and
                    // a callback was given.
                    if (cancel && onCancelCallback != null)
                        onCancelCallback();
             

                },
                CancelText = cancelText,
                AcceptText = acceptText,
                Title = title
            });
        }
        protected void AlertMessageRequest(string message)
        {
            AlertMessageEvent(message);
        }

        protected void SuccessMessageRequest(string message, string title)
        {
            SuccessMessageEvent(message, title);
        }
        protected void ErrorMessageRequest(string message)
        {
            ErrorMessageEvent(message);
        }
        /// <summary>
        /// This overload takes the title first and raises the separate alert event, not
        /// ErrorMessageEvent.
        /// </summary>
        protected void ErrorMessageRequest(string title, string message)
        {
            ErrorMessageAlertEvent(title, message);
        }

        protected void WarningMessageRequest(string message)
        {
            WarningMessageEvent(message);
        }
        /// <summary>
        /// There are four outcomes, based on the shared last status. Down to up records up, runs
        /// OnServiceBack and returns true even if the resync failed. Up to down alerts, records
        /// down, runs OnServiceLost and returns false. Still down alerts again and returns false.
        /// Still up returns true.
        /// </summary>
        public virtual async Task<bool> IsInternetConnected(bool showProgressBar = false)
        {
            bool isServiceAvailable = await IsServiceAvailable(showProgressBar);
            if (!ConnectionStatus.LastServiceStatus && isServiceAvailable)
            {
                // The new status is stored before the awaited handler, so a second check during
                // the resync already sees the service as up and does not start another
                // OnServiceBack.
                ConnectionStatus.LastServiceStatus = isServiceAvailable;
                await OnServiceBack();
                return true;
            }

            if (ConnectionStatus.LastServiceStatus && !isServiceAvailable)
            {
                ShowNoInternetConnectionAlert();
                ConnectionStatus.LastServiceStatus = isServiceAvailable;
                await OnServiceLost();
                return false;
            }

            if (!isServiceAvailable)
            {
                ShowNoInternetConnectionAlert();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike IsInternetConnected, this leaves ConnectionStatus and the lost and back handlers
        /// untouched, and it alerts only when asked to.
        /// </summary>
        public virtual async Task<bool> IsConnectionAvailable(bool showAlertMsg = false, bool showProgressBar = false)
        {
            bool isConnAvailable = await IsServiceAvailable(showProgressBar);
            if (showAlertMsg && !isConnAvailable)
            {
                ShowNoInternetConnectionAlert();
            }
            return isConnAvailable;
        }

        protected async Task<bool> IsServiceAvailable(bool showProgressBar = false)
        {
            return await DataRepository.CommonService.IsAvailable(showProgressBar);
        }

        /// <summary>
        /// The local network is checked first, and the server call is skipped entirely when
        /// offline.
        /// </summary>
        public async Task<bool> IsDeviceAuthenticated(DevicePOS devicePOS)
        {
            bool authResult = false;
            if (!HasInternetConnection)
            {
                ShowInternetUnavailableAlert();
                return authResult;
            }
            authResult = await IsDeviceValid(devicePOS);
            return authResult;
        }

        public async Task<bool> IsDeviceValid(DevicePOS devicePOS)
        {
            bool authResult = false;
            if (InMemoryDataRepository != null)
            {
                // The device info in the repository is refreshed before the server validates the
                // device.
                InMemoryDataRepository.InitDeviceInfo();
                DeviceInfo deviceInfo = InMemoryDataRepository.CurrentDeviceInfo;
                DeviceAuthResponse response = await DataRepository.CommonService.DeviceIsValid(devicePOS);

                // A null response and a missing repository both end in the same generic
                // authentication error; a response that is not authenticated shows the server's
                // description instead.
                if (response != null)
                {
                    // On success the returned URL is stored as the shift close or shift open URL,
                    // depending on the device's variable code; any other code stores nothing but
                    // still succeeds.
                    if (response.Data.AuthenticationStatus == AuthenticationCode.Authenticated)
                    { 
                        if(devicePOS.DeviceInfo.VariableCode == Common.Constants.ShiftCloseCode)
                            Common.Constants.ShiftCloseURL = response.Data.Url;
                        else if (devicePOS.DeviceInfo.VariableCode == Common.Constants.ShiftOpenCode)
                            Common.Constants.ShiftOpenURL = response.Data.Url;
                        authResult = true;
                    }
                    else
                        ErrorMessageRequest(response.Description);
                }
                else
                    ErrorMessageRequest(Resources.AppResources.DeviceAuthenticateMsgError);
            }
            else
                ErrorMessageRequest(Resources.AppResources.DeviceAuthenticateMsgError);
            return authResult;
        }

        public void ShowPopupPage(PopupPage page)
        {
            if (page == null)
            {
                ErrorMessageRequest(Resources.AppResources.ErrorInOpeningPage);
                return;
            }

                // A popup of the same type already on top is not pushed again; the check compares
                // types, not instances, so a repeated request while one is shown is ignored.
                if (PopupNavigation.Instance.PopupStack.Count != 0)
                    if(PopupNavigation.Instance.PopupStack.LastOrDefault().GetType() == page.GetType())
                        return;
            
            // The push is posted to the UI thread without waiting, so this method returns before
            // the page appears; ShowPopupPageAsync is the awaitable variant.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PushAsync(page, true);
            });
        }
        public async Task ShowPopupPageAsync(PopupPage page)
        {
            if (page == null)
            {
                ErrorMessageRequest(Resources.AppResources.ErrorInOpeningPage);
                return ;
            }

            if (PopupNavigation.Instance.PopupStack.Count != 0)
                if (PopupNavigation.Instance.PopupStack.LastOrDefault().GetType() == page.GetType())
                    return;

            // Awaiting the main-thread call means callers continue only after the popup push
            // completes.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                await PopupNavigation.Instance.PushAsync(page, true);
            });
        }
    }
}
