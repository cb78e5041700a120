/*
 * Holds the print option controls and binds them to a PrinterSettingsViewModel that it creates and
 * uses as its binding context. The constructor sizes the grid's second column, applies the default
 * NewTransaction button type and builds Yes/No segmented controls. Each control's selected index
 * is two-way bound to a selection flag on the view model, and its enabled state follows a matching
 * required flag. The selection handlers copy the choice into both the selection flag and an
 * enabled flag. ReInitializePrintSettingsView subscribes a pay callback, rebuilds the segment
 * controls and reads AskBeforePrinting from the bill type's print design to decide whether the
 * options stay visible.
 */
using PosSmartDevices.Controls.CustomControls;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using Syncfusion.XForms.Buttons;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelectionChangedEventArgs = Syncfusion.XForms.Buttons.SelectionChangedEventArgs;

namespace PosSmartDevices.Pages
{
    public partial class PrinterSettingView : ContentView
    {
        /// <summary>
        /// Read in the constructor to size column 1 of the grid: Auto when true, two star units
        /// otherwise.
        /// </summary>
        public bool FlexibleWidth = false;
        public PrinterSettingsViewModel ViewModel { get; set; }
        public bool AskBeforePrinting { get; set; }


        public PrinterSettingView()
        {
            InitializeComponent();
            // A single instance serves as both the binding context and ViewModel, so the property
            // names used in the bindings below resolve against it.
            BindingContext = ViewModel = new PrinterSettingsViewModel();

            #region Initialize PrintSettingGrid
            PrintSettingGrid.ColumnDefinitions[1].Width = FlexibleWidth == true ? new GridLength(1, GridUnitType.Auto) : new GridLength(2, GridUnitType.Star);
            SetPrintViewButtonType();
            InitializeSegmentsControl();
            #endregion
        }

        public void SetPrintViewButtonType(PrintViewButtonType printViewButton = PrintViewButtonType.NewTransaction)
        {
            ViewModel.PrintViewButtonType = printViewButton;
        }

        public void SetOptionsVisibility(bool isVisible)
        {
            // Options are hidden by covering the grid with a white BoxView that spans 5 rows and 3
            // columns from the top-left cell. Passing true adds nothing, and nothing here removes
            // an overlay once it has been added.
            if (!isVisible)
            {
                BoxView overlayView = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White
                };

                PrintSettingGrid.Children.Add(overlayView, 0, 0);
                Grid.SetRowSpan(overlayView, 5);
                Grid.SetColumnSpan(overlayView, 3);

            }
        }

        private void InitializeSegmentsControl()
        {
            // The items are ordered No then Yes, so index 0 means No and index 1 means Yes, which
            // matches the e.Index == 1 test in the handlers.
            var isPrinterNameSegment = new CustomSfSegmentControl
            {
                Margin = 5,
                VisibleSegmentsCount = 2,
                DisplayMode = SegmentDisplayMode.Text,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                ItemsSource = new List<string> { PosSmartDevices.Resources.AppResources.No, PosSmartDevices.Resources.AppResources.Yes }
            };

            isPrinterNameSegment.SetBinding(SfSegmentedControl.SelectedIndexProperty, nameof(ViewModel.IsSelectPrinterName), BindingMode.TwoWay);
            // The control is enabled only while IsPrinterNameRequired is true.
            isPrinterNameSegment.SetBinding(IsEnabledProperty, nameof(ViewModel.IsPrinterNameRequired), BindingMode.Default);
            isPrinterNameSegment.SelectionChanged += OnIsPrinterNameRequiredChanged;

            // Placed in row 2, column 2 of the settings grid.
            PrintSettingGrid.Children.Add(isPrinterNameSegment, 2, 2);


            // Built and bound the same way as the printer segment, but against the email flags.
            var isCutomerEmailSegment = new CustomSfSegmentControl
            {
                Margin = 5,
                VisibleSegmentsCount = 2,
                DisplayMode = SegmentDisplayMode.Text,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                ItemsSource = new List<string> { PosSmartDevices.Resources.AppResources.No, PosSmartDevices.Resources.AppResources.Yes }
            };

            isCutomerEmailSegment.SetBinding(SfSegmentedControl.SelectedIndexProperty, nameof(ViewModel.IsSelectEmail), BindingMode.TwoWay);
            isCutomerEmailSegment.SetBinding(IsEnabledProperty, nameof(ViewModel.IsEmailRequired), BindingMode.Default);
            isCutomerEmailSegment.SelectionChanged += OnIsCustomerEmailRequiredChanged;


            // Built and bound the same way as the printer segment, but against the phone flags.
            var isCustomerPhoneSegment = new CustomSfSegmentControl
            {
                Margin = 5,
                VisibleSegmentsCount = 2,
                DisplayMode = SegmentDisplayMode.Text,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                ItemsSource = new List<string> { PosSmartDevices.Resources.AppResources.No, PosSmartDevices.Resources.AppResources.Yes }
            };

            isCustomerPhoneSegment.SetBinding(SfSegmentedControl.SelectedIndexProperty, nameof(ViewModel.IsSelectPhone), BindingMode.TwoWay);
            isCustomerPhoneSegment.SetBinding(IsEnabledProperty, nameof(ViewModel.IsPhoneRequired), BindingMode.Default);
            isCustomerPhoneSegment.SelectionChanged += OnIsCustomerPhoneRequiredChanged;


        }

        internal void ReInitializePrintSettingsView(System.Action onPayCurrentTicketEventHandler, System.Guid billTypeGuid)
        {
            // Looks up the print design for this bill type with TypeNone; a null result leaves
            // AskBeforePrinting false.
            var relatedPrintDesign = ViewModel.InMemoryDataRepository.GetRelatedPrintDesignByType(billTypeGuid, CustomePrintDesignType.TypeNone);
            ViewModel.OnPayCurrentTicket += onPayCurrentTicketEventHandler;
            FlexibleWidth = true;
            InitializeSegmentsControl();
            AskBeforePrinting = relatedPrintDesign != null && relatedPrintDesign.AskBeforePrinting;
            // When AskBeforePrinting is false, the white overlay hides the options.
            SetOptionsVisibility(AskBeforePrinting);

        }

        #region Segments Control Changes
        void OnIsCustomerPhoneRequiredChanged(object sender, SelectionChangedEventArgs e)
        {
            // Null event arguments are ignored.
            if (e == null) return;

            if (ViewModel != null)
            {
                // Index 1 (Yes) sets both flags to true, and index 0 (No) sets both to false.
                ViewModel.IsCustomerPhoneEnabled = ViewModel.IsSelectPhone = e.Index == 1;
            }

        }
        void OnIsPrinterNameRequiredChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == null) return;

            if (ViewModel != null)
            {
                // Same mapping as for the phone segment: Yes enables and selects the printer name,
                // and No clears both flags.
                ViewModel.IsPrinterEnabled = ViewModel.IsSelectPrinterName = e.Index == 1;
            }
        }
        void OnIsCustomerEmailRequiredChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == null) return;
            // Same index-to-flag mapping, applied to the email flags.
            ViewModel.IsCustomerEmailEnabled = ViewModel.IsSelectEmail = e.Index == 1;
        }
        #endregion

    }
}
