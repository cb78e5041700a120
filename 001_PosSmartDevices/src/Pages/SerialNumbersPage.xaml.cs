/*
 * A popup for viewing and entering the serial numbers of one material on a ticket item. Typed text
 * is normalized and passed to the view model, which accepts or refuses it, and a refusal shows the
 * duplicate error. Results leave through the Done event, which fires on each Done button press or,
 * if Done was never pressed, when the page disappears. Each firing carries a new list of the
 * serial numbers plus the material and ticket item. The material image and a count badge are built
 * in code, with the image control chosen per platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Controls;
using PosSmartDevices.Utilities;
using Syncfusion.ListView.XForms;
using Rg.Plugins.Popup.Extensions;
using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using FFImageLoading.Transformations;
using FFImageLoading.Work;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SerialNumbersPage : PopupPageBase
    {
        /// <summary>
        /// The constructor adds the caller's onDone to this event.
        /// </summary>
        public event Action<List<SerialNumberItemViewModel>, Material, TicketItemViewModel> Done = delegate { };
        public SerialNumberViewModel ViewModel { get; set; }
        /// <summary>
        /// Set by the Done button. It stops OnDisappearing from raising Done a second time and
        /// controls whether a background tap may close the popup.
        /// </summary>
        bool _doneClicked;
        /// <summary>
        /// The row currently highlighted by OnCellSelected, kept so its colors can be restored when
        /// another row is tapped.
        /// </summary>
        SerialNumberItemViewModel _selected;
        private SerialNumbersPageCalledFrom _calledFrom = SerialNumbersPageCalledFrom.defualt;

        public SerialNumbersPage(Models.Material material, object ticketItem, Action<List<SerialNumberItemViewModel>, Material, TicketItemViewModel> onDone, TicketType ticketType, SerialNumbersPageCalledFrom calledFrom = SerialNumbersPageCalledFrom.defualt, bool IsEditable = true)
        {
            InitializeComponent();
            _calledFrom = calledFrom;
            var viewModel = ViewModel = new SerialNumberViewModel(ticketItem, calledFrom, IsEditable) { SelectedMaterial = material, TicketType = ticketType };

            BindingContext = viewModel;
            Done += onDone;

            // Insert controls appear only when the page is editable and not opened for an exchange
            // return.
            InsertLayout.IsVisible = calledFrom != SerialNumbersPageCalledFrom.ExchangeReturn && IsEditable;
            InsertEntry.IsVisible = InsertLayout.IsVisible;
            InsertButton.IsVisible = InsertLayout.IsVisible;

            // Platforms other than UWP get a cached, downsampled image with a circle
            // transformation, and UWP gets a bordered CircleImage. Both bind to
            // SelectedMaterial.BackgroundImage in grid cell 0,0.
            if(Device.RuntimePlatform != Device.UWP)
            {
                var matImage = new CachedImage()
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 90,
                    HeightRequest = 90,
                    Margin = new Thickness(3, 3, 0, 3),
                    InputTransparent = false,
                    DownsampleToViewSize = true,
                    DownsampleWidth = 70,
                    CacheType = FFImageLoading.Cache.CacheType.Memory,
                    BitmapOptimizations = true
                };
                matImage.Transformations.Add(new CircleTransformation(10, "#CFD7DD"));
                matImage.SetBinding(CachedImage.SourceProperty, "SelectedMaterial.BackgroundImage");
                MatInfoGrid.Children.Add(matImage, 0, 0);
            }
            else
            {
                var matImage = new CircleImage()
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 90,
                    HeightRequest = 90,
                    Margin = new Thickness(3, 3, 0, 3),
                    Aspect = Aspect.AspectFit,
                    // Border
                    BorderColor = ApplicationResourceDictionary.GrayBorder,
                    BorderThickness = 1,
                };

                matImage.SetBinding(Image.SourceProperty, "SelectedMaterial.BackgroundImage");
                MatInfoGrid.Children.Add(matImage, 0, 0);
            }
            var circleNum = new CircleLabel()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 8, 0, 0),
                HeightRequest = 30,
                WidthRequest = 30,
                Radius = 8,
                FontSize = ApplicationResourceDictionary.SmallFontSize
            };
            // The badge shares cell 0,0 with the image and is aligned top-end to overlay its
            // corner. The one-way binding follows SerialNumbersCount.
            circleNum.SetBinding(CircleLabel.CircleTextProperty, "SerialNumbersCount", BindingMode.OneWay);
            MatInfoGrid.Children.Add(circleNum, 0, 0);
            _doneClicked = false;
            // Must run after ViewModel is assigned, because it writes to the view model.
            DuplicateSerialNumberError(false);
        }

        void DuplicateSerialNumberError(bool isDuplicate)
        {
            ViewModel.IsDuplicate = isDuplicate;
            // The message is cleared only when the flag is cleared, so a message set by the view
            // model stays visible with the error.
            if (!isDuplicate)
                ViewModel.ErrorMessage = string.Empty;
        }

        private async void OnInsertSerialNumber(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(InsertEntry.Text))
            {
                // Every space is removed before lowercasing. Example: " AB 12 " becomes "AB12" and
                // is passed as "ab12".
                var insertedSerialNumber = InsertEntry.Text.Replace(" ", string.Empty);
                // The entry is cleared only on success, so refused text stays visible for
                // correction.
                if (await ViewModel.InsertSerialNumber(insertedSerialNumber.ToLower()))
                {
                    InsertEntry.Text = string.Empty;
                    DuplicateSerialNumberError(false);
                }
                else
                {
                    DuplicateSerialNumberError(true);
                }
            }

            // Focus returns to the entry in every case, including when the text was empty.
            InsertEntry.Focus();
        }

        private void OnCellSelected(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (_calledFrom == SerialNumbersPageCalledFrom.ExchangeReturn)
            {
                // In exchange-return mode the list control's own selection is cleared, but the
                // custom highlight below still applies.
                if (sender is SfListView sfListView)
                    sfListView.SelectedItem = null;
            }

            if (_selected != null)
            {
                _selected.BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
                // The restored text color depends on CanCheck, so uncheckable items go back to the
                // disabled color.
                _selected.TextColor = _selected.CanCheck ? ApplicationResourceDictionary.LabelTextColor : ApplicationResourceDictionary.DisableLabelTextColor;
            }

            _selected = e.ItemData as SerialNumberItemViewModel;
            if (_selected != null)
            {
                _selected.BackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
            }
        }

        private void OnDoneButton(object sender, EventArgs e)
        {
            _doneClicked = true;
            // ToList copies the list, not its items. Later changes to the view model's collection
            // do not change what handlers received, but edits to the items are shared.
            var deepCopySerialNumbers = ViewModel.SerialNumbers.ToList();
            Done(deepCopySerialNumbers, ViewModel.SelectedMaterial, ViewModel.TicketItem);
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open on a background tap until Done has been
            // pressed.
            if (!_doneClicked)
                return false;

            return base.OnBackgroundClicked();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Lets subscribers receive the list when the popup closes without the Done button.
            if (!_doneClicked)
                Done(ViewModel.SerialNumbers.ToList(), ViewModel.SelectedMaterial, ViewModel.TicketItem);

        }

        private void OnInsertEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the entry also clears the duplicate error.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
                DuplicateSerialNumberError(false);
        }
    }
}
