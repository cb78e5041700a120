/*
 * Hosts a compound sub-item picker control inside a popup page. The second constructor copies the
 * compound material id, unit and initial-quantity options into the picker, initializes it and
 * sizes the container to the picker's width. When the page appears, any OK handler attached to the
 * page is passed on to the picker, and the view model takes the picker's compound item name. The
 * insert button runs the picker's OK logic and closes the popup only if the picker reports
 * success.
 */
using System;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompoundSubItemPickerPage
    {
        private Guid compoundMatGuid = Guid.Empty;
        private object _selectedSegmentElement;

        public object SelectedSegmentElement
        {
            get { return _selectedSegmentElement; }
            set { _selectedSegmentElement = value; }
        }

        public CompoundSubItemPickerPageModel ViewModel { set; get; }

        public event Controls.SegmentElementPicker.OkButtonClickHandler OnOkButtonClick = null;
        public CompoundSubItemPickerPage()
        {
            compoundMatGuid = Guid.Empty;
            InitializeComponent();

            // A view model is created only when the XAML did not already supply a binding context.
            if (BindingContext is null)
                BindingContext = ViewModel = new CompoundSubItemPickerPageModel();
        }

        public CompoundSubItemPickerPage(Guid compoundMatGuid, bool showMatUnits, bool hasMaterialUnit = false, MaterialUnit selectedMatUnit = MaterialUnit.Unit1, bool hasInitQty = false, double initQty = 1)
        {
            this.compoundMatGuid = Guid.Empty;
            InitializeComponent();

            subItemPicker.CompoundMaterialGuid = compoundMatGuid;
            subItemPicker.ShowMatUnits = showMatUnits;

            subItemPicker.HasMatUnit = hasMaterialUnit;
            subItemPicker.SelectedMatUnit = selectedMatUnit;
            subItemPicker.HasInitQty = hasInitQty;

            subItemPicker.InitQty = initQty;

            // Runs after all option properties are set so the control builds from them;
            // ControlWidth is read only afterwards.
            subItemPicker.InitializeControl();

            container.WidthRequest = subItemPicker.ControlWidth;

            if (BindingContext is null)
                BindingContext = ViewModel = new CompoundSubItemPickerPageModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Handlers must be attached to the page before it appears to reach the picker.
            if (OnOkButtonClick != null)
                subItemPicker.OnOkButtonClick += OnOkButtonClick;

            if (ViewModel != null)
            {
                ViewModel.CompoundItemName = subItemPicker.CompoundItemName;
            }
        }

        void OnInsertClicked(object sender, EventArgs e)
        {
            subItemPicker.OnCustomOkButtonClickHandler(sender, e);

            if (subItemPicker.Result)
                Navigation.RemovePopupPageAsync(this, true);
        }
    }
}
