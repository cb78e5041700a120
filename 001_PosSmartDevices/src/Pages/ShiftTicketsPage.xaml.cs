/*
 * Hosts tabs of opened and closed tickets, sizing its main grid from the page size and passing its
 * edit-ticket handlers on to the opened-tickets view. Handlers are attached when the page appears
 * or the first tab is chosen, and detached when it disappears or another tab is chosen.
 */
using System;
using System.Threading.Tasks;
using PosSmartDevices.Common;
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages.Base;
using Syncfusion.XForms.TabView;
using SelectionChangedEventArgs = Syncfusion.XForms.TabView.SelectionChangedEventArgs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    public partial class ShiftTicketsPage : PopupPageBase
    {
        //loads data into ticket lists is all work's done in child views
        private double _width;
        private double _height;

        public ShiftTicketsPageViewModel ViewModel;
        /// <summary>
        /// Serves as the event's initial handler, so the event is never null and, with no other
        /// subscribers, it returns true.
        /// </summary>
        private static async Task<bool> EmptyDelegate(TicketViewModel arg)
        {
            return await Task<bool>.Run(() => true);
        }

        public event Func<TicketViewModel, Task<bool>> OnEditTicket = EmptyDelegate;
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Recalculates only when the size actually changes, since layout can call this method
            // many times.
            if (_width != width || _height != height)
            {
                _width = width;
                _height = height;
                CalculatePageSize();
            }
        }

        private void CalculatePageSize()
        {
            // Example: a 1280 by 800 page gives a 704 by 480 grid, with the results truncated to
            // whole units.
            MainGrid.WidthRequest = (int)(_width * 55 / 100);
            MainGrid.HeightRequest = (int)(_height * 60 / 100);
        }

        public ShiftTicketsPage()
        {
            InitializeComponent();
            BindingContext = ViewModel = new ShiftTicketsPageViewModel();
        }

        protected override void OnAppearing()
        {
            // This passes the event's current delegate list, so handlers added to this page later
            // are not forwarded until it is attached again.
            openedTicketsPageView.OnEditTicket += OnEditTicket;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            openedTicketsPageView.OnEditTicket -= OnEditTicket;
            openedTicketsPageView.ResetOpenTickets();
            base.OnDisappearing();
        }

        private void SfTabView_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {
            if (e.Index == 0)
            {
                openedTicketsPageView.LoadOpenedTicketsData();
                // Removing before adding keeps repeated selections of this tab from attaching the
                // handlers twice.
                openedTicketsPageView.OnEditTicket -= OnEditTicket;
                openedTicketsPageView.OnEditTicket += OnEditTicket;
            }
            else
            {
                // Detaching and resetting the opened list before loading closed tickets keeps
                // edits from the hidden tab from firing.
                openedTicketsPageView.OnEditTicket -= OnEditTicket;
                openedTicketsPageView.ResetOpenTickets();
                closedTicketsPageView.LoadClosedTicketsData();
            }
        }
    }
}
