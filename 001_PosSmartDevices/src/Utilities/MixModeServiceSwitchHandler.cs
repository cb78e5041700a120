/*
 * Reacts to the backend service coming back or going away. When it returns, the handler shows a
 * toast, runs a data transfer behind a progress bar, and re-initializes ExternalOperationService
 * only when the transfer reports no message. When the service is lost, it only shows a warning
 * toast.
 */
using System;
using System.Threading.Tasks;
using Plugin.Toasts;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.DataRepository;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Resources;
using Xamarin.Forms;

namespace PosSmartDevices.Utilities
{
    public class MixModeServiceSwitchHandler : IServiceSwitchHandler
    {
        private IProgressBarManager _progressBarManager;

        public MixModeServiceSwitchHandler()
        {
            _progressBarManager = new ProgressBarManger();
        }

        public async Task<bool> HandleServiceBack()
        {
            ToastNotification.ShowToast(ToastNotificationType.Success, AppResources.ServiceAvailable,
                AppResources.ServiceAvailableMsg, TimeSpan.FromSeconds(15));
            var dataSynchronizer =
                DependencyService.Get<DataSynchronizer>();
            _progressBarManager.ShowProgressBar(AppResources.DataSynchronizationMsgTitel);
            var resultMessage = await dataSynchronizer.TransferData(true);
            // Any non-empty message, including null, counts as failure: the bar is hidden and
            // false is returned without initializing external operations.
            if (resultMessage != string.Empty)
            {
                _progressBarManager.HideProgressBar();
                return false;
            }

            ExternalOperationService.Initialize();
            _progressBarManager.HideProgressBar();
            return true;
        }

        public Task<bool> HandleServiceLost()
        {
            ToastNotification.ShowToast(ToastNotificationType.Warning, AppResources.ServiceUnavailable,
                AppResources.ServiceUnavailableMsg, TimeSpan.FromSeconds(15));
            // Returns an already completed true task.
            return Task.FromResult(true);
        }
    }
}
