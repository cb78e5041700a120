/*
 * Builds a fixed-height list row for an account. The bound item's localized name fills the left
 * half across two text rows, and its phone and e-mail are stacked in the right half in the accent
 * color. The constructor reads fonts and colors from ApplicationResourceDictionary once and lays
 * out a two-column, three-row grid. It binds each label to a property of the cell's binding
 * context and ends with a one-unit separator strip across the bottom.
 */
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    public class AccountViewCell : ViewCell
    {
        public AccountViewCell()
        {
            string fontFamily = ApplicationResourceDictionary.DefaultFont;
            double fontSize = ApplicationResourceDictionary.ListItemFontSize;
            double smallFontSize = ApplicationResourceDictionary.SmallFontSize;
            Color orange = ApplicationResourceDictionary.LightBlue;
            Color textColor = ApplicationResourceDictionary.ListItemTextColor;

            // The 60-unit height and 2-unit padding leave the two star rows to split what remains
            // after the separator row, so the row keeps the same height whatever the text length.
            Grid grid = new Grid { Padding = 2, HeightRequest = 60 };
            var col1 = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }; 
            var col2 = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
            var row0 = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
            var row1 = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
            // A bare GridLength(1) is an absolute one-unit row, sized to hold only the separator
            // frame.
            var row2 = new RowDefinition { Height = new GridLength(1) };
            grid.ColumnDefinitions.Add(col1);
            grid.ColumnDefinitions.Add(col2);
            grid.RowDefinitions.Add(row0);
            grid.RowDefinitions.Add(row1);
            grid.RowDefinitions.Add(row2);

            var labelCustomerName = new Label
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                TextColor = textColor,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0, 0, 0)
            };
            labelCustomerName.SetBinding(Label.TextProperty, new Binding("LocalizedName"));

            var labelPhone = new Label
            {
                FontFamily = fontFamily,
                FontSize = smallFontSize,
                TextColor = orange,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            labelPhone.SetBinding(Label.TextProperty, new Binding("Phone1"));

            var labelEmail = new Label
            {
                FontFamily = fontFamily,
                FontSize = smallFontSize,
                TextColor = orange,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            labelEmail.SetBinding(Label.TextProperty, new Binding("EMail"));

            // Children.Add takes the column before the row, so (1, 0) puts the phone top right and
            // (1, 1) puts the e-mail beneath it.
            grid.Children.Add(labelCustomerName, 0, 0);
            grid.Children.Add(labelPhone, 1, 0);
            grid.Children.Add(labelEmail, 1,1);

            // Spanning rows 0 and 1 lets the vertically centered name sit midway between phone and
            // e-mail.
            Grid.SetRowSpan(labelCustomerName, 2);

            Frame frameSep = new Frame
            {
                BackgroundColor = ApplicationResourceDictionary.ListViewSeparatorColor,
                HeightRequest = 1,
                HasShadow = false
            };
            grid.Children.Add(frameSep, 0, 2);
            // The span of 2 must match the column count for the line to cross the whole row.
            Grid.SetColumnSpan(frameSep, 2);
            View = grid;
        }
    }
}
