/*
 * Builds the personalization section of the settings screen and turns each two-segment toggle into
 * a boolean or language choice on a PersonalizeSettingsViewModel that also serves as the binding
 * context. The constructor loads the XAML layout, creates the view model and then adds the
 * code-built controls into NumberSettingGrid. In every segment control, index 0 (On, Yes, or
 * English) means true or the first option. A language change swaps the settings page for a new
 * one. A circle badge shows the view model's precision value through a two-way binding.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Controls.CustomControls;
using PosSmartDevices.Data;
using PosSmartDevices.Pages.SettingViews;
using PosSmartDevices.PageModels.SettingViewModels;
using PosSmartDevices.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using SelectionChangedEventArgs = Syncfusion.XForms.Buttons.SelectionChangedEventArgs;
using PosSmartDevices.Resources;

namespace PosSmartDevices.Pages.SettingViews
{
    public partial class PersonalizeSettingsView : ContentView
    {
        #region Properties

        /// <summary>
        /// Set once in the constructor to the same instance used as BindingContext, so the
        /// code-behind handlers and the XAML bindings read and write one shared object.
        /// </summary>
        public PersonalizeSettingsViewModel ViewModel { get; set; }

        #endregion

        #region Constructors
        public PersonalizeSettingsView()
        {
            // Must come first: it creates NumberSettingGrid, which the two init methods below add
            // children to.
            InitializeComponent();

            // The view model has to exist before the init calls, because they read its current
            // values to choose each segment's starting index.
            BindingContext = ViewModel = new PersonalizeSettingsViewModel();
            InitializeSegmentsControl();
            InitializeCircleView();
        }

        #endregion

        #region Methods

        private void InitializeSegmentsControl()
        {
            // SelectedIndex is set before SelectionChanged is subscribed, so the starting
            // selection is not sent back to the view model as if the user had changed it.
            var show_zero_segments = new CustomSfSegmentControl
            {
                Margin = 8,
                SelectedIndex = ViewModel.IsShowZero ? 0 : 1,
                VisibleSegmentsCount = 2,
                DisplayMode = SegmentDisplayMode.Image,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                ItemsSource = new List<string>
                {
                    AppResources.ON,AppResources.OFF,
                }
            };
            show_zero_segments.SelectionChanged += OnShowZeroChanged;
            // Grid.Children.Add takes column, then row, so this control sits at column 1, row 4,
            // and the span below stretches it across columns 1 and 2.
            NumberSettingGrid.Children.Add(show_zero_segments, 1, 4);
            Grid.SetColumnSpan(show_zero_segments,2);


            var reducing_payment_stages_segments = new CustomSfSegmentControl
            {
                Margin = 8,
                SelectedIndex = ViewModel.IsReducingPaymentStages ? 0 : 1,
                VisibleSegmentsCount = 2,
                DisplayMode = SegmentDisplayMode.Image,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                ItemsSource = new List<string>
                {
                    AppResources.Yes,AppResources.No,
                }
            };
            reducing_payment_stages_segments.SelectionChanged += OnReducingPaymentStagesChanged;
            NumberSettingGrid.Children.Add(reducing_payment_stages_segments, 1, 6);
            Grid.SetColumnSpan(reducing_payment_stages_segments, 2);

            var language_segment = new CustomSfSegmentControl
            {
                Margin = 8,
                SelectedIndex = ViewModel.Language == Constants.EnglishLanguageCode ? 0 : 1,
                VisibleSegmentsCount = 2,
                DisplayMode = SegmentDisplayMode.Image,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                ItemsSource = new List<string>
                {
                    AppResources.EnglishLanguage,AppResources.ArabicLanguage,
                }
            };
            language_segment.SelectionChanged += OnLanguageSegmentChanged;
            NumberSettingGrid.Children.Add(language_segment, 1, 8);
            Grid.SetColumnSpan(language_segment, 2);


            var search_only_in_current_group_segment = new CustomSfSegmentControl
            {
                Margin = 8,
                SelectedIndex = ViewModel.IsSearchOnlyInSelectedMatGroup ? 0 : 1,
                VisibleSegmentsCount = 2,
                DisplayMode = SegmentDisplayMode.Image,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                ItemsSource = new List<string>
                {
                    AppResources.Yes,AppResources.No,
                }
            };

            search_only_in_current_group_segment.SelectionChanged += OnSearchOnlyInCurrentGroupChanged;
            NumberSettingGrid.Children.Add(search_only_in_current_group_segment, 1, 11);
            Grid.SetColumnSpan(search_only_in_current_group_segment, 2); 
        }
        private void OnShowZeroChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == null) return;
            // Index 0 is the first item (On), so e.Index 0 sets true and 1 sets false.
            ViewModel.IsShowZero = e.Index == 0;
        }

        private void OnNumberLanguageChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == null) return;
            ViewModel.IsArabicNumbers = e.Index == 0;
        }
        private void OnReducingPaymentStagesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == null) return;
            ViewModel.IsReducingPaymentStages = e.Index == 0;
        }
        

        private void OnSearchOnlyInCurrentGroupChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == null) return;
            ViewModel.IsSearchOnlyInSelectedMatGroup = e.Index == 0;
        }

        private void OnLanguageSegmentChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == null) return;

            // Compares the language code for the chosen index with the active locale. This avoids
            // changing the locale and rebuilding the page when the choice already matches.
            if (ViewModel.GetLanguageCode(e.Index) == LocalizeManager.Locale()) return;

            ViewModel.SetLocaleLanguage(e.Index);

            // The locale is set first, so the new page built in Refresh reads its AppResources
            // strings under the new language.
            Refresh();
        }
        /// <summary>
        /// Pops the current page, then pushes a new SettingsPage. The await makes the pop finish
        /// before the replacement is pushed, so the rebuilt page takes the same place on the
        /// navigation stack.
        /// </summary>
        async void Refresh()
        {
            await App.Navigator.PopAsync();
            await App.Navigator.PushAsync(new SettingsPage());
        }
        #region  Percision part

        private void InitializeCircleView()
        {
            // Number Circle View
            var bordercolor = ApplicationResourceDictionary.GrayBorder;

            var blueColor = ApplicationResourceDictionary.DarkBlue;

            var listitemfontsize = ApplicationResourceDictionary.ListItemFontSize;

            var numberView = new Label
            {
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                FontSize = listitemfontsize
            };
            // Binds against the view model inherited from BindingContext. Two-way mode lets an
            // edit to the label's text flow back to the view model property named by the string.
            numberView.SetBinding(Label.TextProperty, "NumberPrecsion", BindingMode.TwoWay);

            var circleView = new CircleView
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                Radius = 15,
                Color = ApplicationResourceDictionary.DarkBlue
            };

            // Only on iOS does the circle get an outline and a background color in addition to its
            // fill color.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                circleView.OutlineColor = bordercolor;
                circleView.BackgroundColor = blueColor;
            }

            // Inside the grid
            var grid = new Grid
            {
                VerticalOptions =LayoutOptions.CenterAndExpand,
                HorizontalOptions=LayoutOptions.End,
                Margin = new Thickness(0, 0, 6, 0)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // On UWP and iOS the single column takes the remaining width (star sizing). On other
            // platforms it is fixed at 50 units, which is wider than the 40-unit circle.
            if (Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "iOS")
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            else
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            // The circle and the label share cell (0,0). The label is added second, so the number
            // is drawn on top of the circle.
            grid.Children.Add(circleView, 0, 0);
            grid.Children.Add(numberView, 0, 0);

            // Puts the badge at column 2, row 0 of the outer grid.
            NumberSettingGrid.Children.Add(grid, 2, 0);
        }

        private void OnSliderNumberOfDecimalPlacesChanged(object sender, ValueChangedEventArgs e)
        {
        }
        public void UpdatePrecisionInfo()
        {
            // Copies the rounding type of the current POS card from the in-memory repository into
            // the view model. It is public so the precision display can be refreshed after that
            // card changes.
            ViewModel.PrecisionRoundingType = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.RoundingType;
        }

        #endregion

        #endregion
    }
}
