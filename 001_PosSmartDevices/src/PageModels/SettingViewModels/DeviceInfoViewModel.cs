/*
 * Drives the device registration form. It loads the subscription plans the user can pick and, on
 * the Done command, sends the edited DeviceInfo to the registration service. CurrentDeviceInfo
 * comes from InMemoryDataRepository after InitDeviceInfo runs, so the form edits that shared
 * object directly. A successful registration copies the returned keys onto it, saves it to the
 * local SQLite store, initialises the properties table and replaces the main page with
 * ConnectionSettings. The isEnabled flag blocks a second save while one is in progress.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Pages;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.SettingViewModels
{
	public class DeviceInfoViewModel : ViewModelBase
    {
		#region Fields
		private int connectionTypeIndex = 0;
		private IProgressBarManager _progressBarManager;
		DeviceInfo _CurrentDeviceInfo;
		List<ProductPlan> productPlanData;
		bool isEnabled;
		#endregion

		#region Properties
		public Command AuthenticateDeviceCommand { get; set; }
		public double EntryFontSize { get; set; }
		public double LabelFontSize { get; set; }
		/// <summary>
		/// Casts the picker index to ServiceConnectionType, so the index order must match the
		/// enum's numeric values. The result is passed to InitializePropertiesTable after a
		/// successful registration.
		/// </summary>
		private ServiceConnectionType connectionType => (ServiceConnectionType)ConnectionTypeIndex;
		public int ConnectionTypeIndex
		{
			set { SetProperty(ref connectionTypeIndex , value); OnPropertyChanged("connectionType"); }
			get { return connectionTypeIndex; }
		}
		public DeviceInfo CurrentDeviceInfo
		{
			get { return _CurrentDeviceInfo; }
			set { SetProperty(ref _CurrentDeviceInfo, value); }
		}
		public List<ProductPlan> ProductPlanData
		{
			set { SetProperty(ref productPlanData, value); }
			get { return productPlanData; }
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
			set { SetProperty(ref isEnabled, value); }
		}

		#endregion
		#region Constructors
		public DeviceInfoViewModel()
        {
			isEnabled = true;
			InMemoryDataRepository.InitDeviceInfo();
			EntryFontSize = ApplicationResourceDictionary.SmallFontSize;
			LabelFontSize = ApplicationResourceDictionary.SmallFontSize;
			CurrentDeviceInfo = InMemoryDataRepository.CurrentDeviceInfo;
			_progressBarManager = new ProgressBarManger();
			DoneCommand = new Command(OnSaveDeviceInfoCommand);
		}
		#endregion

		#region method
		/// <summary>
		/// Returns true only when the service returns a non-empty plan list, which then replaces
		/// ProductPlanData. A null or empty list and any exception both show the same error and
		/// return false. The progress bar is hidden in finally whatever the outcome.
		/// </summary>
		public async Task<bool> LoadData()
		{
			bool vResult = false;
			if (!HasInternetConnection)
			{
				ShowInternetUnavailableAlert();
				return vResult;
			}
			try
			{
				_progressBarManager.ShowProgressBar(AppResources.DeviceRegistrationLoadDataProgMessage);

				List<ProductPlan> response = await DataRepository.CommonService.GetProductPlan(CurrentDeviceInfo);

				if (response != null && response.Count > 0)
				{
					ProductPlanData = response;
					vResult = true;
				}
				else
					ErrorMessageRequest(AppResources.DeviceRegistrationLoadSubscriptionPlanDataError);
			}
			catch (Exception)
			{
				ErrorMessageRequest(AppResources.DeviceRegistrationLoadSubscriptionPlanDataError);
			}
			finally
			{
				_progressBarManager.HideProgressBar();
			}
			return vResult;
		}
		private async void OnSaveDeviceInfoCommand()
		{
			if (!isEnabled)
				return;
			bool vIsVisible = false;
			try
			{
				if (CurrentDeviceInfo != null)
				{
					// This sets the field rather than the property, so no change is raised; it
					// only guards against re-entry. The finally block sets it back to true on
					// every exit, including the early returns below.
					isEnabled = false;

					if (!HasInternetConnection)
					{
						ShowInternetUnavailableAlert();
						return;
					}

					if (!isValidForm())
						return;

					_progressBarManager.ShowProgressBar(string.Empty);
					// Recorded so that finally hides the progress bar only when it was shown. The
					// early returns above skip showing it.
					vIsVisible = true;

					CurrentDeviceInfo.RegisterDate = DateTime.UtcNow;
					RegisterDeviceResponse response = await DataRepository.CommonService.DeviceRegister(CurrentDeviceInfo);

					if (response != null && response.Data != null && response.Data != null)
					{
						var deviceInfo = response.Data;
						if (deviceInfo.RegistrationStatus == AuthenticationCode.DeviceRegistered)
						{
							CurrentDeviceInfo.AppKey = deviceInfo.AppKey;
							CurrentDeviceInfo.PasswordKey =deviceInfo.PasswordKey;
							CurrentDeviceInfo.AppSecurityKey = deviceInfo.SecuirtyKey;
							CurrentDeviceInfo.RegistrationStatus = deviceInfo.RegistrationStatus;
							var save = await SqlLiteDataRepository.DeviceInfoService.InsertOrReplace(CurrentDeviceInfo);
							InMemoryDataRepository.InitializePropertiesTable(CurrentDeviceInfo.DeviceIdentifier, CurrentDeviceInfo.ServerIP, CurrentDeviceInfo.Port, connectionType);
							Application.Current.MainPage = new ConnectionSettings(CurrentDeviceInfo);
						}
						else
							ErrorMessageRequest(response.Description);
					}
					else
						ErrorMessageRequest(AppResources.DeviceRegisterMsgError);
				}
			}
			finally
			{
				if (vIsVisible)
					_progressBarManager.HideProgressBar();

				isEnabled = true;
			}
		}
		/// <summary>
		/// Checks the fields in a fixed order and shows the message for the first failure only. A
		/// ProductPlanId of 0 counts as missing. Returns true only when every check passes.
		/// </summary>
		private bool isValidForm()
		{
			bool vResult = false;
			if (!HasInternetConnection)
				ShowInternetUnavailableAlert();
			else if (string.IsNullOrEmpty(CurrentDeviceInfo.ClientName))
				ErrorMessageRequest(AppResources.DeviceRegistrationClientNameMissingErrorMsg);
			else if (string.IsNullOrEmpty(CurrentDeviceInfo.BussinessUnit))
				ErrorMessageRequest(AppResources.DeviceRegistrationBusinessUnitNameMissingErrorMsg);
			else if (CurrentDeviceInfo.ProductPlanId == 0)
				ErrorMessageRequest(AppResources.DeviceRegistrationProductPlanMissingErrorMsg);
			else if (string.IsNullOrEmpty(CurrentDeviceInfo.ServerIP))
				ErrorMessageRequest(AppResources.DeviceRegistrationServerURLMissingErrorMsg);
			else
				vResult = true;
			return vResult;
		}
		#endregion
	}
}
