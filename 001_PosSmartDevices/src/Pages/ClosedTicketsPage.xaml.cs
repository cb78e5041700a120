/*
 * Lists closed tickets and lets the user swipe a ticket to open its digest or print it. A swipe
 * start stores the list and the ticket in fields that the digest and print actions read later, so
 * those actions work on the last swiped ticket. Before printing, the page checks for unknown
 * materials, for a print design for the ticket's bill type, and for the employee's permission.
 * Without that permission it asks for a supervisor's approval through a callback. For exchange
 * tickets, HandelExchangeFromSaleTicket pairs the sale and return tickets before PrintPage is
 * built.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.MixModeViewModels;
using PosSmartDevices.PageModels.SqlLiteViewModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClosedTicketsPage : ContentViewBase
    {
        #region Fields

        #endregion

        #region Properties

        /// <summary>
        /// Filled from the sender of a swipe start, not from the XAML-named ClosedTicketListView.
        /// The digest and print actions call ResetSwipe on this list.
        /// </summary>
        private CustomListView ClosedTicketsListView;

        /// <summary>
        /// The ticket from the most recent swipe start. Printing an exchange ticket can replace it
        /// with its related ticket, and that replacement stays until the next swipe.
        /// </summary>
        private TicketViewModel SwipedItem;

        TicketViewModel ReturnTicket;

        ClosedTicketsPageViewModel ViewModel;

        #endregion

        #region Constructor      
        public ClosedTicketsPage()
        {
            ReturnTicket = null;
            InitializeComponent();
            // Sets the row template before the view model and binding context are created.
            ReIntialize();
            BindingContext = ViewModel = Factory.CreateViewModel<ClosedTicketsPageViewModel, SqlLiteClosedTicketsPageViewModel, MixModeClosedTicketsPageViewModel>();
        }



        #endregion

        #region Methods

        public async void LoadClosedTicketsData()
        {
            await ViewModel.LoadData();
        }

        public void ReIntialize()
        {
            ClosedTicketListView.ItemTemplate = new DataTemplate(() => new OpenedTicketViewCell(false, false));
        }

        private void ClosedTicketListView_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            if (sender is CustomListView)
                ClosedTicketsListView = sender as CustomListView;
            if (e != null && e.ItemData != null)
                SwipedItem = e.ItemData as TicketViewModel;
        }

        private void ClosedTicketListView_SwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            // The swipe is reset once its offset reaches 360. For example, an offset of 400 resets
            // it, while 200 leaves the row swiped.
            if (e.SwipeOffset >= 360)
            {
                ClosedTicketsListView.ResetSwipe(false);
            }
        }

        public void OpenTicketDigestPage()
        {
            ClosedTicketsListView.ResetSwipe(true);
            if (SwipedItem == null)
                return;
            if (SwipedItem.IsHasItemWithUnKnownMaterial)
            {
                ShowErrorMessage(AppResources.ThereIsUnKnownMaterialsInOrder);
                return;
            }

            // OrderType is forced to None only while TicketDigestPage is being constructed, then
            // restored. The digest page's constructor sees None, but the ticket keeps its own
            // order type afterwards.
            var backUpOrderType = SwipedItem.OrderType;
            SwipedItem.OrderType = OrderType.None;
            TicketDigestPage digestPage = new TicketDigestPage(SwipedItem);
            SwipedItem.OrderType = backUpOrderType;
            ShowPopupPage(digestPage);
        }

        private void OpenPrintingPage()
        {
            ClosedTicketsListView.ResetSwipe(true);
            if (SwipedItem == null)
                return;
            if (SwipedItem.IsHasItemWithUnKnownMaterial)
            {
                ShowErrorMessage(AppResources.ThereIsUnKnownMaterials);
            }
            else if (ViewModel.InMemoryDataRepository.GetRelatedPrintDesignByType(SwipedItem.BillTypeData.GUID, CustomePrintDesignType.TypeNone) == null)
            {
                ShowErrorMessage(AppResources.PrintingFormNotSelected);
            }
            else if (!ViewModel.IsEmployeeHasPrintClosedTransactionsPermission)
            {
                // Instead of opening the page now, printing continues in OnSupervisorApprovalDone
                // once the supervisor answers.
                Supervisor.GetPermission(Guid.Empty, 0, OnSupervisorApprovalDone, EmployeePermissionType.PrintClosedTransactions);
            }
            else
            {
                HandelExchangeFromSaleTicket();
                PrintPage printingPage = new PrintPage(SwipedItem, ReturnTicket, PrintViewButtonType.Print);
                ShowPopupPage(printingPage);
            }
        }

        private void OnSupervisorApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            // A null or empty result, or a false entry for PrintClosedTransactions, counts as a
            // refusal.
            if (supervisorHasPermissions == null || supervisorHasPermissions.Count == 0 || (!supervisorHasPermissions[EmployeePermissionType.PrintClosedTransactions]))
            {
                ShowErrorMessage(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
            }
            else
            {
                HandelExchangeFromSaleTicket();
                PrintPage printingPage = new PrintPage(SwipedItem, ReturnTicket, PrintViewButtonType.Print);
                ShowPopupPage(printingPage);
            }
        }

        /// <summary>
        /// Sets ReturnTicket and may replace SwipedItem, so it must run before PrintPage is built
        /// from both. For non-exchange tickets ReturnTicket is cleared to null.
        /// </summary>
        private void HandelExchangeFromSaleTicket()
        {
            ReturnTicket = null;
            if (SwipedItem.RelationType == TicketRelationType.ExchangeFromSale ||
                SwipedItem.RelationType == TicketRelationType.GeneralExchange)
            {
                // In this case the swiped ticket becomes the return side. A copy of it, with its
                // items and Net, becomes ReturnTicket. SwipedItem is replaced by the closed ticket
                // whose Guid equals its RelatedTo, or by null if no closed ticket matches.
                if (SwipedItem.Type == 2)
                {
                    var firstItem = ViewModel.CloseTickets.FirstOrDefault(t => t.Guid == SwipedItem.RelatedTo);
                    ReturnTicket = SwipedItem.Copy(SwipedItem.TicketItems);
                    ReturnTicket.Net = SwipedItem.Net;
                    SwipedItem = firstItem;
                }
                else
                {
                    // Otherwise the swiped ticket stays. ReturnTicket becomes the closed ticket
                    // whose RelatedTo points back at it, or null if there is none.
                    ReturnTicket = ViewModel.CloseTickets.FirstOrDefault(t => t.RelatedTo == SwipedItem.Guid);
                }
            }
        }

        #endregion

        #region EventHandlers

        private void OnTicketDigestTapped(object sender, EventArgs e)
        {
            OpenTicketDigestPage();
        }

        private void OnPrintTapped(object sender, EventArgs e)
        {
            OpenPrintingPage();
        }

        #endregion
    }
}
