/*
 * Shows a popup form for adding or editing a printer connection and reports the result through
 * events instead of a return value. The constructors set the mode and call Initialize, which
 * builds the view model and binds it to the page. On confirm, the form is validated, the matching
 * event is raised, and the popup is dismissed. On close, the popup is dismissed without
 * validation.
 */
using PosSmartDevices.PageModels.SettingViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms.Xaml;
namespace PosSmartDevices.Pages.SettingViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPrinterPage : Base.PopupPageBase
    {
        public AddPrinterViewModel ViewModel;
        /// <summary>
        /// Each event starts with an empty handler, so the page can raise it without a null check
        /// even when no caller has subscribed.
        /// </summary>
        public event Action<Models.PrintDesigns.DeviceConnectionInformation> OnAddPrinterCallBack = (a) =>
        {
        };
        public event Action<Models.PrintDesigns.DeviceConnectionInformation,Models.PrintDesigns.DeviceConnectionInformation> OnUpdateCallBack = (a,c) =>
        {
        };
        public event Action<Models.PrintDesigns.DeviceConnectionInformation> OnCancelCallBack = (a) =>
        {
        };
        /// <summary>
        /// Kept so that the update event can pass the record the page was opened with, alongside
        /// ViewModel.CurrentDeviceInfo.
        /// </summary>
        Models.PrintDesigns.DeviceConnectionInformation OrginalDeviceConnectionInformation;
        bool IsEdit = false;
        public AddPrinterPage(bool isEdit)
        {
            InitializeComponent();
            IsEdit = isEdit;
            Initialize(IsEdit);
        }
        /// <summary>
        /// Replaces both the view model and the binding context on every call. The record is stored
        /// only in edit mode.
        /// </summary>
        public void Initialize(bool isEdit, Models.PrintDesigns.DeviceConnectionInformation deviceConnectionInformation = null)
        {
            IsEdit = isEdit;
            if (!isEdit)
            {
                ViewModel = new AddPrinterViewModel();
                BindingContext = ViewModel;

            }
            else
            {
                OrginalDeviceConnectionInformation = deviceConnectionInformation;
                ViewModel = new AddPrinterViewModel(deviceConnectionInformation);
                BindingContext = ViewModel;
            }
        }
        public AddPrinterPage(bool isEdit, Models.PrintDesigns.DeviceConnectionInformation deviceConnectionInformation)
        {
            InitializeComponent();
            IsEdit = isEdit;
            Initialize(IsEdit, deviceConnectionInformation);
        }
        async void OnAddPrinter(object sender, EventArgs e)
        {
            // A failed validation returns before any event is raised, so the popup stays open for
            // correction.
            if (!ValidateForm())
                return;
            if (IsEdit)
                OnUpdateCallBack(OrginalDeviceConnectionInformation, ViewModel.CurrentDeviceInfo);
            else
                OnAddPrinterCallBack(ViewModel.CurrentDeviceInfo);
            // The popup is dismissed only after the event handlers have run.
            await Navigation.PopPopupAsync(true);
        }
        async void OnCloseHandler(object sender, EventArgs e)
        {
            // In add mode closing raises no event. In edit mode the cancel event receives null,
            // not the original record.
            if (IsEdit)
                OnCancelCallBack(null);
            await Navigation.PopPopupAsync(true);
        }
        bool ValidateForm()
        {
            // Both checks always run, so two empty fields give a single alert with both messages
            // joined by a newline.
            bool result = true;
            string message = string.Empty;
            if ((string.IsNullOrEmpty(printerName.EntryText) || string.IsNullOrEmpty(printerName.EntryText)))
            {
                message = PosSmartDevices.Resources.AppResources.PrinterSettingPrinterNameIsRequired;
                result = false;
            }
            if ((string.IsNullOrEmpty(printerIp.EntryText) || string.IsNullOrEmpty(printerIp.EntryText)))
            {
                if (!string.IsNullOrEmpty(message))
                    message += "\n";
                message += PosSmartDevices.Resources.AppResources.PrinterSettingPrinterIPIsRequired;
                result = false;
            }
            if (!result)
                Common.AlertManager.DisplayAlert(PosSmartDevices.Resources.AppResources.Error,
                            message, PosSmartDevices.Resources.AppResources.Ok);
            return result;
        }
    }
}
