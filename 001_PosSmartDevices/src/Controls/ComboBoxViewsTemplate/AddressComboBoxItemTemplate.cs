/*
 * Builds a list cell in code that shows one address. It is a three-row grid: the address name on
 * top, a thin separator line in the middle and the short address below. The text, the text colors
 * and the grid's background are bound by property name to whatever item becomes the cell's binding
 * context. So the same cell can be reused for different items and restyled when those properties
 * change.
 */
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ComboBoxViewsTemplate
{
    public class AddressComboBoxItemTemplate : ViewCell
    {
        private readonly AddressComboBoxItemViewModel viewModel;
        public AddressComboBoxItemTemplate()
        {
            // The font family and sizes are read once here, so later changes to the shared
            // dictionary do not reach cells already built.
            var defaultFont = ApplicationResourceDictionary.DefaultFont;
            var itemFontSize = ApplicationResourceDictionary.ListItemFontSize;
            var smallFontSize = ApplicationResourceDictionary.SmallFontSize;
            viewModel = BindingContext as AddressComboBoxItemViewModel;

            var mainGrideView = new Grid
            {
                WidthRequest = 245,
                HeightRequest = 65,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 2,
                Margin = new Thickness(5, 5, 5, 5)
            };
            // The rows split the height 1 : 0.01 : 1. With 65 requested and two 2-unit row gaps,
            // about 30.3 goes to each text row and 0.3 to the separator row.
            mainGrideView.RowDefinitions.Add(new RowDefinition{Height = new GridLength(1, GridUnitType.Star)});
            mainGrideView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.01, GridUnitType.Star) });
            mainGrideView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Binding paths are plain strings matched against the item's property names; a
            // mismatch leaves the value unset rather than throwing.
            mainGrideView.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ItemBackgroundColor"));

            var addressNameTextLabel = new Label
            {
                FontFamily = defaultFont,
                FontSize = itemFontSize,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 0, 0, 5)
            };

            addressNameTextLabel.SetBinding(Label.TextProperty, new Binding("LocalizedName"));
            addressNameTextLabel.SetBinding(Label.TextColorProperty, new Binding("AddressNameTextColor"));

            // A label with no text, used only as a colored line one unit high, offset 5 on the
            // left like the text labels.
            var separatorExtraColorLabel = new Label
            {
                WidthRequest = 245,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ApplicationResourceDictionary.ListViewSeparatorColor,
                Margin = new Thickness(5, 0, 0,0),
                HeightRequest = 1
            };

            var shortAddressTextLabel = new Label
            {
                FontFamily = defaultFont,
                FontSize = smallFontSize,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 0, 0, 5)
            };

            shortAddressTextLabel.SetBinding(Label.TextProperty, new Binding("ShortAddressText"));
            shortAddressTextLabel.SetBinding(Label.TextColorProperty, new Binding("ShortAddressTextColor"));

            
            // The arguments are column then row, placing the three views in column 0, rows 0 to 2.
            mainGrideView.Children.Add(addressNameTextLabel,0,0);
            mainGrideView.Children.Add(separatorExtraColorLabel, 0, 1);
            mainGrideView.Children.Add(shortAddressTextLabel, 0, 2);
            View = mainGrideView;
            
        }
    }
}
