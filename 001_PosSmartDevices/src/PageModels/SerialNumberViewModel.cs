/*
 * Manages the serial numbers entered for one ticket item, or for a supplied list when opened from
 * a related sale. The constructor reads the existing serials and sets the expected quantity.
 * CheckSerialNumber validates a new serial through an ordered series of checks, and
 * InsertSerialNumber adds the serial to SerialNumbers and records it in the local duplicate store.
 * DeleteItem reverses an insert when a row raises its delete event. In exchange-return mode, rows
 * get checkboxes, and SerialNumbersCount counts the selected rows. TicketType and SelectedMaterial
 * must be set before any check or delete, because both read SelectedMaterial.GUID.
 */
using System.Threading.Tasks;
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.DataRepository;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Helper;
using PosSmartDevices.Models;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.ReportViews;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Syncfusion.DataSource;
using Xamarin.Forms;
using Syncfusion.XForms.ComboBox;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms.Shapes;

namespace PosSmartDevices.PageModels
{
    public class SerialNumberViewModel : ViewCellViewModel
    {

        #region Private-Variables

        /// <summary>
        /// Filled by CheckSerialNumber once the in-list and connection checks pass.
        /// InsertSerialNumber then writes this same instance to the duplicate store.
        /// </summary>
        public SNTempInserted InsertedSerialNumber;
        private TicketItemViewModel _ticketItem;
        private TicketType _ticketType;
        private Models.Material _selectedMaterial;
        private int _materialQty;
        private int _serialNumbersCount;
        private string _errorMessage;
        private bool _isDuplicate;
        private string _serialNumberToBeInserted;
        /// <summary>
        /// Read by the ticket-item overload of ReadSerialNumbers to decide checkbox and delete
        /// visibility, so it is assigned in the constructor before those reads.
        /// </summary>
        public bool IsEditable;
        private SerialNumbersPageCalledFrom _calledFrom;
        private string _searchTerm;
        private ObservableCollection<SerialNumberItemViewModel> _filterdSerialNumbers;

        #endregion

        #region Properties

        public TicketItemViewModel TicketItem {
            get { return _ticketItem; }
            set { SetProperty(ref _ticketItem, value); }
        }

        public TicketType TicketType { get => _ticketType; set => SetProperty(ref
            _ticketType, value); }

        public Models.Material SelectedMaterial
        {
            get { return _selectedMaterial; }
            set { SetProperty(ref _selectedMaterial, value); }
        }

        public int MaterialQty
        {
            get { return _materialQty; }
            set { SetProperty(ref _materialQty, value); }
        }

        public int SerialNumbersCount
        {
            get { return _serialNumbersCount; }
            set { SetProperty(ref _serialNumbersCount, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        public bool IsDuplicate {
            get { return _isDuplicate; }
            set { SetProperty(ref _isDuplicate, value); OnPropertyChanged("ErrorMsgRowHeight"); }
        }
        public GridLength ErrorMsgRowHeight
        {
            // The error row takes remaining space only while IsDuplicate is true; otherwise it
            // collapses to zero height.
            get => IsDuplicate ? new GridLength(1, GridUnitType.Star) : 0;
        }

        public ObservableCollection<SerialNumberItemViewModel> SerialNumbers
        {
            get { return _serialNumbers; }
            set { SetProperty(ref _serialNumbers, value); }
        }

        public string SerialNumberToBeInserted {
            get { return _serialNumberToBeInserted; }
            set { SetProperty(ref _serialNumberToBeInserted, value);
            OnPropertyChanged("IsDoneButtonEnable");
            OnPropertyChanged("IsInsertEnable");
            }
        }

        /// <summary>
        /// These two are always opposites. Done is enabled only while the input box is empty, and
        /// Insert only while it holds text.
        /// </summary>
        public bool IsDoneButtonEnable => string.IsNullOrEmpty(SerialNumberToBeInserted);
        public bool IsInsertEnable => !string.IsNullOrEmpty(SerialNumberToBeInserted);
        #endregion

        #region Constructors

        /// <summary>
        /// The meaning of serialNumberSource depends on calledFrom. RelatedSale expects a List of
        /// SerialNumberItemViewModel, and every other value expects a TicketItemViewModel. Passing
        /// any other type throws InvalidCastException.
        /// </summary>
        public SerialNumberViewModel(object serialNumberSource, SerialNumbersPageCalledFrom calledFrom = SerialNumbersPageCalledFrom.defualt, bool isEditable = true)
        {
            List<SerialNumberItemViewModel> serialNumberSerialsSource = null;
            TicketItemViewModel ticketItemSerialsSource = null;
            if (calledFrom == SerialNumbersPageCalledFrom.RelatedSale)
                serialNumberSerialsSource = (List<SerialNumberItemViewModel>)serialNumberSource;
            else
                ticketItemSerialsSource = (TicketItemViewModel)serialNumberSource;
            
            IsEditable = isEditable;

            if (serialNumberSerialsSource != null)
                ReadSerialNumbers(serialNumberSerialsSource);

            // This overload is async void and is not awaited. In exchange-return mode, each row is
            // added only after its returned-check completes, which can be after the constructor
            // has returned.
            if (ticketItemSerialsSource != null && ticketItemSerialsSource.SerialNumbers != null && ticketItemSerialsSource.SerialNumbers.Count != 0 )
                ReadSerialNumbers(ticketItemSerialsSource, calledFrom);

            if (ticketItemSerialsSource != null) {
                // The default mode allows one more serial than the current quantity, so Qty 2
                // gives 3. Other modes use Qty as it is, and a related-sale list uses 1.
                MaterialQty = calledFrom == SerialNumbersPageCalledFrom.defualt
                    ? (int)ticketItemSerialsSource.Qty + 1
                    : (int)ticketItemSerialsSource.Qty; }
            else
                MaterialQty = 1;

            TicketItem = ticketItemSerialsSource;
            // The filtered list starts as the same instance as SerialNumbers, so inserted rows
            // appear without refiltering. This also gives FilterSerialNumbers a non-null list to
            // work with.
            FilterdSerialNumbers = SerialNumbers;
            _calledFrom = calledFrom;
        }

        /// <summary>
        /// Subscribes each row to DeleteItem before adding it. SerialNumbersCount is not updated
        /// here.
        /// </summary>
        private void ReadSerialNumbers(List<SerialNumberItemViewModel> serialNumbers)
        {
            if (serialNumbers == null || serialNumbers.Count == 0)
                return;

            foreach (var item in serialNumbers)
            {
                item.OnSerialNumberDeleted += DeleteItem;
                SerialNumbers.Add(item);
            }
        }


        #endregion

        #region Public-Methods
        /// <summary>
        /// Checks run in order, and the first failure sets ErrorMessage and returns false. The
        /// order is: empty input, already in this list, offline while the card requires serial
        /// checks, present in the local duplicate store, and finally the server availability check.
        /// </summary>
        public async Task<bool> CheckSerialNumber(string sn)
        {
            if (string.IsNullOrEmpty(sn))
                return false;

            // The in-list comparison is exact and case-sensitive.
            if (sn == SerialNumbers.FirstOrDefault(x => x.SerialNumber.SN == sn)?.SerialNumber.SN)
            {
                ErrorMessage = AppResources.SerialNumberAlreadyInserted;
                return false;
            }

            if (!await IsInternetConnected(true) && InMemoryDataRepository.CurrentPosCard.CheckSerialNumbers)
            {
                ErrorMessage = AppResources.ThereIsNoConnection;
                return false;
            }

            // Built before the duplicate lookup so that the same object can later be inserted. It
            // requires SelectedMaterial to be non-null.
            InsertedSerialNumber = new SNTempInserted() { SN = sn, TicketType = (int)TicketType, MatGuid = SelectedMaterial.GUID };
            if (SNCheckDuplicateService.IsExist(InsertedSerialNumber))
            {
                string matName = SNCheckDuplicateService.GetMaterialName(InsertedSerialNumber);
                // A message is written only for Sales and ReturnedSales tickets. For other types
                // the method still returns false, and ErrorMessage keeps its previous value.
                if (matName != null) {
                    if (this.TicketType == PosSmartDevices.Enum.TicketType.Sales)
                        ErrorMessage = AppResources.SNMaterialSold + "\"" + matName + "\"" + AppResources.SNIsSold;
                    if (this.TicketType == TicketType.ReturnedSales)
                        ErrorMessage = AppResources.SNMaterialReturned + "\"" + matName + "\"" + AppResources.SNisReturned;

                }
                return false;
            }
            if (InMemoryDataRepository.CurrentPosCard.CheckSerialNumbers)
            {
                SNAvailableStatus isAvailable = await SerialNumbersService
                    .CheckAvailable(InMemoryDataRepository.CurrentPosCard.Guid, SelectedMaterial.GUID, (int)TicketType, sn);
                // Only the NotAvailable status rejects the serial; any other status is accepted.
                if (isAvailable == SNAvailableStatus.NotAvailable)
                {
                    ErrorMessage = AppResources.SerialNumberNotExist;
                    return false;
                }
            }

            return true;
        }

        public async Task<bool> InsertSerialNumber(string sn)
        {
            if (! await CheckSerialNumber(sn))
                return false;

            // The row number is one past the current count, so three existing rows give 4. Without
            // a ticket item, TicketItemGUID is Guid.Empty.
            var item = new SerialNumberItemViewModel()
            {
                SerialNumber = new SerialNumberModel()
                {
                    GUID = Guid.NewGuid(),
                    Number = SerialNumbers.Count + 1,
                    TicketItemGUID = TicketItem?.GUID ?? Guid.Empty,
                    SN = sn
                },
            };

            item.OnSerialNumberDeleted += DeleteItem;
            SerialNumbers.Add(item);
            SerialNumbersCount = SerialNumbers.Count;

            // Related-sale serials are kept in the list but not recorded in the duplicate store.
            if (_calledFrom != SerialNumbersPageCalledFrom.RelatedSale)
                SNCheckDuplicateService.Insert(InsertedSerialNumber);

            return true;
        }

        private void DeleteItem(string serialNumber)
        {
            // Deletes from the duplicate store using the current ticket type and material, so
            // these must match the values used at insert time.
            var sn = new SNTempInserted() { SN = serialNumber, TicketType = (int)TicketType, MatGuid = SelectedMaterial.GUID };
            SNCheckDuplicateService.Delete(sn);
            SerialNumbers.Remove(SerialNumbers.FirstOrDefault(item => item.SerialNumber.SN == serialNumber));
            FilterdSerialNumbers.Remove(SerialNumbers.FirstOrDefault(item => item.SerialNumber.SN == serialNumber));
            // Refiltering with the current term rebuilds the visible list after the removal.
            FilterSerialNumbers(SearchTerm);
            SerialNumbersCount = SerialNumbers.Count;
        }

        private async void ReadSerialNumbers(TicketItemViewModel ticketItem, SerialNumbersPageCalledFrom calledFrom = SerialNumbersPageCalledFrom.defualt)
        {
            foreach (var serialNum in ticketItem.SerialNumbers)
            {
                var item = new SerialNumberItemViewModel()
                {
                    SerialNumber = new SerialNumberModel()
                    {
                        GUID = serialNum.GUID,
                        Number = serialNum.Number,
                        TicketItemGUID = ticketItem.GUID,
                        SN = serialNum.SN
                    },
                    CheckBoxVisible = calledFrom == SerialNumbersPageCalledFrom.ExchangeReturn && IsEditable,
                    DeleteSerialNumberVisible = calledFrom != SerialNumbersPageCalledFrom.ExchangeReturn && IsEditable,
                    Checked = false,
                    CanCheck = true,
                    TextColor = ApplicationResourceDictionary.ListItemTextColor
                };

                if (calledFrom == SerialNumbersPageCalledFrom.ExchangeReturn)
                {
                    // A serial that was already returned is shown checked, locked and greyed out.
                    // One that was not returned starts unchecked and can be checked.
                    var isReturned = await CheckSerialNumbersService.CheckReturnedSerialNumberAsync(ticketItem.MatGuid.Value, item.SerialNumber.SN);
                    item.CheckBoxChanged += OnSerialNumberCheckBoxChanged;
                    item.Checked = item.CanCheck = false;
                    item.Checked = isReturned;
                    item.CanCheck = !isReturned;
                    item.TextColor = isReturned ? ApplicationResourceDictionary.DisableLabelTextColor : ApplicationResourceDictionary.ListItemTextColor;

                    // Serials that were picked earlier on this ticket item are checked again. The
                    // matching earlier entry is also marked as checked.
                    if (ticketItem.SelectedSerialNumbers != null &&
                        ticketItem.SelectedSerialNumbers.Any(s => s.SerialNumber.SN == item.SerialNumber.SN))
                    {
                        var sn = ticketItem.SelectedSerialNumbers.FirstOrDefault(s =>
                            s.SerialNumber.SN == item.SerialNumber.SN);

                        if (sn != null) item.Checked = sn.Checked = true;
                    }

                }
                else
                {
                    item.OnSerialNumberDeleted += DeleteItem;
                }

                SerialNumbers.Add(item);
            }

            // For non-exchange rows the checkbox is hidden, so every row counts. For exchange rows
            // only rows that are checked and checkable count: with three serials, one already
            // returned and one picked earlier, the count is 1.
            SerialNumbersCount = SerialNumbers.Where(s => s.Selected).Count();
        }

        private void OnSerialNumberCheckBoxChanged(object arg1, EventArgs<bool> arg2)
        {
            // Recounts selected rows after any checkbox change, using the same rule as the initial
            // count.
            SerialNumbersCount =  SerialNumbers.Where(s => s.Selected).Count();
        }

        #endregion


        #region Private-Variables

        /// <summary>
        /// A field initializer runs before the constructor body, so this collection already exists
        /// when the constructor adds rows to it.
        /// </summary>
        private ObservableCollection<SerialNumberItemViewModel> _serialNumbers =
            new ObservableCollection<SerialNumberItemViewModel>();

        #endregion

        #region Properties

        public string SearchTerm
        {
            get
            {
                return _searchTerm;
            }
            set
            {
                SetProperty(ref _searchTerm, value);
                FilterSerialNumbers(SearchTerm);
            }
        }

        public ObservableCollection<SerialNumberItemViewModel> FilterdSerialNumbers
        {
            get { return _filterdSerialNumbers; }
            set
            {
                SetProperty(ref _filterdSerialNumbers, value);
            }
        }

        #endregion

        #region Public-Methods

        public void FilterSerialNumbers(string searchTerm)
        {
            // Does nothing while the filtered list is null.
            if (_filterdSerialNumbers == null) return;

            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                FilterdSerialNumbers = SerialNumbers;
            }
            else
                FilterdSerialNumbers = new ObservableCollection<SerialNumberItemViewModel>(SerialNumbers.Where(c => c.SerialNumber.SN.Contains(searchTerm)));
        }

        /// <summary>
        /// Sets the field directly and raises the notification itself, so the list is filtered
        /// exactly once.
        /// </summary>
        public void SetSearchTerm(string customerName)
        {
            _searchTerm = customerName;
            OnPropertyChanged(nameof(SearchTerm));
            FilterSerialNumbers(_searchTerm);
        }
        #endregion
    }
}
