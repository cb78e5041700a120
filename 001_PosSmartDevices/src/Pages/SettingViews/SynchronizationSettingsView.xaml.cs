/*
 * Lets the user choose which data categories to synchronize. Each checkbox is identified by its
 * StyleId, which maps both to a flag on the view model's SynchronizationOptions and to an employee
 * permission. Checking a box sets its flag. If the current user lacks that permission, the box is
 * unchecked again and a supervisor approval is requested, and an approval re-checks it. Checking
 * the groups box clears and disables the new and modified material boxes. When the view model
 * raises Done, services are re-initialized, in-memory data is reloaded from SQLite, option
 * permissions are refreshed and every box is cleared.
 */
using System;
using System.Collections.Generic;
using PosSmartDevices.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.Enum;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Pages.Base;
using Syncfusion.XForms.Buttons;

namespace PosSmartDevices.Pages.SettingViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SynchronizationSettingsView : ContentView
    {
        /// <summary>
        /// The checkbox handler matches a sender's StyleId against these ids. A StyleId matching
        /// none of them sets no option and maps to the Syncronization permission.
        /// </summary>
        private const string SynchronizeGroupsId = "SynchronizeGroups";
        private const string SynchronizeNewMaterialId = "SynchronizeNewMaterial";
        private const string SynchronizeModifiedMaterialId = "SynchronizeModifiedMaterial";
        private const string SynchronizeMaterialImageId = "SynchronizeMaterialImage";
        private const string SynchronizeCustomersId = "SynchronizeCustomers";
        private const string SynchronizeAccountsId = "SynchronizeAccounts";
        private const string SynchronizeExchangeId = "SynchronizeExchange";
        private const string SynchronizeSpecialOffersId = "SynchronizeSpecialOffers";
        private const string SynchronizePrintId = "SynchronizePrint";
        /// <summary>
        /// Holds the box from the latest StateChanged event, because OnSupervisorApprovalDone
        /// receives only the permission result and needs these to know which box and option to
        /// restore.
        /// </summary>
        private SfCheckBox _currnetCheckedCheckBox = null;
        private string _checkBoxName;
        /// <summary>
        /// Permissions a supervisor approved while this view lives. A box whose permission is
        /// listed here is accepted without a new prompt, and nothing removes entries.
        /// </summary>
        private List<EmployeePermissionType> supervisorPermissions = new List<EmployeePermissionType>();
        private readonly InMemoryDataRepository _inMemoryRepository;
        private ContentPageBase contentPageBase = new ContentPageBase();

        public ConnectionSettingsPageModel ViewModel { get; set; }

        public SynchronizationSettingsView()
        {
            InitializeComponent();

            this.BindingContext = ViewModel = new ConnectionSettingsPageModel();

            ViewModel.IsInternalSync = true;

            var dataRepository = InMemoryDataRepository.GetInMemoryDataRepository();
            dataRepository.InitDeviceInfo();

            ViewModel.CurrentDeviceInfo = dataRepository.CurrentDeviceInfo;
			// Synchronization starts with every option off, and options are turned on only as
			// boxes get checked.
			ViewModel.SynchronizationOptions.DisableAllOptions();
			ViewModel.SynchronizationOptions.CloseSyncProgressOnSyncComplete = false;

            ViewModel.AcceptCancelMessageEvent += AcceptCancelMessageEventHandler;
			ViewModel.Done += OnSyncDone;

			_inMemoryRepository = InMemoryDataRepository.GetInMemoryDataRepository();
        }

		private void OnSyncDone()
		{
			// The services are re-initialized before FetchDataFromSqlLite so the reload runs
			// against them.
			DataRepository.ExternalOperationService.Initialize();
			SqlLiteDataRepository.ExternalOperationService.Initialize();
			_inMemoryRepository.FetchDataFromSqlLite();

			ViewModel.SynchronizationOptions.UpdateCurrentUserSynchronizationOptionsPermissions();
			// Unchecking each box raises StateChanged, which sets its option to false and returns
			// before any permission check.
			UnCheckAllCheckBoxes();
		}

		private void UnCheckAllCheckBoxes()
        {
			SynchronizeGroups.IsChecked = false;
            SynchronizeCustomers.IsChecked = false;
            SynchronizeAccounts.IsChecked = false;
            SynchronizeExchange.IsChecked = false;
            SynchronizeSpecialOffers.IsChecked = false;
            SynchronizePrint.IsChecked = false;
            SynchronizeNewMaterial.IsChecked = false;
            SynchronizeModifiedMaterial.IsChecked = false;
            SynchronizeMaterialImage.IsChecked = false;
        }

        /// <summary>
        /// Shared by the checkboxes, which is why it works from the sender's StyleId. For example,
        /// a user without UpdateClients checks the customers box: the option becomes true, then the
        /// box is unchecked, the option is set back to false, and a supervisor is asked for
        /// UpdateClients.
        /// </summary>
        private void SynchronizeAccounts_StateChanged(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            if (sender is SfCheckBox)
			{
				_currnetCheckedCheckBox = sender as SfCheckBox;
				_checkBoxName = _currnetCheckedCheckBox.StyleId;

				SetSynchronizationOption(_checkBoxName, e.IsChecked.Value);

				// This comparison ignores case, while the switches in GetPermission and
				// SetSynchronizationOption match case exactly.
				if (string.Compare(_checkBoxName, SynchronizeGroupsId, true) == 0)
                {
					EnableNewMaterialsOptions(e.IsChecked.Value);
				}

				if (!e.IsChecked.GetValueOrDefault())
				{
					return;
				}

				// The four material boxes share UpdateMatsAndPrices, so one supervisor approval
				// covers all of them.
				if (supervisorPermissions.Exists((sp) => sp == GetPermission(_checkBoxName)))
				{
					return;
				}

				if (!ViewModel.CurrentUser.IsHasPermission(GetPermission(_checkBoxName)))
				{
					// Setting IsChecked here re-enters this handler with an unchecked state, which
					// returns early.
					_currnetCheckedCheckBox.IsChecked = false;
					SetSynchronizationOption(_checkBoxName, false);
					Supervisor.GetPermission(Guid.Empty, 0, OnSupervisorApprovalDone, GetPermission(_checkBoxName));
				}
			}
        }

		/// <summary>
		/// Unchecking groups only re-enables the two material boxes; they stay unchecked.
		/// </summary>
		private void EnableNewMaterialsOptions(bool isAllMatEnabled)
        {
			if (isAllMatEnabled)
			{
				/* If SynchronizeGroups is checked, SynchronizeNewMaterial and SynchronizeModifiedMaterial should be unchecked */
				SynchronizeNewMaterial.IsChecked = !isAllMatEnabled;
				SynchronizeModifiedMaterial.IsChecked = !isAllMatEnabled;
			}

			/* If SynchronizeGroups is checked, SynchronizeNewMaterial and SynchronizeModifiedMaterial should be disabled */
			SynchronizeNewMaterial.IsEnabled = !isAllMatEnabled;
			SynchronizeModifiedMaterial.IsEnabled = !isAllMatEnabled;
		}


		/// <summary>
		/// On a null or empty result, or a denial, the box stays unchecked and its option false.
		/// </summary>
		private void OnSupervisorApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
		{
			if (supervisorHasPermissions != null && supervisorHasPermissions.Count > 0)
			{
				if (supervisorHasPermissions[GetPermission(_checkBoxName)])
				{
					SetSynchronizationOption(_checkBoxName, true);
					supervisorPermissions.Add(GetPermission(_checkBoxName));
					// The permission is added before the box is re-checked. The resulting
					// StateChanged then finds it in supervisorPermissions and returns without
					// prompting again.
					_currnetCheckedCheckBox.IsChecked = true;
				}
			}
		}

		/// <summary>
		/// Every material-related id resolves to UpdateMatsAndPrices. Any unknown name falls back
		/// to Syncronization.
		/// </summary>
		private EmployeePermissionType GetPermission(string checkName)
        {
			switch (checkName)
            {
				case SynchronizeGroupsId :
					return EmployeePermissionType.UpdateMatsAndPrices;
				case SynchronizeNewMaterialId :
					return EmployeePermissionType.UpdateMatsAndPrices;
                case SynchronizeModifiedMaterialId:
                    return EmployeePermissionType.UpdateMatsAndPrices;
                case SynchronizeMaterialImageId:
                    return EmployeePermissionType.UpdateMatsAndPrices;
                case SynchronizeCustomersId:
                    return EmployeePermissionType.UpdateClients;
                case SynchronizeAccountsId:
                    return EmployeePermissionType.UpdateAccounts;
                case SynchronizeExchangeId:
                    return EmployeePermissionType.UpdateExchangePrices;
                case SynchronizeSpecialOffersId:
                    return EmployeePermissionType.UpdateOffers;
                case SynchronizePrintId:
                    return EmployeePermissionType.UpdatePrintSettings;
                default:
                    return EmployeePermissionType.Syncronization;
            }
        }

        /// <summary>
        /// Unknown option names change nothing.
        /// </summary>
        private void SetSynchronizationOption(string optionName, bool isChecked)
        {
			switch (optionName)
			{
				case SynchronizeGroupsId:
					ViewModel.SynchronizationOptions.IsGroupsChecked = isChecked;
					break;

				case SynchronizeNewMaterialId:
					ViewModel.SynchronizationOptions.SyncNewMaterials = isChecked;
					break;

				case SynchronizeModifiedMaterialId:
					ViewModel.SynchronizationOptions.SyncModifiedMaterials = isChecked;
					break;

				case SynchronizeMaterialImageId:
					ViewModel.SynchronizationOptions.IsMaterialImageChecked = isChecked;
					break;

				case SynchronizeCustomersId:
					ViewModel.SynchronizationOptions.IsCustomersChecked = isChecked;
					break;

				case SynchronizeAccountsId:
					ViewModel.SynchronizationOptions.IsAccountsChecked = isChecked;
					break;

				case SynchronizeExchangeId:
					ViewModel.SynchronizationOptions.IsExchangeChecked = isChecked;
					break;

				case SynchronizeSpecialOffersId:
					ViewModel.SynchronizationOptions.IsSpecialOffersChecked = isChecked;
					break;

				case SynchronizePrintId:
					ViewModel.SynchronizationOptions.IsPrintChecked = isChecked;
					break;
			}
        }

		/// <summary>
		/// The message is passed to a ContentPageBase instance this view creates itself, not to the
		/// page hosting it.
		/// </summary>
		private void AcceptCancelMessageEventHandler(MessagingCenterArgs messageArgs)
		{
			contentPageBase.AcceptCancelCallBack(messageArgs);
		}
	}
}
