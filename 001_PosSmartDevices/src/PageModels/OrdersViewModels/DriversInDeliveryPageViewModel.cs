/*
 * Loads per-driver delivery trip counts as soon as the view model is built and exposes them as a
 * bindable collection. The load is not awaited. It is skipped when there is no internet, and any
 * failure is only written to debug output, which leaves the collection unchanged.
 */
using static PosSmartDevices.Data.DataRepository;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.PageModels.Base;
using System;
using System.Collections.ObjectModel;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    public class DriversInDeliveryPageViewModel : ViewModelBase
    {
        private ObservableCollection<DeliveryTripCount> _deliveryTripsCounts;
        public DriversInDeliveryPageViewModel()
        {
            GetDeliveryTripsCountsAsync();
        }
        public ObservableCollection<DeliveryTripCount> DeliveryTripsCounts
        {
            get { return _deliveryTripsCounts; }
            set { SetProperty(ref _deliveryTripsCounts, value); }
        }


        public async void GetDeliveryTripsCountsAsync()
        {
            try
            {
                if (!await IsInternetConnected())
                    return;

                // Replaces the whole collection, so bindings get one property change; the RTL flag
                // from configuration is passed to the service.
                DeliveryTripsCounts = new ObservableCollection<DeliveryTripCount>(await TicketsService.GetDeliveryTripsCountsAsync(Common.Configuration.IsRtl()));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }
    }
}
