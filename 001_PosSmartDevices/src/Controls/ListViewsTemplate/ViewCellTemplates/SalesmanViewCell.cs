/*
 * Builds a salesman list row on a two-column grid. The localized name sits on the left and spans
 * both text rows, so it is centred beside the contact details. The mobile number and e-mail are
 * stacked on the right in a smaller font with the secondary text colour. A one-unit separator runs
 * across the bottom row. The grid's background follows the item's BackgroundColor.
 */
using Xamarin.Forms;
using PosSmartDevices.PageModels;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    /// <summary>
    /// Salesman view cell.
    /// </summary>
    public class SalesmanViewCell : ViewCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates.SalesmanViewCell"/> class.
        /// </summary>
        public SalesmanViewCell()
        {
            string fontFamily = PosSmartDevices.Utilities.ApplicationResourceDictionary.DefaultFont;
            double fontSize = PosSmartDevices.Utilities.ApplicationResourceDictionary.ListItemFontSize;
            double smallFontSize = PosSmartDevices.Utilities.ApplicationResourceDictionary.SmallFontSize;

            // The fixed 60-unit height, minus the padding and the one-unit separator row, is what
            // the two star text rows share.
            var grid = new Grid()
            {
                Padding = new Thickness(2),
                HeightRequest = 60
            };
            grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor", BindingMode.TwoWay));

            // Two equal star columns give the name and the contact details half of the row width
            // each.
            var colDef1 = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
            var colDef2 = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };

            // The two equal star rows hold the mobile number above the e-mail. Only the right
            // column uses them separately.
            var row1 = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
            var row2 = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };

            // This Absolute row is exactly one unit high and holds only the separator frame.
            var row3 = new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) };

            grid.ColumnDefinitions.Add(colDef1);
            grid.ColumnDefinitions.Add(colDef2);

            grid.RowDefinitions.Add(row1);
            grid.RowDefinitions.Add(row2);
            grid.RowDefinitions.Add(row3);

            Label firstNameLabel = new Label
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0, 0, 0)
            };
            firstNameLabel.SetBinding(Label.TextColorProperty, "TextColor");
            // The row shows LocalizedName, not a raw name field, so the text comes already in the
            // display language from the item.
            firstNameLabel.SetBinding(Label.TextProperty, "LocalizedName");

            Label phoneLabel = new Label
            {
                FontFamily = fontFamily,
                FontSize = smallFontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            // Both contact lines bind to SecondaryTextColor, which sets them apart from the name's
            // primary TextColor.
            phoneLabel.SetBinding(Label.TextColorProperty, "SecondaryTextColor");
            phoneLabel.SetBinding(Label.TextProperty, "Mobile");

            Label emailLabel = new Label
            {
                FontFamily = fontFamily,
                FontSize = smallFontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            emailLabel.SetBinding(Label.TextColorProperty, "SecondaryTextColor");
            emailLabel.SetBinding(Label.TextProperty, "Email");

            grid.Children.Add(firstNameLabel, 0, 0);
            grid.Children.Add(phoneLabel, 1, 0);
            grid.Children.Add(emailLabel, 1, 1);
            // Spanning rows 0 and 1 lets the vertically centred name line up between the mobile
            // and e-mail lines.
            Grid.SetRowSpan(firstNameLabel, 2);

            // A Frame with no shadow and a HeightRequest of 1 draws as a flat line in the
            // separator colour.
            Frame separatorFrame = new Frame();
            separatorFrame.BackgroundColor = PosSmartDevices.Utilities.ApplicationResourceDictionary.ListViewSeparatorColor;
            separatorFrame.HeightRequest = 1;
            separatorFrame.HasShadow = false;
            grid.Children.Add(separatorFrame, 0, 2);
            // Spanning both columns stretches the separator across the full width of the row.
            Grid.SetColumnSpan(separatorFrame, 2);

            View = grid;
        }
    }
}
