/*
 * Represents a POS shift stored in SQLite and bound to the UI through BindableBase change
 * notifications. Whether the shift is open depends only on CloseDate: it is open while CloseDate
 * has no value. The setters for Code, OpenDate and CloseDate also raise notifications for the text
 * and state properties built from them, so bound views refresh together. Display text comes from
 * app resources and is localized, and ForceCountedToFloatCash reads the current POS card from the
 * in-memory repository on each access.
 */
using Newtonsoft.Json;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PosSmartDevices.Models
{
    public class Shift : BindableBase
    {
        private string _code;
        private string _closeShiftNote;

        public List<POSSDShiftCashCurrency> CurrencyItems;

        public ObservableCollection<CentralBoxReceiptNumber> CentralBoxReceipNumberList;

        private DateTime _openDate;
        private DateTime? _closeDate;
        private string _employeeName;

        public int? Number { get; set; }

        [SQLite.PrimaryKey]
        public Guid GUID { get; set; }

        public Guid StationGUID { get; set; }

        public string Code
        {
            get { return _code; }
            set
            {
                SetProperty(ref _code, value);
                // CodeText is built from Code, so its notification is raised by hand. It fires on
                // every assignment, not only when the value changes.
                OnPropertyChanged("CodeText");
            }
        }

        public string DeviceID { get; set; }

        public string CloseShiftNote
        {
            get { return _closeShiftNote; }
            set
            {
                SetProperty(ref _closeShiftNote, value);
            }
        }

        private string _openShiftNote = string.Empty;
        public string OpenShiftNote
        {
            get { return _openShiftNote; }
            set
            {
                // Null is stored as an empty string, and the field starts empty, so the note reads
                // as empty text rather than null.
                SetProperty(ref _openShiftNote, (value == null ? string.Empty : value));
            }
        }

        public Guid EmployeeGUID { get; set; }

        public DateTime OpenDate
        {
            get { return _openDate; }
            set
            {
                SetProperty(ref _openDate, value);
                OnPropertyChanged(nameof(OpenDateText));
            }
        }

        public DateTime? CloseDate
        {
            get { return _closeDate; }
            set
            {
                SetProperty(ref _closeDate, value);
                // The closing date drives the end text and both the open and closed flags, so each
                // of them gets its own notification.
                OnPropertyChanged(nameof(CloseDateText));
                OnPropertyChanged(nameof(IsClosedShift));
                OnPropertyChanged(nameof(IsOpenedShift));
            }
        }

        public DateTime? OpenDateUTC { get; set; }

        public DateTime? CloseDateUTC { get; set; }

        public string ExternalOperationCloseShiftNote => AppResources.CloseShiftTitle;

        public string CentralBoxReceiptNoNote => AppResources.CentralBoxReceiptNoNote;

        public bool IsForcedClose { get; set; }

        public Guid CloseShiftDifferencesAccGUID { get; set; }

        public double CloseDifferenceAmount { get; set; }

        [SQLite.Ignore, JsonIgnore]
        public string CodeText => (AppResources.CurrentShift + ": " + Code).ToLocalizedString();

        [SQLite.Ignore, JsonIgnore]
        public string OpenDateText => AppResources.Started + string.Format(DateTimeExtensions.GetDateBindingFormat(), OpenDate).ToLocalizedString();

        /// <summary>
        /// With no CloseDate, the text shows the Open resource instead of a date.
        /// </summary>
        [SQLite.Ignore, JsonIgnore]
        public string CloseDateText => AppResources.Ended + ": " + (!CloseDate.HasValue ? AppResources.Open : string.Format(DateTimeExtensions.GetDateBindingFormat(), CloseDate).ToLocalizedString());

        [SQLite.Ignore, JsonIgnore]
        public string EmployeeNameText => AppResources.User + ": " + EmployeeName;

        [SQLite.Ignore, JsonIgnore]
        public bool IsClosedShift => !IsOpenedShift;

        [SQLite.Ignore, JsonIgnore]
        public bool IsOpenedShift => !CloseDate.HasValue;
        [SQLite.Ignore, JsonIgnore]
        public string EmployeeName
        {
            get { return _employeeName; }
            set
            {
                SetProperty(ref _employeeName, value);
            }
        }

        /// <summary>
        /// True when the current POS card's CentralAccGUID passes IsNullOrEmpty. It is neither
        /// persisted nor serialized.
        /// </summary>
        [SQLite.Ignore, JsonIgnore]
        public bool ForceCountedToFloatCash => InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.CentralAccGUID.IsNullOrEmpty();
    }
}
