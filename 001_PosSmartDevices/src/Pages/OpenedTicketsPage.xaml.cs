/*
 * Shows the open tickets in a Syncfusion list and hands a tapped ticket to whatever handles
 * OnEditTicket; when that handler returns true, the enclosing popup is closed. The localTicket
 * flag is passed both to each OpenedTicketViewCell and to the view model's LoadData.
 */
using System;
using System.Threading.Tasks;
using PosSmartDevices.Common;
using PosSmartDevices.PageModels;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates;
namespace PosSmartDevices.Pages
{
    public partial class OpenedTicketsPage : ContentView
    {
        /// <summary>
        /// Defaults to EmptyDelegate, so invoking it works even before anyone subscribes; once
        /// handlers are added as a multicast delegate, the awaited result is the last handler's.
        /// </summary>
        public event Func<TicketViewModel, Task<bool>> OnEditTicket;

        public bool localTicket = false;

        private OpenedTicketsViewModel ViewModel { get; set; }

        private static async Task<bool> EmptyDelegate(TicketViewModel arg) => await Task.Run(() => { return true; });
        
        public OpenedTicketsPage()
        {
            localTicket = false;
            OnEditTicket = EmptyDelegate;
            InitializeComponent();
            ReIntialize(localTicket);
            
            BindingContext = ViewModel = Factory.CreateViewModel<OpenedTicketsViewModel, PageModels.SqlLiteViewModels.SqlLiteOpenedTicketsViewModel, PageModels.MixModeViewModels.MixModeOpenedTicketsViewModel>();
            LoadOpenedTicketsData();
        }

        public async void LoadOpenedTicketsData()
        {
            await ViewModel.LoadData(localTicket);
        }

        public void ReIntialize(bool localticket = false)
        {
            // The template captures localticket when this is called, so changing localTicket later
            // needs another call here as well as a data reload.
            ticketListView.ItemTemplate = new DataTemplate(() => new OpenedTicketViewCell(localticket, true));
        }
        public void ResetOpenTickets()
        {
            if (ViewModel?.OpenTickets == null)
                return;
            foreach (TicketViewModel ticket in ViewModel.OpenTickets)
            {
                ticket.Reset();
            }
        }
        private async void OnItemSelected(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if(!(e.ItemData is TicketViewModel selectedTicket))
                return;

            // True means the ticket page is now shown, so this popup is dismissed.
            var isTicketPageVisible = await OnEditTicket(selectedTicket);

            if (isTicketPageVisible)
                await Navigation.PopPopupAsync();
        }
    }
}
