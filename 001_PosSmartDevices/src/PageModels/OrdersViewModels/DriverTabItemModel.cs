/*
 * Bindable row for one driver tab, holding the assigned-order texts, the trip start and trip
 * number, and layout values that the view derives from them. Setters also raise change
 * notifications for the computed properties that depend on them. Setting StartTripTime refreshes
 * the trip texts, the en-route flag and the row and column sizes, and setting
 * AssignedOrdersValueText refreshes OrderInfoText. An unset trip is DateTime.MinValue, which
 * empties the trip texts and collapses the trip row and settlement column to zero.
 */
using PosSmartDevices.Controls;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using System;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    public class DriverTabItemModel : ViewCellViewModel
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public double MinusLimitValue { get;  set; }
        public bool IsCollectOrderValueBeforeStartDelivery { get; set; }

        private string _assignedOrdersCountText;
        /// <summary>
        /// Setting only this text raises no OrderInfoText change; the combined line refreshes when
        /// AssignedOrdersValueText is set.
        /// </summary>
        public string AssignedOrdersCountText
    {
        get => _assignedOrdersCountText;
            set => SetProperty(ref _assignedOrdersCountText, value);
        }

        private string _assignedOrderValueText;
        public string AssignedOrdersValueText
        {
            get => _assignedOrderValueText;
            set {
                SetProperty(ref _assignedOrderValueText, value);
                OnPropertyChanged("OrderInfoText");
            }
        }

        public string OrderInfoText=> GetOrderInfoTextText();
        private DateTime _startTripTime;
        private Guid     _tripGuid;
        private int      _tripNumber;

        public DateTime StartTripTime
        {
            get => _startTripTime;
            set {
                SetProperty(ref _startTripTime, value);
                OnPropertyChanged("TripTimeText");
                OnPropertyChanged("TripNumberText");
                OnPropertyChanged("IsEnRoute");
                OnPropertyChanged("TripTextRowHeight");
                OnPropertyChanged("TripSettlementColumnWidth");
            }
        }
        public Guid TripGuid { get => _tripGuid; set => SetProperty(ref _tripGuid, value); }
        public int TripNumber
        {
            get => _tripNumber;
            set => SetProperty(ref _tripNumber,value);
        }
        private Color _tripTextColor = ApplicationResourceDictionary.ValueLabelTextColor;
        public Color TripTextColor { get => _tripTextColor; set => SetProperty(ref _tripTextColor, value); }
        /// <summary>
        /// Not en route while StartTripTime still holds DateTime.MinValue, the value used for "no
        /// trip started".
        /// </summary>
        public bool IsEnRoute => StartTripTime != DateTime.MinValue;
        public GridLength TripTextRowHeight => TripTimeText == string.Empty ? new GridLength(0, GridUnitType.Absolute) : new GridLength(1, GridUnitType.Star);
        public GridLength TripSettlementColumnWidth => TripTimeText == string.Empty ? new GridLength(0, GridUnitType.Absolute) : new GridLength(1, GridUnitType.Auto);
        /// <summary>
        /// True only when the current user has the driver orders report permission and this row has
        /// a real driver guid, so a row with the empty guid always gets a zero-width report column.
        /// </summary>
        public bool IsEmployeeHasShowDriverOrdersReportPermission => InMemoryDataRepository.CurrentUser.IsHasPermission(EmployeePermissionType.ShowDriverOrdersReport) && Guid != Guid.Empty;
        public GridLength OrderReportColumnWidth => IsEmployeeHasShowDriverOrdersReportPermission ? new GridLength(1, GridUnitType.Auto) : new GridLength(0, GridUnitType.Absolute);
        public string TripTimeText => GetTripTimeText();
        public string TripNumberText => TripTimeText == string.Empty ? string.Empty : TripNumber.ToString().ToLocalizedString() + " " + AppResources.OrderEnRoute;
        public DriverTabItemModel()
        {

        }
        /// <summary>
        /// Builds "date | hh:mm" from the start date and the elapsed time, so a trip started 1 h 5
        /// min ago ends in "01:05". TimeSpan.Hours excludes whole days, so 25 elapsed hours show as
        /// 01.
        /// </summary>
        private string GetTripTimeText()
        {
            if (StartTripTime == DateTime.MinValue)
                return string.Empty;
            else
            {
                var totalDurationTime = DateTime.Now.Subtract(StartTripTime);
                var date = StartTripTime.ToFormattedDate(false, true);
                var durationTime = (totalDurationTime.Hours.ToString("00") + ":" + totalDurationTime.Minutes.ToString("00")).ToLocalizedString();
                return date + " | " + durationTime;
            }
        }

        /// <summary>
        /// Returns empty when the count text is null or empty or the value text is null. A row with
        /// the empty guid and empty value text shows the count alone. Otherwise both are joined,
        /// e.g. "3" and "45.00" give "3 | 45.00".
        /// </summary>
        private string GetOrderInfoTextText()
        {
            if (StringExtension.IsNullOrEmpty(AssignedOrdersCountText) || AssignedOrdersValueText == null)
                return string.Empty;
            else if (AssignedOrdersValueText != null && AssignedOrdersValueText == string.Empty && Guid == Guid.Empty)
                return AssignedOrdersCountText;
            else if (AssignedOrdersCountText == string.Empty)
                return string.Empty;
            else
                return AssignedOrdersCountText + " | " + AssignedOrdersValueText;
        }
    }
}
