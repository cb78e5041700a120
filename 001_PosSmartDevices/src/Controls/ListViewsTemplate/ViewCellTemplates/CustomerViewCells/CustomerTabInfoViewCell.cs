/*
 * Builds a menu or tab row for a list view. A single non-wrapping label shows the item's MenuName
 * in its TextColor, inside a horizontal wrapper whose background follows the item's
 * BackgroundColor.
 */
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates.CustomerViewCells
{
    public class CustomerTabInfoViewCell : ViewCell
    {
        public CustomerTabInfoViewCell()
        {
            var localFont = ApplicationResourceDictionary.DefaultFont;
            var listItemFontSize = ApplicationResourceDictionary.LargeFontSize;

            Label menuHeaderLabel = new Label
            {
                FontFamily = localFont,
                FontSize = listItemFontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(6),
                LineBreakMode = LineBreakMode.NoWrap
            };
            // One-way bindings: the label reads from the item and never writes back to it.
            menuHeaderLabel.SetBinding(Label.TextColorProperty, new Binding("TextColor", BindingMode.OneWay));
            menuHeaderLabel.SetBinding(Label.TextProperty, new Binding("MenuName", BindingMode.OneWay));
            StackLayout cellWrapper = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,

                Children = {
                    menuHeaderLabel
                    }
            };
            // Set after the initializer, so the bound BackgroundColor replaces the white given
            // above once a binding context supplies it.
            cellWrapper.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

            View = cellWrapper;
        }
    }
}
