/*
 * Builds a list row for one currency's opening cash: a grid of two equal columns with the currency
 * name at the start and the amount, formatted by ValueToPriceConverter, at the end. Both labels
 * take their text and their color from the item in the binding context.
 */
using Xamarin.Forms;
using PosSmartDevices.Utilities;
using PosSmartDevices.ValueConverters;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    public class OpeningCashCurrencyViewCell : ViewCell
    {
        public OpeningCashCurrencyViewCell()
        {
            Color grayBorder = ApplicationResourceDictionary.GrayBorder;
            string FontFamily = ApplicationResourceDictionary.DefaultFont;
          
            double listItemFontSize = ApplicationResourceDictionary.ListItemFontSize;
            double MediumFontSize = ApplicationResourceDictionary.MediumFontSize;


            // The 10-unit side margins and column spacing keep the name and the amount away from
            // the edges and from each other, and the fixed 60 height sets the row height.
            var grid = new Grid
            {
                HeightRequest = 60,
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                ColumnSpacing = 10
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Two 1-star columns split the width left after spacing equally, so a long name cannot
            // widen its column into the amount's.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // NoWrap keeps the name on one line inside the fixed-height row.
            var CurrencyLabel = new Label
            { 
                FontSize = listItemFontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand ,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment=TextAlignment.Start,
                Margin=new Thickness(0,0,0,0),
                LineBreakMode=LineBreakMode.NoWrap
            };

            // The path CurrenceyName has to match the item's property spelling exactly, or the
            // label stays empty.
            CurrencyLabel.SetBinding(Label.TextProperty,new Binding("CurrenceyName",mode:BindingMode.TwoWay));
            // The item's TextColor replaces the black set in the initializer.
            CurrencyLabel.SetBinding(Label.TextColorProperty, "TextColor");


            var CashMoney = new Label
            {
               
                FontSize = listItemFontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment=TextAlignment.End,
                LineBreakMode=LineBreakMode.NoWrap
            };

            // The converter turns the raw OpeningCash value into price text before the label shows
            // it, and OneWay makes the label follow the item without writing back.
            CashMoney.SetBinding(Label.TextProperty, new Binding("OpeningCash", mode: BindingMode.OneWay, converter: new ValueToPriceConverter()));
            CashMoney.SetBinding(Label.TextColorProperty, "TextColor");

            grid.Children.Add(CurrencyLabel, 0,0);
            grid.Children.Add(CashMoney, 1, 0);


            View = grid;

        }
    }
}
