/*
 * Shows order lines in a Syncfusion list with a fixed 90-unit cell template, and opens a popup for
 * the tapped line. The tap handler marks the line's TicketItemViewModel read-only and shows one
 * TicketItemOperations popup, which is created on the first tap and reinitialized on later taps.
 */
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages.TicketItemsOperations;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
namespace PosSmartDevices.Controls.ListViewsTemplate
{
    public class OrderItemsListView : CustomListView
    {
        private TicketItemOperations _ticketItemOperations;
        public OrderItemsListView()
        {
            ItemTemplate = new DataTemplate(typeof(ListViewsTemplate.ViewCellTemplates.OrdersViewCells.OrderItemViewCell));
            BackgroundColor = Color.White;
            ItemSize = 90;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            ItemTapped += OrderItemsListView_ItemTapped;
        }
        //Fires when item is tapped
        private async void OrderItemsListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            var _item = e.ItemData;
            TicketItemViewModel _selected = _item as TicketItemViewModel;
            // Taps on items that are not a TicketItemViewModel are ignored.
            if (_selected == null) return;
            _selected.IsReadOnly=true;
            // The popup page is kept across taps, so only the first tap constructs it; later taps
            // point it at the newly tapped item.
            if (_ticketItemOperations == null)
                _ticketItemOperations = new TicketItemOperations(_selected);
            else
                _ticketItemOperations.ReInitialize(_selected);
            await Navigation.PushPopupAsync(_ticketItemOperations);
        }

        /// <summary>
        /// Unhooks the tap handler and drops the cached popup before the base list cleanup runs.
        /// </summary>
        public void Dispose()
        {
            ItemTapped -= OrderItemsListView_ItemTapped;
            _ticketItemOperations = null;
            base.Dispose();
        }
    }
}
