/*
 * Builds one row for a sale search result in a two-by-two grid: the code and net amount on the top
 * line, and the payment date and customer name below. The row background and most text colors come
 * from bindings, so the bound item controls how the row is highlighted, while the net amount stays
 * green.
 */
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates.ExchangeFromSaleTemplates
{
    public class SearchResultDetailViewCell : ViewCell
    {
        public SearchResultDetailViewCell()
        {
            var lineColor = ApplicationResourceDictionary.GrayBorder;
            var generalFont = ApplicationResourceDictionary.DefaultFont;
            var fontSize = ApplicationResourceDictionary.ListItemFontSize;
            var mediumFontSize = ApplicationResourceDictionary.MediumFontSize;

            // The same 8-unit side margins are shared by all four labels so their left and right
            // edges line up.
            var labelMargin = new Thickness(8, 0, 8, 0);

            // A fixed 60-unit height is split evenly between the two star rows, about 30 each
            // before padding and spacing.
            var mainLayout = new Grid
            {
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ColumnSpacing = 7,
                RowSpacing = 5,
                Padding = 2,
                Margin = new Thickness(0, 2, 0, 2),
            };

            // The background comes from the item's BackgroundColor, so the item decides whether
            // this row looks highlighted.
            mainLayout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor", BindingMode.TwoWay);

            mainLayout.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            mainLayout.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            // Two equal columns: the left one holds the code and date, and the right one the net
            // amount and customer name.
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            var codeLabel = new Label
            {
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = labelMargin,
                LineBreakMode = LineBreakMode.NoWrap,
            };

            // Once the binding resolves, SecondaryTextColor replaces the black set above.
            codeLabel.SetBinding(Label.TextColorProperty, "SecondaryTextColor", BindingMode.TwoWay);
            codeLabel.SetBinding(Label.TextProperty, "CodeText", BindingMode.TwoWay);

            // The net amount keeps a fixed green and is pushed to the right edge of its column by
            // EndAndExpand.
            var netLabel = new Label
            {
                FontSize = fontSize,
                TextColor = Color.Green,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = labelMargin,
                LineBreakMode = LineBreakMode.NoWrap,
            };

            netLabel.SetBinding(Label.TextProperty, "NetText", BindingMode.TwoWay);

            var dateLabel = new Label
            {
                FontSize = fontSize,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = labelMargin,
                LineBreakMode = LineBreakMode.NoWrap,
            };

            // The date and customer name share the item's TextColor, which replaces the gray
            // default.
            dateLabel.SetBinding(Label.TextColorProperty, "TextColor", BindingMode.TwoWay);
            dateLabel.SetBinding(Label.TextProperty, "PaymentDateText", BindingMode.TwoWay);

            var customerNameLabel = new Label
            {
                FontSize = fontSize,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = labelMargin,
                LineBreakMode = LineBreakMode.NoWrap,
            };

            customerNameLabel.SetBinding(Label.TextColorProperty, "TextColor", BindingMode.TwoWay);
            customerNameLabel.SetBinding(Label.TextProperty, "CustomerNameText", BindingMode.TwoWay);

            mainLayout.Children.Add(codeLabel, 0, 0);
            mainLayout.Children.Add(netLabel, 1, 0);
            mainLayout.Children.Add(dateLabel, 0, 1);
            mainLayout.Children.Add(customerNameLabel, 1, 1);

            this.View = mainLayout;
        }
    }
}
