/*
 * Builds the row shown for one ticket in a list: a fixed-height grid whose labels bind by property
 * name to the item in the binding context, so any item exposing those names can fill it. The two
 * constructor flags fix the layout once, at construction: localticket adds two columns for item
 * count and note, and isOpenTicket picks which type text the first label shows. A one-unit second
 * row holds a separator line under the content.
 */
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    public class OpenedTicketViewCell : ViewCell
    {
      

        /// <summary>
        /// Both flags are read only here, so changing them afterwards has no effect and a list
        /// showing both layouts needs a cell built for each. With the defaults the cell has four
        /// columns and shows the open-ticket type text.
        /// </summary>
        public OpenedTicketViewCell(bool localticket=false,bool isOpenTicket=true)
        {

            string FontFamily     = ApplicationResourceDictionary.DefaultFont;
            double fontsize       = ApplicationResourceDictionary.ListItemFontSize;
            Color  ListItemTextColor = ApplicationResourceDictionary.ListItemTextColor;


            var grid = new Grid()
            {
                HeightRequest = 60,
                Padding = new Thickness(4),
            };

            // The first row takes whatever height is left after the second one, which is fixed at
            // one unit and carries only the separator.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1) });

            // Star widths share the width left for columns in proportion to their weights: the
            // four weights sum to 7.9, so the customer column gets 3/7.9, about 38 percent, and
            // the first and last columns about 19 percent each.
            var column1 = new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) };
            var column2 = new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) };
            var column3 = new ColumnDefinition() { Width = new GridLength(1.9, GridUnitType.Star) };
            var column4 = new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) };



            grid.ColumnDefinitions.Add(column1);
            grid.ColumnDefinitions.Add(column2);
            grid.ColumnDefinitions.Add(column3);
            grid.ColumnDefinitions.Add(column4);
        

            // The extra columns are added with the 3-star one first, so column index 4 is 3 stars
            // and index 5 is 2 stars, and the labels placed at those indices below depend on this
            // order. The weight total becomes 12.9, which narrows the four base columns, for
            // example the customer column to about 23 percent.
            if (localticket)
            {
                var column5 = new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) };
                var column6 = new ColumnDefinition() {  Width = new GridLength(3, GridUnitType.Star) };
                grid.ColumnDefinitions.Add(column6);
                grid.ColumnDefinitions.Add(column5);

            }

            // The row color comes from the item's BackgroundColor property, so the item rather
            // than the cell decides it.
            grid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");



            // Type text and ticket number sit side by side in one horizontal stack so that both
            // share the first grid column.
            var vsstack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
            };

            var label1 = new Label
            {
                FontFamily = FontFamily,
                FontSize = fontsize,
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = 3,

            };
            // The bound color replaces the gray set above once the item supplies
            // SecondaryTextColor. The same binding is repeated on every label except the date
            // label.
            label1.SetBinding(Label.TextColorProperty, new Binding("SecondaryTextColor"));

            // Open tickets show the abbreviated type text and closed ones the closed-type text,
            // both taken from the item.
            if (isOpenTicket)
                label1.SetBinding(Label.TextProperty, new Binding("TicketTypeAbbText"));
            else

                label1.SetBinding(Label.TextProperty, new Binding("TicketTypeClosedText"));


            var label2 = new Label
            {


                FontFamily = FontFamily,
                FontSize = fontsize,
                TextColor = ListItemTextColor,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };

            label2.SetBinding(Label.TextProperty, new Binding("TicketNumberText"));
            label2.SetBinding(Label.TextColorProperty, new Binding("SecondaryTextColor"));



            vsstack.Children.Add(label1);
            vsstack.Children.Add(label2);


            var label3 = new Label
            {

                FontFamily = FontFamily,
                FontSize = fontsize,
                TextColor = ListItemTextColor,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,

            };

            label3.SetBinding(Label.TextProperty, new Binding("CustomerNameText"));
            label3.SetBinding(Label.TextColorProperty, new Binding("SecondaryTextColor"));



            var label4 = new Label()
            {

                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = FontFamily,
                FontSize = fontsize,
                TextColor = Color.Gray,

            };

            // With no color binding, the open date keeps its fixed gray whatever the item holds.
            label4.SetBinding(Label.TextProperty, new Binding("OpenDateText"));



            var label5 = new Label
            {
                HorizontalOptions = LayoutOptions.End,

                VerticalOptions = LayoutOptions.Center,
                FontFamily = FontFamily,
                FontSize = fontsize,
                TextColor =ListItemTextColor,
            };

            label5.SetBinding(Label.TextProperty, new Binding("NetText"));
            label5.SetBinding(Label.TextColorProperty, new Binding("SecondaryTextColor"));




            // Grid.Children.Add takes the column before the row, so these four fill row 0 from
            // left to right: number stack, customer, date, net.
            grid.Children.Add(vsstack, 0, 0);
            grid.Children.Add(label3, 1, 0);
            grid.Children.Add(label4, 2, 0);
            grid.Children.Add(label5, 3, 0);

          

            // These labels go into columns 4 and 5, which exist only when localticket added them
            // above.
            if (localticket) {

                var label6 = new Label
                {
                    FontFamily = FontFamily,
                    FontSize = fontsize,
                    TextColor = ListItemTextColor,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                label6.SetBinding(Label.TextProperty, new Binding("Note"));
                label6.SetBinding(Label.TextColorProperty, new Binding("SecondaryTextColor"));

                var label7 = new Label()
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = FontFamily,
                    FontSize = fontsize,
                    TextColor = ListItemTextColor
                };
                label7.SetBinding(Label.TextProperty, new Binding("TicketItemsCount"));
                label7.SetBinding(Label.TextColorProperty, new Binding("SecondaryTextColor"));


                // Because of the order in which the columns were added, the item count lands in
                // the 3-star column and the note in the 2-star one.
                grid.Children.Add(label7, 4, 0);
                grid.Children.Add(label6, 5, 0);
            }



            // A one-unit Frame without shadow, filled with the separator color, draws the dividing
            // line under the row.
            var fr = new Frame()
            {

                BackgroundColor = ApplicationResourceDictionary.ListViewSeparatorColor,
                HeightRequest = 1,
                HasShadow = false

            };

            // The line goes in the one-unit second row, and the span of 4 covers the four base
            // columns.
            grid.Children.Add(fr, 0, 1);
            Grid.SetColumnSpan(fr, 4);



            // The grid becomes the cell's content, and its bindings resolve against the binding
            // context the list sets for each item.
            View = grid;

        }
    }
}
