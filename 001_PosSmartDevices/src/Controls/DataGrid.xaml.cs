/*
 * Wraps a grid control so page models can bind its rows and selection through the bindable
 * properties GridItemSource and GridSelectedItem, which are copied onto the grid's ItemsSource and
 * SelectedItem whenever they change. The constructor swaps in a custom caption summary renderer
 * and hooks row taps. A tap on a data row raises OnRowSelected with the row as a TicketViewModel,
 * then usually switches tapping off until EnableTapped is set to true again.
 */
using PosSmartDevices.PageModels;
using PosSmartDevices.Utilities;
using PosSmartDevices.Utilities.Syncfusion.Styles;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms.Xaml;
using System;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace PosSmartDevices.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataGrid
    {
        #region BindableProperties

        public static readonly BindableProperty GridItemSourceProperty = BindableProperty.Create<DataGrid, object>(w => w.GridItemSource, null);


        public object GridItemSource
        {
            get { return GetValue(GridItemSourceProperty); }
            set { SetValue(GridItemSourceProperty, value); }
        }

        public static readonly BindableProperty GridSelectedItemProperty = BindableProperty.Create<DataGrid, object>(w => w.GridSelectedItem, null);

        public object GridSelectedItem
        {
            get { return GetValue(GridSelectedItemProperty); }
            set { SetValue(GridSelectedItemProperty, value); }
        }

        public static readonly BindableProperty EnableTappedProperty = BindableProperty.Create<DataGrid, bool>(w => w.EnableTapped, true,BindingMode.Default,null, OnEnableTappedChanged);
        public bool EnableTapped
        {
            get { return (bool)GetValue(EnableTappedProperty); }
            set { SetValue(EnableTappedProperty, value); }
        }
        private static void OnEnableTappedChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            DataGrid dataGrid = bindable as DataGrid;
            if (dataGrid == null)
                return;

            dataGrid.EnableTapped = newvalue;
        }

        /// <summary>
        /// Starts with an empty handler, so it can be invoked without a null check when no
        /// subscriber exists.
        /// </summary>
        public event Action<TicketViewModel> OnRowSelected = a => { };
        #endregion

        public DataGrid()
        {
            InitializeComponent();

            GridTapped += DataGrid_GridTapped;
            
            // Removing first lets Add register the custom renderer under the same key without
            // clashing with the existing entry.
            CellRenderers.Remove("CaptionSummary");
            CellRenderers.Add("CaptionSummary", new CustomGridCaptionSummaryCellRenderer());
        }

        private void DataGrid_GridTapped(object sender, GridTappedEventArgs e)
        {
            // Ignore taps on group caption rows.
            if(e.RowData is Syncfusion.Data.GroupEntry)
                return;

            // For example, tapping a ticket with no unknown-material items fires OnRowSelected
            // once and then blocks later taps. A ticket that has such items leaves tapping
            // enabled. A row that isn't a TicketViewModel still fires the event, with null.
            if (EnableTapped)
            {
                var ticket = e.RowData as TicketViewModel;
                OnRowSelected(ticket);
                if(ticket != null)
                    if(!ticket.IsHasItemWithUnKnownMaterial)
                        EnableTapped = false;
            }
        }

        /// <summary>
        /// Any exception raised while forwarding these values is caught and discarded.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            try
            {
                base.OnPropertyChanged(propertyName);
                if (propertyName == GridItemSourceProperty.PropertyName)
                {
                    ItemsSource = GridItemSource;
                }

                if (propertyName == GridSelectedItemProperty.PropertyName)
                {
                    SelectedItem = GridSelectedItem;
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
