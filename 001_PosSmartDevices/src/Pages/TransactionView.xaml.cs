/*
 * Shows the current ticket's items in a list view built in code and placed in row 3 of the XAML
 * grid, and opens popups for notes, the ticket digest, customer choice and the special-offer
 * discount. The constructor reads the current POS card from the in-memory repository to decide
 * whether the customer row shows, then builds the UI. Setting CurrentTicket binds its item
 * collection to the list. OnDisappearing detaches the tap handlers, may empty the ticket and drops
 * the list reference, so a later InitUI builds a new list. The highlighted row is tracked by the
 * GUID of the last selected item.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.PageModels;
using PosSmartDevices.Data;
using PosSmartDevices.Utilities;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates;
using PosSmartDevices.Pages.Customer;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionView : ContentViewBase
    {
        public bool _backToMaterialView { get; private set; }

        public TransactionView()
        {
            // A null DebitAccGUID counts as having a customer; only a value equal to Guid.Empty
            // hides the customer row, and any other GUID shows it.
            var hasCustomer = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.DebitAccGUID
                                .HasValue ? InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.DebitAccGUID.Value != Guid.Empty : true;

            // This must be set before InitUI runs, because InitUI reads it to collapse grid row 1.
            this._hasCustomer = hasCustomer;

            // While these are null, the first tap creates the popup page; later taps reuse it
            // through Initialize.
            notePage = null;
            ticketDigestPage = null;

            InitUI();
        }


        private PosSmartDevices.PageModels.TicketViewModel _currentTicket;
        public PosSmartDevices.PageModels.TicketViewModel CurrentTicket
        {
            get { return this._currentTicket; }
            // Each assignment rebinds the list; while the list view is null, nothing is bound
            // until SetTicketItemSource is called again.
            set
            {
                this._currentTicket = value;
                SetTicketItemSource();
            }
        }

        public void SetTicketItemSource()
        {
            if (this._matListView != null && this.CurrentTicket != null)
            {
                this._matListView.ItemsSource = this.CurrentTicket.TicketItems;
            }
        }

        public void InitUI()
        {
            // Initialize the UI
            InitializeComponent();

            // A zero height collapses the customer row rather than removing it.
            if(!this._hasCustomer)
                mainGrid.RowDefinitions[1].Height = 0;

            // The list is null after construction and after OnDisappearing, so each InitUI call
            // after those builds a new list and adds it at column 0, row 3.
            if (this._matListView == null)
            {
                //Build the listview
                BuildTicketItemsListView();
                // Add to Xaml grid
                mainGrid.Children.Add(_matListView, 0, 3);
            }
        }


        private bool _hasCustomer;
        /// <summary>
        /// Passing false keeps the ticket; it is also kept whenever the back button set
        /// _backToMaterialView.
        /// </summary>
        public void OnDisappearing(bool clearTicket = true)
        {

            // Each block below unhooks the handler only when the first recognizer is a
            // TapGestureRecognizer, then clears all of that element's recognizers; if the first
            // one is some other kind, that element is left unchanged.
            if (addCustomerImg.GestureRecognizers != null && addCustomerImg.GestureRecognizers.Count > 0)
            {
                if (addCustomerImg.GestureRecognizers[0] != null && addCustomerImg.GestureRecognizers[0] is TapGestureRecognizer)
                {
                    (addCustomerImg.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnAddCustomerClicked;
                    addCustomerImg.GestureRecognizers.Clear();
                }
            }

            if (addNoteImg.GestureRecognizers != null && addNoteImg.GestureRecognizers.Count > 0)
            {
                if (addNoteImg.GestureRecognizers[0] != null && addNoteImg.GestureRecognizers[0] is TapGestureRecognizer)
                {
                    (addNoteImg.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnAddNoteClicked;
                    addNoteImg.GestureRecognizers.Clear();
                }
            }

            if (ticketDigestImg.GestureRecognizers != null && ticketDigestImg.GestureRecognizers.Count > 0)
            {
                if (ticketDigestImg.GestureRecognizers[0] != null && ticketDigestImg.GestureRecognizers[0] is TapGestureRecognizer)
                {
                    (ticketDigestImg.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnTicketDigestClicked;
                    ticketDigestImg.GestureRecognizers.Clear();
                }
            }

            if (backbuttonImg.GestureRecognizers != null && backbuttonImg.GestureRecognizers.Count > 0)
            {
                if (backbuttonImg.GestureRecognizers[0] != null && backbuttonImg.GestureRecognizers[0] is TapGestureRecognizer)
                {
                    (backbuttonImg.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnBackButton;
                    backbuttonImg.GestureRecognizers.Clear();
                }
            }

            if (this.ticketDiscountContainer.GestureRecognizers != null && this.ticketDiscountContainer.GestureRecognizers.Count > 0)
            {
                if (this.ticketDiscountContainer.GestureRecognizers[0] != null && this.ticketDiscountContainer.GestureRecognizers[0] is TapGestureRecognizer)
                {
                    (this.ticketDiscountContainer.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnShowSpecialOfferDiscountPage;
                    this.ticketDiscountContainer.GestureRecognizers.Clear();
                }
            }

            if (this.CurrentTicket != null && !this._backToMaterialView && clearTicket)
                this.ClearCurrentTicket();

            // Only on UWP is the list detached from the grid and stripped of its source and
            // template; on other platforms only the field is cleared.
            if (this._matListView != null && Device.RuntimePlatform == "UWP")
            {
                this._matListView.ItemsSource = null;
                this._matListView.ItemTemplate = null;
                this.mainGrid.Children.Remove(_matListView);
            }
            this._matListView = null;
        }

        private ListView _matListView;
        private ListView BuildTicketItemsListView()
        {
            // Rows have a fixed height of 90 because HasUnevenRows is off.
            _matListView = new ListView
            {
                SelectionMode = ListViewSelectionMode.Single,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ApplicationResourceDictionary.ExtraGrayBackground,
                HasUnevenRows = false,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = ApplicationResourceDictionary.ListViewSeparatorColor,
                RowHeight = 90
            };

            // Each row gets a new TicketItemViewCell built with true.
            _matListView.ItemTemplate = new DataTemplate(() => { return new TicketItemViewCell(true); });

            _matListView.ItemTapped += OnItemTapped;

            return _matListView;

        }

        /// <summary>
        /// Removes items from the end until none are left. For example, with 3 items it removes
        /// index 2, then 1, then 0; the next pass gets endIndex -1 and the loop stops. Change
        /// tracking is turned off first.
        /// </summary>
        public void ClearCurrentTicket()
        {
            int endIndex = 0;
            bool isComplete = false;

            CurrentTicket.TrackChanges = false;

            while (CurrentTicket.TicketItems.Count >= 0 && !isComplete)
            {
                endIndex = CurrentTicket.TicketItems.Count - 1;

                if (endIndex >= 0)
                {
                    TicketItemViewModel ti = CurrentTicket.TicketItems[endIndex];

                    this.deleteTicketItem(ti);

                    // The model link is cut only after deleteTicketItem, which needs it to remove
                    // the matching model item.
                    ti.TicketItemModel = null;
                }
                else
                    isComplete = true;
            }

            
            
            CurrentTicket.TicketItems.Clear();
            CurrentTicket.TicketModel = null;

            // Goes through the setter; with a null ticket SetTicketItemSource skips binding, so
            // the list keeps its old, now empty, collection.
            CurrentTicket = null;
            GC.Collect();
        }


        /// <summary>
        /// Keeps the view-model list and the model's list in step and drops the item's event
        /// subscriptions. TicketModel must be non-null here.
        /// </summary>
        private void deleteTicketItem(TicketItemViewModel ticketItemToDelete)
        {
            CurrentTicket.TicketItems.Remove(ticketItemToDelete);
            CurrentTicket.TicketModel.TicketItems.Remove(ticketItemToDelete.TicketItemModel);

            ticketItemToDelete.EventsUnSubscribe();
        }


        TicketNotePage notePage;
        TicketDigestPage ticketDigestPage;

#region Event Handlers

        public void OnBackButton(object sender, EventArgs e)
        {
            // Set before the modal pops so that OnDisappearing, which checks this flag, leaves the
            // ticket intact.
            this._backToMaterialView = true;

            App.Navigator.Navigation.PopModalAsync();
        }

        void OnShowSpecialOfferDiscountPage(object sender, EventArgs e)
        {
            // Nothing opens unless the ticket carries a special-offer GUID.
            if (this.CurrentTicket.SpecialOfferGUID.IsNullOrEmpty() == false)
                this.ShowPopupPage(new SpecialOfferDiscountTicketPage(this.CurrentTicket));
        }

        void OnAddNoteClicked(object sender, EventArgs args)
        {
            if (this.notePage == null)
                this.notePage = new TicketNotePage(this.CurrentTicket);
            else
                this.notePage.Initialize(this.CurrentTicket);

            this.ShowPopupPage(notePage);
        }

        void OnTicketDigestClicked(object sender, EventArgs args)
        {
          if (this.ticketDigestPage == null)
            this.ticketDigestPage = new TicketDigestPage(this.CurrentTicket);
          else
            this.ticketDigestPage.Initialize(this.CurrentTicket);

          this.ShowPopupPage(ticketDigestPage);
        }

        void OnAddCustomerClicked(object sender, EventArgs args)
        {
            // When the ticket forbids changing the customer here, the tap does nothing.
            if (this.CurrentTicket.IsCustomerChangeableInTransactionView == false) return;

            try
            {
                // CustomerSelected is passed as the callback that writes the chosen customer back.
                // Any exception while building or showing the page is swallowed, so no popup
                // appears.
                CustomersPage cp = new CustomersPage(this.CurrentTicket.GetCustomerName(), CustomerSelected, FirstItemInList.None, true, 6);
                this.ShowPopupPage(cp);
            }
              catch (Exception)
            {

            }
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // While the ticket is closing out, taps only clear the selection and no highlight
            // changes.
            if (this.CurrentTicket != null && this._matListView!=null && this.CurrentTicket.IsClosingOut)
            {
                this._matListView.SelectedItem = null;
                return;
            }

            // The selection is read from the list rather than from the event arguments.
            TicketItemViewModel tappedListItem = this._matListView.SelectedItem as TicketItemViewModel;

            // The old highlight is reset before the null check, so a tap that leaves nothing
            // selected still clears the previous row's colours.
            ResetPreviouslySelectedItemStyle();

            if (tappedListItem == null) return;

            SetListItemStyle(tappedListItem, true);

            this._previouslySelectedItemGuid = tappedListItem.GUID ;
        }

        #endregion

        #region Selected item private methods

        /// <summary>
        /// Guid.Empty, the default, means that no row has been highlighted yet.
        /// </summary>
        private Guid _previouslySelectedItemGuid;

        private TicketItemViewModel GetPreviouslySelectedItem(Guid ticketItem)
        {
            // The lookup is by GUID, so an empty GUID or an item no longer in the ticket gives
            // null and nothing is reset.
            if (ticketItem.IsNullOrEmpty()) return null;
            return this.CurrentTicket.TicketItems.FirstOrDefault(ti => ti.GUID == ticketItem);
        }

        private void ResetPreviouslySelectedItemStyle()
        {
            TicketItemViewModel _previousSelection = this.GetPreviouslySelectedItem(this._previouslySelectedItemGuid);
            if (_previousSelection == null) return;

            SetListItemStyle(_previousSelection, false);
        }

        private void SetListItemStyle(TicketItemViewModel listItem, bool selected)
        {
            if (listItem == null) return;

            if (selected)
            {
                listItem.TextColor = ApplicationResourceDictionary.SelectedListItemTextColor;
                listItem.BackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
            }
            else
            {
                listItem.TextColor = ApplicationResourceDictionary.ListItemTextColor;
                // Unselected rows return to a white background, not to the list's grey background.
                listItem.BackgroundColor = Color.White;
            }      
        }

#endregion

        private void CustomerSelected(Guid customerGuid, string customerName)
        {
            this.CurrentTicket.CustomerGuid = customerGuid;
            // An empty GUID also blanks the name. For example, (Guid.Empty, "X") stores an empty
            // GUID and an empty name.
            this.CurrentTicket.CustomerName = Guid.Empty == customerGuid ? string.Empty : customerName;
        }
    }
}
