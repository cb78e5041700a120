/*
 * Builds a fixed-height list row for a return coupon. Five labels bound to the coupon's code,
 * localized customer name, amount, expiry date and transaction date text sit side by side, with a
 * one-unit separator strip beneath them. The constructor reads shared fonts and colors from
 * ApplicationResourceDictionary, then fills columns 0 through 4 of row 0 in that order.
 */
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    public class ReturnCouponsViewCell : ViewCell
    {
        public ReturnCouponsViewCell()
        {
            string fontFamily = ApplicationResourceDictionary.DefaultFont;
            double fontSize = ApplicationResourceDictionary.ListItemFontSize;
            Color textColor = ApplicationResourceDictionary.ListItemTextColor;

            // A padding of 1 on every side leaves 58 of the 60 requested units for the content
            // row, the separator row and the spacing between them.
            Grid grid = new Grid
            {
                HeightRequest = 60,
                Padding = new Thickness(1),
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // An absolute one-unit row, reserved for the separator frame.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            // The star weights 1, 1, 0.7, 0.6 and 0.6 sum to 3.9. On a 390-unit-wide row, before
            // column spacing, the columns get about 100, 100, 70, 60 and 60 units, so code and
            // customer name take the widest share.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.7, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });

            var labelID = new Label
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                TextColor = textColor,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(3)
            };
            // Binding paths come from nameof on POSSDReturnCoupon, so renaming a property there
            // breaks the build instead of leaving a blank column.
            labelID.SetBinding(Label.TextProperty, nameof(Models.POSSDReturnCoupon.Code));
            // The name label fills its whole star-sized column, so its width is set by the column
            // weight rather than by the length of the name.
            var labelName = new Label
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                TextColor = textColor,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            labelName.SetBinding(Label.TextProperty, nameof(Models.POSSDReturnCoupon.LocalizedCustomerNameText));

            var labelSalePrice = new Label
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                TextColor = textColor,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            labelSalePrice.SetBinding(Label.TextProperty, nameof(Models.POSSDReturnCoupon.Amount));
            var labelNetPrice = new Label
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                TextColor = textColor,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // labelNetPrice and labelFlatDicountRate show ExpireDate and TransactionDateText; the
            // bound property, not the variable name, decides what each column displays.
            labelNetPrice.SetBinding(Label.TextProperty, nameof(Models.POSSDReturnCoupon.ExpireDate));
            var labelFlatDicountRate = new Label
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                TextColor = textColor,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            labelFlatDicountRate.SetBinding(Label.TextProperty, nameof(Models.POSSDReturnCoupon.TransactionDateText));

            // Children.Add takes the column before the row, so these five calls fill row 0 from
            // left to right in the same order as the column definitions.
            grid.Children.Add(labelID, 0, 0);
            grid.Children.Add(labelName, 1, 0);
            grid.Children.Add(labelSalePrice, 2, 0);
            grid.Children.Add(labelNetPrice, 3, 0);
            grid.Children.Add(labelFlatDicountRate, 4, 0);

            Frame frameSep = new Frame
            {
                BackgroundColor = ApplicationResourceDictionary.ListViewSeparatorColor,
                HeightRequest = 1,
                HasShadow = false
            };
            grid.Children.Add(frameSep, 0, 1);
            // The span of 5 matches the five column definitions, so adding or removing a column
            // means updating this span too.
            Grid.SetColumnSpan(frameSep, 5);
            View = grid;
        }
    }
}
