/*
 * Builds one list row for a payment method. The row is a single-row grid of seven columns, and
 * each column holds one label bound to a property of the row's binding context. Every label takes
 * its colour from the same TextColor property, and the grid's background follows BackgroundColor.
 * The two numeric columns, CurrencyItem.CurrencyVal and PaymentValue, are formatted by
 * ValueToPriceConverter. The change, refund and equivalent columns bind to text properties that
 * arrive already formatted, so the row shows them as they are.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    /// <summary>
    /// Payment method view cell.
    /// </summary>
    public class PaymentMethodViewCell : ViewCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates.PaymentMethodViewCell"/> class.
        /// </summary>
        public PaymentMethodViewCell()
        {
            // The font size is read once from the application resource dictionary, so all seven
            // labels share the same size.
            double fontSize = Utilities.ApplicationResourceDictionary.ListItemFontSize;

            var grid = new Grid()
            {
                HeightRequest = 70,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                ColumnSpacing = 5
            };
            // The row background follows the item's BackgroundColor property, so the item decides
            // the highlight colour, for example for a selected payment line.
            grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor", BindingMode.TwoWay));

            // The one star row fills the whole 70-unit height request, and every label is centred
            // vertically inside it.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
            // The first two columns are Auto, so they take the width of their content: the name
            // label requests 100 plus a 5-unit left margin, and the currency label requests 80.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            // The five star columns share whatever width is left, in equal parts. For example, a
            // 600-wide row minus about 185 for the Auto columns and six gaps of 5 (30) leaves 385,
            // or about 77 per column.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // WidthRequest together with NoWrap keeps a long payment method name on a single line
            // instead of making the row taller.
            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(5, 0, 0, 0),
                WidthRequest = 100,
                LineBreakMode = LineBreakMode.NoWrap
            };
            nameLabel.SetBinding(Label.TextProperty, "PaymentMethodName");
            nameLabel.SetBinding(Label.TextColorProperty, "TextColor");

            var currencyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 80,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // The dotted path reads Code from the nested CurrencyItem object of the bound item.
            currencyLabel.SetBinding(Label.TextProperty, "CurrencyItem.Code");
            currencyLabel.SetBinding(Label.TextColorProperty, "TextColor");

            var valueInCurrencyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // ValueToPriceConverter turns the numeric currency value into price text, and OneWay
            // means the label only displays the value.
            valueInCurrencyLabel.SetBinding(Label.TextProperty, new Binding("CurrencyItem.CurrencyVal", BindingMode.OneWay, new ValueConverters.ValueToPriceConverter()));
            valueInCurrencyLabel.SetBinding(Label.TextColorProperty, "TextColor");

            var sumLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // This uses the same price converter as the currency value, passed as a named argument
            // with the default binding mode.
            sumLabel.SetBinding(Label.TextProperty, "PaymentValue", converter: new ValueConverters.ValueToPriceConverter());
            sumLabel.SetBinding(Label.TextColorProperty, "TextColor");

            var expectedChangeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // The expected change is bound as text the item has already prepared, so no converter
            // is applied here.
            expectedChangeLabel.SetBinding(Label.TextProperty, "ExpectedChangetText");
            expectedChangeLabel.SetBinding(Label.TextColorProperty, "TextColor");

            var refundLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap
            };
            refundLabel.SetBinding(Label.TextProperty, "RefundtText");
            refundLabel.SetBinding(Label.TextColorProperty, "TextColor");

            var equivalentOfPaymentMethodLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap
            };
            equivalentOfPaymentMethodLabel.SetBinding(Label.TextProperty, "EquivalentText");
            equivalentOfPaymentMethodLabel.SetBinding(Label.TextColorProperty, "TextColor");

            // Column indexes follow the left-to-right order: name, currency code, value in
            // currency, payment sum, expected change, refund, equivalent. All seven labels sit in
            // row 0.
            grid.Children.Add(nameLabel, 0, 0);
            grid.Children.Add(currencyLabel, 1, 0);
            grid.Children.Add(valueInCurrencyLabel, 2, 0);
            grid.Children.Add(sumLabel, 3, 0);
            grid.Children.Add(expectedChangeLabel, 4, 0);
            grid.Children.Add(refundLabel, 5, 0);
            grid.Children.Add(equivalentOfPaymentMethodLabel, 6, 0);

            // Assigning View last hands the finished grid, with all its bindings, to the cell for
            // display.
            View = grid;
        }
    }
}
