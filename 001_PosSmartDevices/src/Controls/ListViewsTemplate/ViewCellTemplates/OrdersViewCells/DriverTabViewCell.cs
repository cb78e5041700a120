/*
 * Builds a list cell for one driver entry as a two-column grid, laid out in code. The name and
 * order summary sit on the first row, and the trip time and trip number share the second. On every
 * platform but iOS, a one-unit separator line goes beneath them. All text and colours are bound by
 * property path to the cell's BindingContext, so the same cell can show whichever item the list
 * assigns; fonts and sizes come from ApplicationResourceDictionary.
 */
using PosSmartDevices.Common;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates.OrdersViewCells
{
    public class DriverTabViewCell : ViewCell
    {
        DriverTabItemModel viewModel;
        Grid mainLayout;
        RowDefinition tripRow;
        public DriverTabViewCell()
        {
            var mainFont = ApplicationResourceDictionary.DefaultFont;
            var mainFontSize = ApplicationResourceDictionary.ListItemFontSize;
            viewModel = BindingContext as DriverTabItemModel;
            var lblName = new Label
            {
                FontFamily = mainFont,
                FontSize = mainFontSize,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(6, 6, 6, 0),
                LineBreakMode = LineBreakMode.NoWrap
            };
            lblName.SetBinding(Label.TextColorProperty, "TextColor");
            lblName.SetBinding(Label.TextProperty, "Name");
            var lblOrderInfo = new Label
            {
                FontFamily = mainFont,
                FontSize = mainFontSize,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(6, 6, 6, 0),
                LineBreakMode = LineBreakMode.NoWrap
            };
            lblOrderInfo.SetBinding(Label.TextColorProperty, "TripTextColor");
            lblOrderInfo.SetBinding(Label.TextProperty, "OrderInfoText");
            // Trip time and trip number go into the same grid cell. Their horizontal options are
            // mirrored so they sit at opposite ends, and the pair swaps sides when
            // Configuration.IsRtl() returns true. On iOS both labels use the smaller font size.
            var lblTripTime = new Label
            {
                FontFamily = mainFont,
                FontSize = Device.RuntimePlatform == Device.iOS ? ApplicationResourceDictionary.SmallFontSize : mainFontSize,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = Configuration.IsRtl() ? LayoutOptions.Start : LayoutOptions.End,
                Margin = new Thickness(6, 0, 6, 6),
                LineBreakMode = LineBreakMode.NoWrap
            };
            lblTripTime.SetBinding(Label.TextColorProperty, "TripTextColor");
            lblTripTime.SetBinding(Label.TextProperty, "TripTimeText");
            var lblTripNumber = new Label
            {
                FontFamily = mainFont,
                FontSize = Device.RuntimePlatform == Device.iOS ? ApplicationResourceDictionary.SmallFontSize : mainFontSize,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = Configuration.IsRtl() ? LayoutOptions.End : LayoutOptions.Start,
                Margin = new Thickness(6, 0, 6, 6),
                LineBreakMode = LineBreakMode.NoWrap
            };
            lblTripNumber.SetBinding(Label.TextColorProperty, "TripTextColor");
            lblTripNumber.SetBinding(Label.TextProperty, "TripNumberText");
            mainLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
            };
            // BackgroundColorProperty is declared on VisualElement, so reaching it through Label
            // still targets the Grid's own background. The bound BackgroundColor replaces the
            // White set above once an item is bound.
            mainLayout.SetBinding(Label.BackgroundColorProperty,
                new Binding(nameof(DriverTabItemModel.BackgroundColor)));
            // Star widths split the row 2.5:1.5, so a 400-unit width gives the name column 250 and
            // the order-info column 150, before column spacing.
            ColumnDefinition leftDefinition1 = new ColumnDefinition
            {
                Width = new GridLength(2.5, GridUnitType.Star)
            };
            ColumnDefinition rightDefinition1 = new ColumnDefinition
            {
                Width = new GridLength(1.5, GridUnitType.Star)
            };
            mainLayout.ColumnDefinitions.Add(leftDefinition1);
            mainLayout.ColumnDefinitions.Add(rightDefinition1);
            // row1 is a fixed one-unit row for the separator, and the two star rows share the
            // remaining height equally.
            RowDefinition row1 = new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) };
            RowDefinition row2 = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
            tripRow = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
            Frame myBordersFootr = new Frame
            {
                BackgroundColor = ApplicationResourceDictionary.ListViewSeparatorColor,
                HeightRequest = 1,
                HasShadow = false
            };
            // The order of Add calls sets the row indices: row2 is index 0 and tripRow index 1, so
            // row1, added later and only off iOS, becomes index 2 for the separator.
            mainLayout.RowDefinitions.Add(row2);
            mainLayout.RowDefinitions.Add(tripRow);
            mainLayout.Children.Add(lblName, 0, 0);
            mainLayout.Children.Add(lblOrderInfo, 1, 0);
            mainLayout.Children.Add(lblTripTime, 0, 1);
            mainLayout.Children.Add(lblTripNumber, 0, 1);
            // Spanning both columns gives each trip label the full width, and their opposite
            // alignments keep them apart.
            Grid.SetColumnSpan(lblTripTime, 2);
            Grid.SetColumnSpan(lblTripNumber, 2);
            // On iOS no separator row is added, so that grid has only the two star rows.
            if (Device.RuntimePlatform != Device.iOS)
            {
                mainLayout.RowDefinitions.Add(row1);
                mainLayout.Children.Add(myBordersFootr, 0, 2);
                Grid.SetColumnSpan(myBordersFootr, 2);
            }
            mainLayout.RowSpacing = 1;
            View = mainLayout;
        }
    }
}
