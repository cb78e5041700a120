/*
 * Collects central box receipt numbers while a shift is closed, one entry for each currency whose
 * counted cash is above its float cash. The list is created on the current shift and bound here,
 * so entries edited on this page are the ones stored on the shift. Done closes the shift through
 * CloseShiftPageViewModel, but when the user has the EnterRecieptNo permission and an entry is
 * empty, it asks a supervisor or shows an error instead.
 */
using System.Collections.ObjectModel;
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using System.Linq;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public class CentralBoxReceiptNumberViewModel : ViewModelBase
    {
        public ObservableCollection<CentralBoxReceiptNumber> CentralBoxReceipNumberList { get => _centralBoxReceipNumberList; set => SetProperty(ref _centralBoxReceipNumberList, value); }
        public bool HasPermissionForEnterRecieptNo => CurrentUser.IsHasPermission(EmployeePermissionType.EnterRecieptNo);
        public CloseShiftPageViewModel CloseShiftViewModel { get; set; }
        public bool IsCloseShiftPageButtonsEnable = true;
        ObservableCollection<CentralBoxReceiptNumber> _centralBoxReceipNumberList;
        bool _isDoneButtonEnable = true;

        public bool IsDoneButtonEnable
        {
            get => _isDoneButtonEnable;
            set
            {
                SetProperty(ref _isDoneButtonEnable, value);
            }
        }

        public CentralBoxReceiptNumberViewModel(CloseShiftPageViewModel closeShiftViewModel)
        {
            DoneCommand = new Command(OnDone, CanCloseShift);
            // Must be set before Reinitialize, because LoadData reads the currency list from this
            // view model.
            CloseShiftViewModel = closeShiftViewModel;
            Reinitialize();
        }

        private bool CanCloseShift()
        {
            return IsDoneButtonEnable;
        }

        async void OnDone()
        {
            // Disabled first so that repeated taps cannot start closing the shift twice.
            IsDoneButtonEnable = false;
            if (CurrentUser.IsHasPermission(EmployeePermissionType.EnterRecieptNo) && CentralBoxReceipNumberList.Any(n => string.IsNullOrEmpty(n.CentralBoxReceiptID)))
            {
                if (Supervisor.IsStationContainsSupervisors())
                    Supervisor.GetPermission(System.Guid.Empty, 0, OnSupervisorApprovalDone, EmployeePermissionType.EnterRecieptNo);
                else
                    ErrorMessageRequest(AppResources.EnforceCentralBoxRecieptNo);
                return;
            }

            // Stops buttons on the close shift page, then removes this popup before the shift is
            // closed.
            IsCloseShiftPageButtonsEnable = false;
            await PopupNavigation.Instance.PopAsync();
            await CloseShiftViewModel.CloseShift();
        }

        async void OnSupervisorApprovalDone(System.Collections.Generic.Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            if (supervisorHasPermissions == null || supervisorHasPermissions.Count == 0 || supervisorHasPermissions[EmployeePermissionType.EnterRecieptNo])
            {
                ErrorMessageRequest(AppResources.EnforceCentralBoxRecieptNo);
                return;
            }
            else
            {
                IsCloseShiftPageButtonsEnable = false;
                // Goes through popups from the top down, removing all except the close shift page,
                // before the shift is closed.
                foreach (var page in PopupNavigation.Instance.PopupStack.Reverse())
                {
                    if (page is Pages.CloseShiftPage)
                        continue;
                    await PopupNavigation.Instance.RemovePageAsync(page, false);
                }
                await CloseShiftViewModel.CloseShift();
            }
        }

        void Reinitialize()
        {
            LoadData();
        }

        void LoadData()
        {
            // Each currency gets one entry. Example: counted 500 with float 200 adds an entry;
            // counted 200 with float 200 adds none.
            InMemoryDataRepository.CurrentShift.CentralBoxReceipNumberList = new ObservableCollection<CentralBoxReceiptNumber>();
            foreach (var currency in CloseShiftViewModel.CurrencyItemsList.Where(ci => ci.CountedCash > ci.FloatCash))
                InMemoryDataRepository.CurrentShift.CentralBoxReceipNumberList.Add(new CentralBoxReceiptNumber() { CurrencyGuid = currency.CurrGUID, CurrencyName = currency.CurrencyName });
            CentralBoxReceipNumberList = new ObservableCollection<CentralBoxReceiptNumber>();
            // Binds the same collection instance held by the current shift, so edits made here
            // change the shift's data directly.
            CentralBoxReceipNumberList = InMemoryDataRepository.CurrentShift.CentralBoxReceipNumberList;
        }

        public void ClearNumbers()
        {
            foreach (var centralBoxReceiptNumber in CentralBoxReceipNumberList)
            {
                // Resets every receipt ID to an empty string, which OnDone treats as not entered.
                centralBoxReceiptNumber.CentralBoxReceiptID = "";
            }
        }
    }
}
