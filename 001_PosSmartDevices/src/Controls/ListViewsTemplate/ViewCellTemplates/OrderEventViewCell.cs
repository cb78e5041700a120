/*
 * Builds a list row that shows one title and value pair, bound to the item's Title and Value
 * properties, with a one-unit separator row below. The layout is mirrored for right-to-left
 * languages. Configuration.IsRtl() decides at construction both which column each label goes in
 * and which edge it hugs, so a change of direction reaches only cells built afterwards.
 */
using PosSmartDevices.Common;
using PosSmartDevices.PageModels;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    public class OrderEventViewCell : ViewCell
    {
        public OrderEventItemViewModel ViewModel;
        public OrderEventViewCell()
        {
            var grid = new Grid
            {


                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 100
            };

            // The row color comes from the item's BackgroundColor property.
            grid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");


            // The Auto column sizes to its content and the Star column takes the rest. In
            // left-to-right layout the title therefore sets its own width and the value gets what
            // remains.
            var column1 = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) };
            var column2 = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
            grid.ColumnDefinitions.Add(column1);
            grid.ColumnDefinitions.Add(column2);

      
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1) });



            var label1 = new Label()
            {
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                TextColor = ApplicationResourceDictionary.ListItemTextColor,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = Configuration.IsRtl() ? LayoutOptions.EndAndExpand: LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 0, 10, 0)

            };
            label1.SetBinding(Label.TextProperty, new Binding("Title"));

            // Tail truncation shortens long values with an ellipsis at the end instead of wrapping
            // them.
            var label2 = new Label()
            {
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = Configuration.IsRtl()?LayoutOptions.StartAndExpand: LayoutOptions.EndAndExpand,
                Margin = new Thickness(10, 0, 10, 0),
                LineBreakMode=LineBreakMode.TailTruncation

            };
            label2.SetBinding(Label.TextProperty, new Binding("Value"));





            // In right-to-left layout the value goes in the Auto column 0 and the title in the
            // Star column 1. Together with the flipped horizontal options above, this makes the
            // title hug the right edge and the value the left.
            if(Configuration.IsRtl()){
                grid.Children.Add(label2, 0, 0);
                grid.Children.Add(label1, 1, 0);
            } else {
                grid.Children.Add(label1, 0, 0);
                grid.Children.Add(label2, 1, 0);
            }


            var separator  = new Frame()
            {
                BackgroundColor = ApplicationResourceDictionary.ListViewSeparatorColor,
                HeightRequest = 1,
                HasShadow = false

            };

            // The separator fills the one-unit second row, and its span covers both columns.
            grid.Children.Add(separator, 0, 1);
            Grid.SetColumnSpan(separator,2);


            View = grid;
        }
    }
}
