/*
 * Builds one list row for a material: a rounded image, a two-row block with the localized name and
 * composition name, and a right-hand column holding either a quantity stepper or a serial-number
 * button. On platforms other than iOS it adds a one-unit separator row. Display values come from
 * bindings on the row's MaterialCellViewItem. The stepper's NumberChangedCommand and the button's
 * Command are instead copied from that object in code each time the binding context changes. Both
 * the cell's OnBindingContextChanged override and a handler on the inner grid's
 * BindingContextChanged do this copying, and tapping the image raises the stepper's Number by one.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using PosSmartDevices.Controls.CustomControls;
using PosSmartDevices.Models;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    public class MaterialViewCell : ViewCell
    {
        private NumberOperationsControl materialQuantity;
        private Button serialNumbers;
        /// <summary>
        /// Holds the last binding context cast to MaterialCellViewItem; it becomes null when the
        /// context is of another type.
        /// </summary>
        private MaterialCellViewItem viewModel;
        public MaterialViewCell()
        {
            viewModel = BindingContext as MaterialCellViewItem;

            var materialImage = new CachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 90,
                HeightRequest = 90,
                InputTransparent = false,
                DownsampleToViewSize = true,
                DownsampleWidth = 90,
                CacheType = FFImageLoading.Cache.CacheType.Memory,
                BitmapOptimizations = true,
                Margin = 0,
            };
            // Rounds the image's corners with radius 5 and draws a 5-unit border in the gray
            // background color, passed as a hex string.
            materialImage.Transformations.Add(new RoundedTransformation(5, 0, 0, 5, ApplicationResourceDictionary.GrayBackground.ToHex()));
            materialImage.SetBinding(CachedImage.SourceProperty, "BackgroundImage");

            var tapGestureRecognizer = new TapGestureRecognizer();
            // Tapping the image increments the quantity; see OnMaterialImageTapped.
            tapGestureRecognizer.Tapped += OnMaterialImageTapped;
            materialImage.GestureRecognizers.Add(tapGestureRecognizer);

            var labelGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

            var localizedCompositionRowHightHeight = new RowDefinition();
            // The second row's height is bound to LocalizedCompositionRowHight, so the binding
            // context sets how much space the composition name gets beside the first row's fixed
            // 0.5 star.
            localizedCompositionRowHightHeight.SetBinding(RowDefinition.HeightProperty, "LocalizedCompositionRowHight");
            labelGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.50, GridUnitType.Star) });
            labelGrid.RowDefinitions.Add(localizedCompositionRowHightHeight);

            // Android wraps the name across its two lines by words, while other platforms cut it
            // off with an ellipsis at the end.
            var materialName = new MultiLineLabel
            {
                Style = (Style)Application.Current.Resources["MaterialViewCellLabel"],
                FontSize = ApplicationResourceDictionary.ListItemFontSize,
                Margin = new Thickness(6),
                Lines = 2,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = Device.RuntimePlatform == Device.Android ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            materialName.SetBinding(Label.TextProperty, "LocalizedName");

            var materialCompositionNameLabel = new Label
            {
                FontSize = ApplicationResourceDictionary.SmallFontSize,
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = ApplicationResourceDictionary.GreenTextLabel,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            materialCompositionNameLabel.SetBinding(Label.TextProperty, "LocalizedCompositionName");

            labelGrid.Children.Add(materialName, 0, 0);
            labelGrid.Children.Add(materialCompositionNameLabel, 0, 1);
            // Both helpers must run before the layouts below, which add materialQuantity and
            // serialNumbers and would otherwise receive null fields.
            CreateSerialNumberButton();
            CreateNumberOperationsControl();

            var viewCell = new StackLayout
            {
                Margin = 7,
                Spacing = 3,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Children = { materialImage, labelGrid, materialQuantity }
            };

            // Columns are 110 units for the image, the remaining width for the labels, and 200
            // units for the stepper or button; on a 500-unit row the labels get 190.
            var mainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,

                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(110) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(200) },
                    },
                RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                    }
            };

            mainGrid.Children.Add(materialImage, 0, 0);
            mainGrid.Children.Add(labelGrid, 1, 0);
            mainGrid.Children.Add(materialQuantity, 2, 0);
            // The stepper and the button share column 2; their visibility bindings to
            // WithoutSerialNumbers and HasSerialNumbers decide which one appears.
            mainGrid.Children.Add(serialNumbers, 2, 0);


            // On platforms other than iOS, a second one-unit row holds a flat Frame spanning all
            // three columns as the row separator.
            if (Device.RuntimePlatform != Device.iOS)
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                var separator = new Frame
                {
                    BackgroundColor = ApplicationResourceDictionary.ListViewSeparatorColor,
                    HeightRequest = 1,
                    HasShadow = false,
                };
                mainGrid.Children.Add(separator, 0, 1);
                Grid.SetColumnSpan(separator, 3);
            }


            // Handled on the grid as well as in the OnBindingContextChanged override, so the
            // commands are also rewired from the grid's own BindingContext.
            mainGrid.BindingContextChanged += OnCurrentBindingContextChanged;
            View = mainGrid;
        }

        private void OnCurrentBindingContextChanged(object sender, System.EventArgs e)
        {
            // Returns early while View is still unset, since the handler reads the grid through
            // View.
            if (View == null)
                return;

            // Bug fix for binding changed delays
            viewModel = (View as Grid).BindingContext as MaterialCellViewItem;

            // When the context is not a MaterialCellViewItem, the stepper and button keep whatever
            // commands a previous context assigned.
            if (viewModel != null)
            {
                materialQuantity.NumberChangedCommand = viewModel.OnNumberChanged;
                serialNumbers.Command = viewModel.OnSerialNumberClicked;
            }
        }

        private void OnMaterialImageTapped(object sender, System.EventArgs e)
        {
            // Number is the property bound two-way to Quantity in CreateNumberOperationsControl.
            materialQuantity.Number++;
        }

        /// <summary>
        /// Called when binding context is changed.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Same wiring as OnCurrentBindingContextChanged, but read from the cell's
            // BindingContext. When the cell is reused for another MaterialCellViewItem, its
            // stepper and button then call that item's commands.
            viewModel = BindingContext as MaterialCellViewItem;

            if (viewModel != null)
            {
                materialQuantity.NumberChangedCommand = viewModel.OnNumberChanged;
                serialNumbers.Command = viewModel.OnSerialNumberClicked;
            }
        }

        private void CreateNumberOperationsControl()
        {
            materialQuantity = new NumberOperationsControl
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 3,
                Margin = 7,
                Padding = 1,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                EntryWidthRequest = 80,
                ButtonWidthRequest = 50,
                AllowNegativeNumber = false,
                AllowZero = true,
            };

            // Two-way, so values changed in the stepper are written back to Quantity; the control
            // is shown only while WithoutSerialNumbers is true.
            materialQuantity.SetBinding(NumberOperationsControl.NumberProperty, "Quantity", BindingMode.TwoWay);
            materialQuantity.SetBinding(VisualElement.IsVisibleProperty, "WithoutSerialNumbers");
        }

        private void CreateSerialNumberButton()
        {
            serialNumbers = new Button
            {
                Style = ApplicationResourceDictionary.DarkBlueButtonStyle,
                FontSize = ApplicationResourceDictionary.SmallFontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                HeightRequest = 40,
                Margin = 7,
            };

            // The button shows only while HasSerialNumbers is true and takes its caption from
            // SerialNumberText; its Command is set by the binding-context handlers, not by a
            // binding.
            serialNumbers.SetBinding(VisualElement.IsVisibleProperty, "HasSerialNumbers");
            serialNumbers.SetBinding(Button.TextProperty, "SerialNumberText");
        }
    }
}
