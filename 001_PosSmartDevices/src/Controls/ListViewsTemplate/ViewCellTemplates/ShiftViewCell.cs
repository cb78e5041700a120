/*
 * Builds a two-line list row for a shift: the opening date in bold on top, and below it the
 * opening and closing times side by side. All three labels bind to OpenDate or CloseDate through
 * value converters, so the formatting lives in the converters and the cell holds no state of its
 * own.
 */
using PosSmartDevices.PageModels;
using PosSmartDevices.Utilities;
using PosSmartDevices.ValueConverters;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    public class ShiftViewCell : ViewCell
    {
        public ShiftViewCell()
        {
            var themeFont = ApplicationResourceDictionary.DefaultFont;
            var fontSize = ApplicationResourceDictionary.LargeFontSize;

            var yearMonthDayCell = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontFamily = themeFont,
                FontSize = fontSize,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
            };
            // OpenDate feeds two labels: this one through the month-day converter, and the gray
            // one below through the hours-minutes converter, so one source value gives both lines.
            yearMonthDayCell.SetBinding(Label.TextProperty, new Binding("OpenDate", BindingMode.Default, new DateTimeToMonthDayValueConverter()));

            var openDate = new Label
            {
                FontFamily = themeFont,
                FontSize = fontSize,
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Start,
            };

            openDate.SetBinding(Label.TextProperty, new Binding("OpenDate", BindingMode.Default, new DateTimeToHoursMinutesValueConverter(), null));

            var endTime = new Label
            {
                FontFamily = themeFont,
                FontSize = fontSize,
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Start,
            };

            // The closing time uses the same converter as the opening time, so both times appear
            // in the same format next to each other.
            endTime.SetBinding(Label.TextProperty, new Binding("CloseDate", BindingMode.Default, new DateTimeToHoursMinutesValueConverter(), null));

            var labelsStackLayout = new StackLayout
            {
                Spacing = 6,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    yearMonthDayCell
                }
            };

            var hoursMinutesStackLayout = new StackLayout
            {
                Spacing = 6,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    openDate,
                    endTime
                }
            };

            // The outer stack is 70 units high with no spacing between its two rows. The padding
            // of 10 on the left and 5 on the right insets the text from the edges of the list.
            var shiftViewCellContainer = new StackLayout
            {
                HeightRequest = 70,
                Padding = new Thickness(10, 5, 5, 5),
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    labelsStackLayout,
                    hoursMinutesStackLayout
                }
            };
            View = shiftViewCellContainer;
        }
    }
}
