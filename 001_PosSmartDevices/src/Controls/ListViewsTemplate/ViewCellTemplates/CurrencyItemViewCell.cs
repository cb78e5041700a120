/*
 * Builds one row of a per-currency cash summary whose columns depend on the current user. When the
 * user holds the PreviewCalcMoney permission, the row shows expected cash and the difference;
 * otherwise those two columns are left out entirely. The grid's column definitions and the label
 * placement each check that permission through InMemoryDataRepository, and both must keep the same
 * order so every label lands in a column of the right width. Every label takes both its text and
 * its color from the bound item, and the amount labels pass their values through
 * ValueToPriceConverter before display.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.ValueConverters;
using Xamarin.Forms;
using static PosSmartDevices.Utilities.ApplicationResourceDictionary;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    public class CurrencyItemViewCell : ViewCell
    {
        public CurrencyItemViewCell()
        {
            Color grayBorder = GrayBorder;
            string fontFamily = DefaultFont;
            double fontSize = ListItemFontSize;
            double mediumFontSize = MediumFontSize;

            Grid grid = new Grid
            {
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ColumnSpacing = 3
            };
            // The background comes from the bound item's BackgroundColor, so the item itself
            // decides how its row is highlighted; the labels likewise bind TextColor, which
            // replaces the Black set in their initializers once the context supplies a value.
            grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));


            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); //0
            // The index comments describe the full layout. Without the permission the optional
            // columns are absent and later ones shift left, leaving 130, 150 and three star
            // columns (five in all instead of seven).
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(130, GridUnitType.Absolute) });//0
            // Evaluated for each cell as the list creates it, reading whichever user is current at
            // that moment.
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.
                IsHasPermission(EmployeePermissionType.PreviewCalcMoney))
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(130, GridUnitType.Absolute) }); //1
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150, GridUnitType.Absolute) });//2
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); //3
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.IsHasPermission(EmployeePermissionType.PreviewCalcMoney))
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); //4
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); //5
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); //6

            var labelCurrencyName = new Label
            {
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.NoWrap
            };
            labelCurrencyName.SetBinding(Label.TextProperty, "CurrencyName", BindingMode.TwoWay);
            labelCurrencyName.SetBinding(Label.TextColorProperty, "TextColor", BindingMode.Default);

            var labelExpectedCash = new Label
            {
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap

            };
            // ExpectedCash is the only label placed in the first optional column, so it must stay
            // inside the same permission test that added the 130-unit column for it.
            labelExpectedCash.SetBinding(Label.TextProperty, "ExpectedCash", BindingMode.OneWay, new ValueToPriceConverter());
            labelExpectedCash.SetBinding(Label.TextColorProperty, "TextColor", BindingMode.Default);

            var labelExchangecAverage = new Label
            {
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap

            };
            labelExchangecAverage.SetBinding(Label.TextProperty, "ExchangeAverage", BindingMode.OneWay, new ValueToPriceConverter());
            labelExchangecAverage.SetBinding(Label.TextColorProperty, "TextColor", BindingMode.Default);

            var labelCountedCash = new Label
            {
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap
            };
            labelCountedCash.SetBinding(Label.TextProperty, "CountedCash", BindingMode.OneWay, new ValueToPriceConverter());
            labelCountedCash.SetBinding(Label.TextColorProperty, "TextColor", BindingMode.Default);

            var labelDifference = new Label
            {
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap
            };
            labelDifference.SetBinding(Label.TextProperty, "Difference", BindingMode.OneWay, new ValueToPriceConverter());
            labelDifference.SetBinding(Label.TextColorProperty, "TextColor", BindingMode.Default);

            var labelFloatCash = new Label
            {
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap
            };
            labelFloatCash.SetBinding(Label.TextProperty, "FloatCash", BindingMode.OneWay, new ValueToPriceConverter());
            labelFloatCash.SetBinding(Label.TextColorProperty, "TextColor", BindingMode.Default);

            var labelWithdrawnCash = new Label
            {
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap
            };
            labelWithdrawnCash.SetBinding(Label.TextProperty, "WithdrawnCash", BindingMode.OneWay, new ValueToPriceConverter());
            labelWithdrawnCash.SetBinding(Label.TextColorProperty, "TextColor", BindingMode.Default);

            // i tracks the next free column, and the pre-increment advances it only when a label
            // is actually added, so skipped labels leave no gaps. With the permission: name 0,
            // expected 1, exchange average 2, counted 3, difference 4, float 5, withdrawn 6.
            // Without it: name 0, exchange average 1 in the 150-unit column, counted 2, float 3,
            // withdrawn 4.
            int i = 0;
            grid.Children.Add(labelCurrencyName, i, 0);
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.
                IsHasPermission(EmployeePermissionType.PreviewCalcMoney))
                grid.Children.Add(labelExpectedCash, ++i, 0);
            grid.Children.Add(labelExchangecAverage, ++i, 0);
            grid.Children.Add(labelCountedCash, ++i, 0);
            // Difference shares the permission test that added the extra star column, keeping the
            // label count equal to the column count.
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.IsHasPermission(EmployeePermissionType.PreviewCalcMoney))
                grid.Children.Add(labelDifference, ++i, 0);
            grid.Children.Add(labelFloatCash, ++i, 0);
            grid.Children.Add(labelWithdrawnCash, ++i, 0);

            // Assigning View last hands the finished grid to the cell, so each row built from this
            // template gets its own grid and labels.
            this.View = grid;
        }
    }
}
