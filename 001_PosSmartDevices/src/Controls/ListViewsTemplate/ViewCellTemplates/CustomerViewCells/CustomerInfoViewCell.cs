/*
 * Builds a customer row for a list view: name and phone stacked on the left, address and email on
 * the right, and a one-unit separator line underneath. Every text and color comes from bindings
 * against the item the cell is showing. The item must therefore expose LocalizedName, PhoneText,
 * AddressInfoText, EmailText, TextColor, SecondaryTextColor and BackgroundColor; the cell itself
 * holds no state.
 */
using PosSmartDevices.MarkupExtensions;
using Xamarin.Forms;
using PosSmartDevices.Utilities;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates.CustomerViewCells
{
    public class CustomerInfoViewCell : ViewCell
    {
        public CustomerInfoViewCell()
        {
            var localFont = ApplicationResourceDictionary.DefaultFont;
            var listItemFontSize = ApplicationResourceDictionary.ListItemFontSize;
            var smallFontSize = ApplicationResourceDictionary.SmallFontSize;

            Grid mainGrid = new Grid
            {
                Padding = new Thickness(2),
                RowSpacing = 2,
                HeightRequest = 70
            };

            // Two-way, so the grid's background is read from the item's BackgroundColor and a
            // change on the grid is written back to it.
            mainGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor", BindingMode.TwoWay));
            // Star widths of 0.7 and 1.0 give the left column about 41% of the width (0.7/1.7) and
            // the right about 59%.
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.7, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });

            // Within HeightRequest 70, less 4 for padding, 4 for two row spacings and 1 for the
            // fixed third row, about 61 units remain. These split 1:0.7 into roughly 36 and 25 for
            // the two text rows.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.7, GridUnitType.Star) });
            // Fixed one-unit row that holds the separator frame.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            Label labelCustomerHeader = new Label
            {
                FontFamily = localFont,
                FontSize = listItemFontSize,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0, 0, 5)
            };

            // Only the name label uses TextColor; the phone, address and email labels use
            // SecondaryTextColor.
            labelCustomerHeader.SetBinding(Label.TextColorProperty, "TextColor");
            labelCustomerHeader.SetBinding(Label.TextProperty, "LocalizedName");

            Label phoneValueLabel = new Label
            {
                FontFamily = localFont,
                FontSize = listItemFontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 5, 0, 0)
            };
            phoneValueLabel.SetBinding(Label.TextColorProperty, "SecondaryTextColor");
            phoneValueLabel.SetBinding(Label.TextProperty, "PhoneText");

            Label address1ValueLabel = new Label
            {
                FontFamily = localFont,
                FontSize = listItemFontSize,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 5, 0)
            };
            address1ValueLabel.SetBinding(Label.TextColorProperty, "SecondaryTextColor");
            address1ValueLabel.SetBinding(Label.TextProperty, "AddressInfoText");

            Label emailValueLabel = new Label
            {
                FontFamily = localFont,
                FontSize = listItemFontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 5, 0)
            };
            emailValueLabel.SetBinding(Label.TextColorProperty, "SecondaryTextColor");
            emailValueLabel.SetBinding(Label.TextProperty, "EmailText");

            Frame lineFrame = new Frame()
            {
                BackgroundColor = ApplicationResourceDictionary.ListViewSeparatorColor,
                HeightRequest = 1,
                HasShadow = false
            };

            // Children.Add takes column then row, so this places the name in column 0, row 0.
            mainGrid.Children.Add(labelCustomerHeader, 0, 0);
            mainGrid.Children.Add(phoneValueLabel, 0, 1);
            mainGrid.Children.Add(address1ValueLabel, 1, 0);
            mainGrid.Children.Add(emailValueLabel, 1, 1);
            mainGrid.Children.Add(lineFrame, 0, 2);
            // Spanning both columns makes the separator run under the whole row.
            Grid.SetColumnSpan(lineFrame, 2);

            View = mainGrid;
        }
    }
}
