/*
 * Builds the list of delivery areas that the orders page can filter on, each with its own
 * selection flag. The constructor looks only at the given tickets that are in delivery and groups
 * them by area GUID. It looks up each area through AreaService and restores that area's earlier
 * selection from the previous list when one is passed in. SelectAll marks every area selected.
 * GetSelectedAreas copies all of Areas into a new list, and each item keeps its own IsSelected
 * flag.
 */
using PosSmartDevices.PageModels.Base;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    class OrdersAreasFilterViewModel : ViewModelBase
    {
        public Command SelectAll { get; set; }

        ObservableCollection<DeliveryAreaItemViewModel> _areas = new ObservableCollection<DeliveryAreaItemViewModel>();
        public ObservableCollection<DeliveryAreaItemViewModel> Areas
        {
            get { return _areas; }
            set
            {
                SetProperty(ref _areas, value);
            }
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="orderList"></param>
        public OrdersAreasFilterViewModel(List<TicketViewModel> orderList, List<DeliveryAreaItemViewModel> lastSelectedArea)
        {
            PrepareAreasList(orderList, lastSelectedArea);
            SelectAll = new Command(SetAllAreasSelected);
        }

        private void PrepareAreasList(List<TicketViewModel> orderList, List<DeliveryAreaItemViewModel> lastSelectedArea)
        {
            Areas.Clear();
            // Only InDelivery tickets count, and there is one row per distinct AreaGUID; for
            // example, three delivering orders spread over two areas give two rows in Areas.
            var grouped = orderList.Where(o => o.State == (int)Enum.TicketState.InDelivery).GroupBy(o => o.OrderInfo.AreaGUID).ToList();
            foreach (var group in grouped)
            {
                var areaModel = AreaService.GetArea(group.Key);

                // When there is no previous selection, either null or empty, every area starts
                // selected.
                if (lastSelectedArea == null || lastSelectedArea.Count == 0)
                    Areas.Add(new DeliveryAreaItemViewModel { Area = areaModel.LocalizedName, IsSelected = true, Guid = areaModel.Guid });
                else
                {
                    // if the last time i had opened this page, this area not existing in areas list. ..then setActive.
                    // if it'ss existing..getStateIfSerlected..if you can't find state,setActive.
                    bool isSelected = lastSelectedArea.FirstOrDefault(a => a.Guid == areaModel.Guid) == null || lastSelectedArea.FirstOrDefault(a => a.Guid == areaModel.Guid).IsSelected;
                    // For example, if the previous list held area A unselected and area B
                    // selected, A comes back unselected, B selected, and a new area C starts
                    // selected.
                    Areas.Add(new DeliveryAreaItemViewModel { Area = areaModel.LocalizedName, IsSelected = isSelected, Guid = areaModel.Guid });
                }
            }
        }

        public void SetAllAreasSelected()
        {
            foreach (var t in Areas)
            {
                t.IsSelected = true;
            }
        }

        public List<DeliveryAreaItemViewModel> GetSelectedAreas()
        {
            // The copy is a new List, so later changes to Areas don't alter a list already handed
            // out, though the items are shared.
            return Areas.ToList();
        }

    }
}
