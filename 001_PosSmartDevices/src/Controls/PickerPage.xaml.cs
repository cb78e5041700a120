/*
 * Shows a popup list of strings, reports the chosen index through a callback and then closes
 * itself. The constructor fills in an optional header, makes a PickerPageViewModel the binding
 * context and stores the callback. OnAppearing checks the radio button at the starting index
 * before it marks the page as shown. Picker_SelectionChanged acts only while that flag is set: it
 * pops the popup first and then hands the new index to the callback. PopupHeader is the dark-blue
 * title bar whose label text follows its bindable TitleText.
 */
using System;
using Rg.Plugins.Popup.Services;
using PosSmartDevices.Pages.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.PageModels;
using System.Collections.ObjectModel;
using PosSmartDevices.Extenstions;

namespace PosSmartDevices.Controls
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class PickerPage : PopupPageBase
    {
        /// <summary>
        /// True only between OnAppearing and OnDisappearing; selection changes outside that window
        /// are ignored.
        /// </summary>
        bool appeared;

        public PickerPageViewModel ViewModel;


        public PickerPage(Action<int> onPickerSelection, ObservableCollection<string> itemsSource, int selectedIndex, string headerText)
        {
            OnPickerSelection = delegate { };
            appeared = false;

            InitializeComponent();

            // The header stays hidden unless a non-empty title is given.
            if (!headerText.IsNullOrEmpty())
            {
                pageTitle.TitleText = headerText;
                pageTitle.IsVisible = true;
            }

            BindingContext = ViewModel = new PickerPageViewModel(itemsSource, selectedIndex, headerText);

            OnPickerSelection = onPickerSelection;

        }

        private event Action<int> OnPickerSelection;

        async void Picker_SelectionChanged(object sender, int newSelectedIndex)
        {
            if (appeared)
            {
                // The popup is awaited off the stack before the callback runs, so the callback
                // sees it already closed.
                await PopupNavigation.Instance.PopAsync(true);
                 OnPickerSelection(newSelectedIndex);
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Guards the index range. With three radio buttons, SelectedIndex 2 checks the third
            // one, while 3 or -1 checks nothing.
            if (ViewModel.SelectedIndex > -1 && radioGroup.rads.Count > 0 && radioGroup.rads.Count>ViewModel.SelectedIndex)
                radioGroup.rads[ViewModel.SelectedIndex].Checked = true;

            // Set after the initial check, so any selection change that the check raises does not
            // close the popup.
            appeared = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            appeared = false;
        }
    }


    public class PopupHeader : StackLayout
    {

        public static readonly BindableProperty TitleTextProperty = BindableProperty.Create<PopupHeader, string>(w => w.TitleText, null);

        private Label titleLabel;

        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }

        public PopupHeader()
        {

            Padding = new Thickness(0);
            Margin = new Thickness(0);

            HeightRequest = 50;

            BackgroundColor = Utilities.ApplicationResourceDictionary.DarkBlue;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Start;

            Orientation = StackOrientation.Horizontal;

            titleLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.RuntimePlatform == "UWP" ? Utilities.ApplicationResourceDictionary.MediumFontSize : Utilities.ApplicationResourceDictionary.LargeFontSize,
                TextColor = Color.White,
                FontFamily = Utilities.ApplicationResourceDictionary.DefaultFont,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes= FontAttributes.Bold
            };

            Children.Add(titleLabel);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Copies each new TitleText into the label, because the label is built in code and is
            // not bound.
            if (propertyName == PopupHeader.TitleTextProperty.PropertyName)
            {
                titleLabel.Text = TitleText;
            }
        }

    }
}
