/*
 * Code-behind for a printer settings view that builds the printer list rows in code and shows one
 * printer's details, with its additional copies linked to headers, when a row is tapped. Going
 * back saves the current printer to SQLite and reloads the in-memory printer settings. Swiping a
 * row stores that printer in SwipedItem, and the delete and update taps then act on it. Update and
 * add share one AddPrinterPage popup, whose callbacks are subscribed when it opens and removed
 * when it reports back. Other handlers look up devices by interface type through the MPos lookup,
 * and list Wi-Fi, Bluetooth or Ethernet printers as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Models.Printing;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.Printing;
using Plugin.BxlMpXamarinSDK;
using Plugin.BxlMpXamarinSDK.Abstractions;
using PosSmartDevices.Utilities;
using PosSmartDevices.Resources;
using Syncfusion.ListView.XForms;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Models.PrintDesigns;
using Rg.Plugins.Popup.Extensions;
using System.Net.NetworkInformation;

namespace PosSmartDevices.Pages.SettingViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrintSettingsView : ContentView
    {
        /// <summary>
        /// Created once in the constructor and also set as BindingContext, so XAML bindings and
        /// this code share the same instance; CurrentPrinter and the two visibility flags on it
        /// decide which panel is shown.
        /// </summary>
        public PrintSettingsViewModel ViewModel { get; set; }
        /// <summary>
        /// Taken from the in-memory repository singleton in the constructor; the row handlers
        /// search it to attach headers to the current printer's additional copies.
        /// </summary>
        public List<RelatedAdditionalCopyPrintSetting> RelatedAdditionalCopyPrintSettings { get; set; }
        
        /// <summary>
        /// Printer of the last swiped row, set in PrintersListView_SwipeStarted; the delete and
        /// update handlers do nothing while it is null.
        /// </summary>
        StationPrinterSettingViewModel SwipedItem = null;

        /// <summary>
        /// A single popup instance, created on first use and re-initialized for both add and edit,
        /// so event handlers subscribed on it stay attached until explicitly removed.
        /// </summary>
        AddPrinterPage addPrinterPage = null;
        /// <summary>
        /// True from when the edit popup is pushed until its update or cancel callback runs; while
        /// true, further update taps do nothing, so the popup is not pushed again with duplicate
        /// subscriptions.
        /// </summary>
        bool isAddPrinterPageEventCalled = false;
        /// <summary>
        /// Starts true; RefreshPrinters returns at once only when it is false and sets it to true
        /// again in its finally block.
        /// </summary>
        bool isRefreshInProgress = true;

        public PrintSettingsView()
        {

            InitializeComponent();

            BindingContext = ViewModel = new PrintSettingsViewModel();

            RelatedAdditionalCopyPrintSettings = InMemoryDataRepository.GetInMemoryDataRepository().RelatedAdditionalCopyPrintSettings;

            // Row template built in code: a horizontal stack holding the printer name label, which
            // stretches to fill, and a fixed 30x30 arrow image at the end.
            printersListView.ItemTemplate = new DataTemplate(() =>
            {
                StackLayout verticalStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                };
                

                var printerLabel = new Label
                {                   
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    FontSize = ApplicationResourceDictionary.MediumFontSize,
                    HeightRequest = 60,
                    Margin = new Thickness(10),
                    TextColor = Color.Black
                };

                // Binds FormattedText rather than Text to the row's PrinterName.
                printerLabel.SetBinding(Label.FormattedTextProperty, "PrinterName");
                Image rightArrowImage = new Image
                {
                    Source = ImageResourceExtension.GetImageSource("RightArrow.png"),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30,
                    HeightRequest = 30,
                };

                verticalStackLayout.Children.Add(printerLabel);
                verticalStackLayout.Children.Add(rightArrowImage);

                return verticalStackLayout;
            });

            // Swiping left shows the update action and swiping right shows the delete action; both
            // act on SwipedItem, which SwipeStarted sets before either can be tapped.
            printersListView.LeftSwipeTemplate = CreateUpdatePrinterTemplate();
            printersListView.RightSwipeTemplate = CreateDeletePrinterTemplate();
            // Row taps are wired here in code; OnItemSelected below repeats the same steps for a
            // Xamarin.Forms ListView sender.
            printersListView.ItemTapped += ListView_ItemTapped;
            printersListView.SelectionBackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
            printersListView.FocusBorderColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
        }
        private void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Clears the highlight on every printer first so that only the tapped one is marked.
            foreach (StationPrinterSettingViewModel printSettingView in ViewModel.Printers)
                printSettingView.Reset();

            var selectedPrintSettingView = e.ItemData as StationPrinterSettingViewModel;
            if (selectedPrintSettingView == null) return;

            selectedPrintSettingView.BackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
            selectedPrintSettingView.TextColor = ApplicationResourceDictionary.SelectedListItemTextColor;

            ViewModel.IsPrinterInfoVisible = true;
            ViewModel.IsPrintSettingVisible = false;
            // Looks the printer up again by GUID in Printers, so CurrentPrinter is the instance
            // held in the list; when no GUID matches it is null and header linking is skipped.
            ViewModel.CurrentPrinter = ViewModel.Printers.FirstOrDefault(p => p.GUID == selectedPrintSettingView.GUID);

            if(ViewModel.CurrentPrinter != null)
            {
                if (ViewModel.CurrentPrinter.AdditionalCopies != null && ViewModel.CurrentPrinter.AdditionalCopies.Count > 0)
                {
                    foreach (StationPrinterAdditionalCopyViewModel additionalCopyModel in ViewModel.CurrentPrinter.AdditionalCopies)
                    {
                        // For each copy, takes the first related setting whose
                        // AdditionalCopyPSGUID equals the copy's header GUID, then the header
                        // inside it with that same GUID, and stores it on the copy. Example: a
                        // copy with header GUID G is linked only if some related setting has
                        // AdditionalCopyPSGUID G and lists a header with GUID G; otherwise its
                        // header model is left as it was.
                        if (RelatedAdditionalCopyPrintSettings.Where(m => m.AdditionalCopyPSGUID == additionalCopyModel.AdditionalCopyPrintSettingHeaderGUID).Count() > 0)
                        {
                            RelatedAdditionalCopyPrintSetting relatedAdditionalCopyPrintSetting = RelatedAdditionalCopyPrintSettings.Where(m => m.AdditionalCopyPSGUID == additionalCopyModel.AdditionalCopyPrintSettingHeaderGUID).First();

                            if (relatedAdditionalCopyPrintSetting.AdditionalCopyPrintSettingHeaders.Exists(copyHeaderModel => copyHeaderModel.GUID == additionalCopyModel.AdditionalCopyPrintSettingHeaderGUID))
                            {
                                var copyHeader = relatedAdditionalCopyPrintSetting.AdditionalCopyPrintSettingHeaders
                                                        .Where(copyHeaderModel => copyHeaderModel.GUID == additionalCopyModel.AdditionalCopyPrintSettingHeaderGUID)
                                                        .First();

                                additionalCopyModel.AdditionalCopyPrintSettingHeaderModel = copyHeader;
                            }
                        }
                    }
                }
            }

            // The highlight set above is undone before the handler returns, and the list selection
            // is cleared.
            selectedPrintSettingView.BackgroundColor =  ApplicationResourceDictionary.ListItemBackgroundColor;
            selectedPrintSettingView.TextColor = ApplicationResourceDictionary.ListItemTextColor;
            ((SfListView)sender).SelectedItem = null;
        }
        /// <summary>
        /// Same steps as ListView_ItemTapped, driven by a Xamarin.Forms ListView selection; setting
        /// SelectedItem to null at the end raises this event again with a null item, which returns
        /// at the null check.
        /// </summary>
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            foreach (StationPrinterSettingViewModel printSettingView in ViewModel.Printers)
                printSettingView.Reset();

            var selectedPrintSettingView = e.SelectedItem as StationPrinterSettingViewModel;
            if (selectedPrintSettingView == null) return;

            selectedPrintSettingView.BackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
            selectedPrintSettingView.TextColor = ApplicationResourceDictionary.SelectedListItemTextColor;

            ViewModel.IsPrinterInfoVisible = true;
            ViewModel.IsPrintSettingVisible = false;
            ViewModel.CurrentPrinter = ViewModel.Printers.FirstOrDefault(p => p.GUID == selectedPrintSettingView.GUID);

            if (ViewModel.CurrentPrinter != null)
            {
                if (ViewModel.CurrentPrinter.AdditionalCopies != null && ViewModel.CurrentPrinter.AdditionalCopies.Count > 0)
                {
                    foreach (StationPrinterAdditionalCopyViewModel additionalCopyModel in ViewModel.CurrentPrinter.AdditionalCopies)
                    {
                        if (RelatedAdditionalCopyPrintSettings.Where(m => m.AdditionalCopyPSGUID == additionalCopyModel.AdditionalCopyPrintSettingHeaderGUID).Count() > 0)
                        {
                            RelatedAdditionalCopyPrintSetting relatedAdditionalCopyPrintSetting = RelatedAdditionalCopyPrintSettings.Where(m => m.AdditionalCopyPSGUID == additionalCopyModel.AdditionalCopyPrintSettingHeaderGUID).First();

                            if (relatedAdditionalCopyPrintSetting.AdditionalCopyPrintSettingHeaders.Exists(copyHeaderModel => copyHeaderModel.GUID == additionalCopyModel.AdditionalCopyPrintSettingHeaderGUID))
                            {
                                var copyHeader = relatedAdditionalCopyPrintSetting.AdditionalCopyPrintSettingHeaders
                                                        .Where(copyHeaderModel => copyHeaderModel.GUID == additionalCopyModel.AdditionalCopyPrintSettingHeaderGUID)
                                                        .First();

                                additionalCopyModel.AdditionalCopyPrintSettingHeaderModel = copyHeader;
                            }
                        }
                    }
                }
            }

            selectedPrintSettingView.BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
            selectedPrintSettingView.TextColor = ApplicationResourceDictionary.ListItemTextColor;
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// async void, so callers cannot await it and OnBackButtonPress returns before the save
        /// finishes. The view switches back to the settings panel first, then the printer port is
        /// closed if a manager exists, and only when a printer is open does the save run.
        /// </summary>
        public async void SavePrintingSettings()
        {
            InMemoryDataRepository inMemoryData = InMemoryDataRepository.GetInMemoryDataRepository();

            ViewModel.IsPrinterInfoVisible = false;
            ViewModel.IsPrintSettingVisible = true;

            if (inMemoryData.PrinterManager != null)
                await inMemoryData.PrinterManager.ClosePort();

            if (ViewModel.CurrentPrinter == null) return;

            if (ViewModel.CurrentPrinter.IsDefault == true)
                ViewModel.UpdateAllDefaultPrinter();

            // Writes the printer to SQLite and then updates its additional-copy state;
            // FetchAllPrinterSetting runs last, so the in-memory settings are reloaded after both
            // writes.
            SqlLiteDataRepository.PrinterSettingService.UpdatePrintSettings(ViewModel.CurrentPrinter.GetStationPrinterSetting());
            await ViewModel.CurrentPrinter.UpdateAdditionalCopyPrintState();
            inMemoryData.FetchAllPrinterSetting();
        }
        private void OnBackButtonPress(object sender, EventArgs e)
        {
            SavePrintingSettings();
            
        }
        /// <summary>
        /// Event wrapper for the refresh button; the refresh result is not used.
        /// </summary>
        private async void RefreshPrinters(object sender, EventArgs e)
        {
            bool result = await RefreshPrinters();
        }

        /// <summary>
        /// Maps the picker index to an interface type: 0 gives Ethernet, 1 Bluetooth and 2 Wi-Fi;
        /// any other index, including -1 for no selection, keeps Ethernet.
        /// </summary>
        public async void GetConnectionInfo(int selectedIndex)
        {
            try
            {
                MposLookup _l = MPosLookupUtil.Current;

                MPosInterfaceType type = MPosInterfaceType.MPOS_INTERFACE_ETHERNET;

                switch (selectedIndex)
                {
                    case 0:
                        {
                            type = MPosInterfaceType.MPOS_INTERFACE_ETHERNET;
                        }
                        break;
                    case 1:
                        {
                            type = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;
                        }
                        break;
                    case 2:
                        {
                            type = MPosInterfaceType.MPOS_INTERFACE_WIFI;
                        }
                        break;
                    default:
                        break;
                }

                activityIndicator.IsVisible = true;
                activityIndicator.IsRunning = true;

                // Returns an error code; only 0 leads to reading the device list for the same
                // type, and any other code clears the list and shows the not-found text.
                int iError = await _l.refreshDeivcesList((int)type, 1);

                activityIndicator.IsVisible =false;
                activityIndicator.IsRunning = false;

                if(iError == 0)
                {
                    var devices = _l.getDeviceList((int)type);
                    lstView.ItemsSource = devices;
                }
                else
                {
                    lstView.ItemsSource = null;
                    errorMsg.Text = "No Device found";
                }

            }
            catch (Exception e)
            {
                // Any exception from the lookup is shown as text in errorMsg instead of escaping
                // the async void method.
                errorMsg.Text = "Exception:" + e.Message;
            }
        }
        private void Picker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Forwards the picker's current index to GetConnectionInfo whenever the picker control
            // exists and the index passes this bound check.
            if (PickerCtl != null && PickerCtl.SelectedIndex <= PickerCtl.Items.Count)
                GetConnectionInfo(PickerCtl.SelectedIndex);

        }

        /// <summary>
        /// Shows the progress indicator and disables the refresh button while the view model
        /// refreshes, then in finally hides the indicator and re-enables the button. Exceptions are
        /// swallowed, so a throwing refresh returns false, the same as a failed one.
        /// </summary>
        private async Task<bool> RefreshPrinters()
        {
            bool isRefreshed = false;
            try
            {
                if (isRefreshInProgress == false) return isRefreshed;
                isRefreshInProgress = true;
                refreshPrinterProgress.IsVisible = isRefreshInProgress;
                refreshBtn.IsEnabled = !isRefreshInProgress;
                isRefreshed = await ViewModel.OnPrintersRefresh();
            }
            catch (Exception) { }
            finally
            {
                isRefreshInProgress = true;
                refreshPrinterProgress.IsVisible = !isRefreshInProgress;
                refreshBtn.IsEnabled = isRefreshInProgress;
            }
            return isRefreshed;
        }

        /// <summary>
        /// Reuses the popup when it already exists, resetting it to add mode with
        /// Initialize(false).
        /// </summary>
        private void OnAddPrinterClicked(object sender, EventArgs e)
        {
            if (addPrinterPage == null)
                addPrinterPage = new AddPrinterPage(false);
            else
                addPrinterPage.Initialize(false);

            // The handler is removed before it is added on every open, and removed again after the
            // add callback runs. This stops one add from being processed several times on later opens.
            addPrinterPage.OnAddPrinterCallBack -= OnAddPrinterCallBack;
            addPrinterPage.OnAddPrinterCallBack += OnAddPrinterCallBack;
            Navigation.PushPopupAsync(addPrinterPage);
        }
        /// <summary>
        /// Runs when the popup reports a new printer; after the view model adds it, the handler
        /// unsubscribes itself so that the next open starts from a single subscription.
        /// </summary>
        private async void OnAddPrinterCallBack(DeviceConnectionInformation printerDeviceInfo)
        {

            var isAddPrinterPrintSuccessfully = await ViewModel.OnAddPrinter(printerDeviceInfo);
            addPrinterPage.OnAddPrinterCallBack -= OnAddPrinterCallBack;
        }

        /// <summary>
        /// Fetches Wi-Fi printers and appends each one's name, IP, MAC and port into one label text
        /// with no separator between printers, so printers A and B show as one run "Name:A---
        /// ...Name:B--- ...". A null or empty list shows "No printer found".
        /// </summary>
        async Task Button_Clicked(object sender, EventArgs e)
        {
            string printernameList = string.Empty;
            List<DeviceConnectionInformation> printerList = await InMemoryDataRepository.GetInMemoryDataRepository().GetWifiPrinterList();
            if (printerList != null && printerList.Count > 0)
            {
                foreach (var printer in printerList)
                {
                    printernameList += "Name:" + printer.Name + "--- IpAddress" + printer.IpAddress + "--- MacAddress" + printer.MacAddress + "--- Port" + printer.PortNumber;
                }
            }
            else
            {
                printernameList = "No printer found";
            }
            printerListlbl.Text = printernameList;
            printerListlbl.LineBreakMode = LineBreakMode.WordWrap;
        }
        /// <summary>
        /// Same output as Button_Clicked, built from the Bluetooth printer list.
        /// </summary>
        async Task Button1_Clicked(object sender, EventArgs e)
        {
            string printernameList = string.Empty;
            List<DeviceConnectionInformation> printerList = await InMemoryDataRepository.GetInMemoryDataRepository().GetBluetoothPrinterList();
            if (printerList != null && printerList.Count > 0)
            {
                foreach (var printer in printerList)
                {
                    printernameList += "Name:" + printer.Name + "--- IpAddress" + printer.IpAddress + "--- MacAddress" + printer.MacAddress + "--- Port" + printer.PortNumber;
                }
            }
            else
            {
                printernameList = "No printer found";
            }
            printerListlbl.Text = printernameList;
            printerListlbl.LineBreakMode = LineBreakMode.WordWrap;
        }
        /// <summary>
        /// Same output as Button_Clicked, built from the Ethernet printer list.
        /// </summary>
        async Task Button2_Clicked(object sender, EventArgs e)
        {
            string printernameList = string.Empty;
            List<DeviceConnectionInformation> printerList = await InMemoryDataRepository.GetInMemoryDataRepository().GetEthernetPrinterList();
            if (printerList != null && printerList.Count > 0)
            {
                foreach (var printer in printerList)
                {
                    printernameList += "Name:" + printer.Name + "--- IpAddress" + printer.IpAddress + "--- MacAddress" + printer.MacAddress + "--- Port" + printer.PortNumber;
                }
            }
            else
            {
                printernameList = "No printer found";
            }
            printerListlbl.Text = printernameList;
            printerListlbl.LineBreakMode = LineBreakMode.WordWrap;

        }

        public void DeleteItem_Clicked(object sender, EventArgs e)
        {
            var mi = (MenuItem)sender; 
            
        }
        

        /// <summary>
        /// Points the field at the CustomListView that raised the swipe and records the swiped
        /// row's printer for the delete and update handlers.
        /// </summary>
        private void PrintersListView_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            if (sender is Controls.CustomListView)
                printersListView = sender as Controls.CustomListView;

            if (e != null && e.ItemData != null)
            {
                SwipedItem = e.ItemData as StationPrinterSettingViewModel;
            }
        }

        private void PrintersListView_SwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            // A swipe offset of 360 or more resets the swipe at once.
            if (e.SwipeOffset >= 360)
                printersListView.ResetSwipe();
        }

        void OnDeletePrinterrHandler()
        {
            if (SwipedItem == null) return;

            try
            {
                // Removes the printer by the row's connection info; the result and any exception
                // are discarded, so a failed delete gives no feedback here.
                bool isDeleted = ViewModel.OnRemovePrinter(SwipedItem.deviceConnectionInfo);
            }
            catch (Exception) { }
        }
        void OnUpdatePrinterHandler()
        {
            if (SwipedItem == null || SwipedItem.deviceConnectionInfo == null)
                return;

            try
            {
                if (isAddPrinterPageEventCalled == false)
                {
                    // Only printers with SocketPrintingEnabled can be edited; any other printer
                    // gets an error alert and no popup.
                    if (!SwipedItem.deviceConnectionInfo.SocketPrintingEnabled)
                    {
                        AlertManager.DisplayAlert(AppResources.Error, AppResources.PrinterSettingUpdateOnlyNetwrokPrinter, AppResources.Ok);
                        return;
                    }

                    if (addPrinterPage == null)
                        addPrinterPage = new AddPrinterPage(isEdit: true, deviceConnectionInformation: SwipedItem.deviceConnectionInfo);
                    else
                        addPrinterPage.Initialize(isEdit: true, deviceConnectionInformation: SwipedItem.deviceConnectionInfo);

                    // Subscribed on each open; the update and cancel callbacks both remove these
                    // two handlers and clear isAddPrinterPageEventCalled, which is what lets the
                    // next edit open.
                    addPrinterPage.OnUpdateCallBack += OnUpdatePrinterCallBack;
                    addPrinterPage.OnCancelCallBack += OnCancelUpdatePrinterCallBack;
                    Navigation.PushPopupAsync(addPrinterPage);
                    isAddPrinterPageEventCalled = true;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Both the original and the edited connection info go to the view model; cleanup runs in
        /// finally, so the guard flag is cleared and the handlers are removed even when the update
        /// throws.
        /// </summary>
        private async void OnUpdatePrinterCallBack(DeviceConnectionInformation originalPrinterDeviceInfo, DeviceConnectionInformation printerDeviceInfo)
        {
            try
            {
                var isAddPrinterPrintSuccessfully = await ViewModel.OnUpdatePrinter(originalPrinterDeviceInfo, printerDeviceInfo);
            }catch(Exception) { }
            finally
            {
                isAddPrinterPageEventCalled = false;
                if (addPrinterPage != null)
                {
                    addPrinterPage.OnUpdateCallBack -= OnUpdatePrinterCallBack;
                    addPrinterPage.OnCancelCallBack -= OnCancelUpdatePrinterCallBack;
                }
            }
        }
        /// <summary>
        /// Cancel does the same cleanup as a finished update without changing any printer.
        /// </summary>
        private void OnCancelUpdatePrinterCallBack(DeviceConnectionInformation originalPrinterDeviceInfo)
        {
            try
            {
                isAddPrinterPageEventCalled = false;
                if (addPrinterPage != null)
                {
                    addPrinterPage.OnUpdateCallBack -= OnUpdatePrinterCallBack;
                    addPrinterPage.OnCancelCallBack -= OnCancelUpdatePrinterCallBack;
                }
            }catch(Exception) { }
        }

        /// <summary>
        /// The delete and update taps from the swipe templates hand off to the handlers, which act
        /// on SwipedItem.
        /// </summary>
        private void OnDeletePrinterTapped(object sender, EventArgs e)
        {
            OnDeletePrinterrHandler();
        }

        private void OnUpdatePrinterTapped(object sender, EventArgs e)
        {
            OnUpdatePrinterHandler();
        }
    }
}
