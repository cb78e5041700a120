/*
 * Loads one driver's orders report for a chosen day and exposes it to the page. Setting Date,
 * including the constructor's assignment of today, starts FetchData, which fetches the report for
 * the driver's Guid, stores it in _driverOrdersReportModel and replaces Orders. The Orders setter
 * then announces each totals text and IsNoResult, which read that stored model or fall back to
 * zero.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.Reports;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.PageModels.OrdersViewModels;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace PosSmartDevices.PageModels.Reports
{
    public class DriverOrdersReportViewModel : ViewModelBase
    {
        private DateTime _date;
        private DriverOrdersReportModel _driverOrdersReportModel{ get; set; }
        private DriverTabItemModel _driver { get; set; }
        private ObservableCollection<DriverOrders> _orders = new ObservableCollection<DriverOrders>();
        double zeroPrice = 0.0;

        public DriverOrdersReportViewModel(DriverTabItemModel driver)
        {
            // _driver is set first because the Date assignment below starts FetchData, which reads
            // _driver.Guid.
            _driver = driver;
            Date = DateTime.Today.Date;
        }

        

        /// <summary>
        /// A null report model here leaves the orders empty.
        /// </summary>
        public async Task FetchData()
        {
            // Captured before the await so that a reply for a day the user has since left is
            // dropped rather than overwriting the newer day's data.
            var requestedDate = Date;
            try
            {
                var report = await DataRepository.ReportsService.GetDriverOrdersReportAsync(_driver.Guid, requestedDate);
                if (requestedDate != Date)
                    return;
                // Stored before Orders is assigned, so the totals announced by the Orders setter
                // read this report.
                _driverOrdersReportModel = report;
                Orders = report?.Orders != null ? new ObservableCollection<DriverOrders>(report.Orders) : new ObservableCollection<DriverOrders>();
            }
            catch
            {
                // The view is emptied only if the failed request is still for the current day; the
                // exception is rethrown either way.
                if (requestedDate == Date)
                {
                    _driverOrdersReportModel = null;
                    Orders = new ObservableCollection<DriverOrders>();
                }
                throw;
            }
        }

        public ObservableCollection<DriverOrders> Orders
        {
            get
            {
                return _orders;
            }
            set
            {
                SetProperty(ref _orders, value);
                OnPropertyChanged(nameof(NumberOfOrdersText));
                OnPropertyChanged(nameof(NumberOfTripsText));
                OnPropertyChanged(nameof(TotalDeliveryFeesText));
                OnPropertyChanged(nameof(TotalOrdersValueText));
                OnPropertyChanged(nameof(DificitAmountText));
                OnPropertyChanged(nameof(IsNoResult));
            }
        }

        public DateTime Date
        {
            get
            {
                return _date;
            }
            set
            {
                SetProperty(ref _date, value);
                // Started without awaiting on every assignment, so the setter returns before the
                // data arrives.
                FetchData();
                OnPropertyChanged(nameof(DateText));
            }
        }

        /// <summary>
        /// Two-digit day, full month name in the current culture and two-digit year, joined by
        /// dashes.
        /// </summary>
        public string DateText { get => Date.ToString("dd'-'MMMM'-'yy"); }
        public string DriverName { get => _driver.Name; }


        //TOTALS
        public string TotalDeliveryFeesText { get => _driverOrdersReportModel != null ? _driverOrdersReportModel.Totals.TotalDeliveryFeesText : zeroPrice.ToPrice(); }
        /// <summary>
        /// Counts fall back to 0.0.ToString(), giving "0", while money totals fall back through
        /// ToPrice.
        /// </summary>
        public string NumberOfTripsText { get => _driverOrdersReportModel != null ? _driverOrdersReportModel.Totals.NumberOfTripsText : zeroPrice.ToString(); }
        public string NumberOfOrdersText { get => _driverOrdersReportModel != null ? _driverOrdersReportModel.Totals.NumberOfOrdersText : zeroPrice.ToString(); }
        public string TotalOrdersValueText { get => _driverOrdersReportModel != null ? _driverOrdersReportModel.Totals.TotalOrdersValueText : zeroPrice.ToPrice(); }
        public string DificitAmountText { get => _driverOrdersReportModel != null ? _driverOrdersReportModel.Totals.DificitAmountText : zeroPrice.ToPrice(); }
        public bool IsNoResult { get => Orders == null || (Orders != null && Orders.Count == 0); }

        public async Task<TicketViewModel> PrepareTicketViewModel(Guid ticketGuid)
        {
            return await DataRepository.TicketsService.GetOrderAsync(ticketGuid);
        }
    }
}
