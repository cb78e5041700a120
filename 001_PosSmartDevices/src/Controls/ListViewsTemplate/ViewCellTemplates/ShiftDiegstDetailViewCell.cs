/*
 * Lays out one row of a shift digest table as a fixed horizontal grid of eight bound labels,
 * followed by a nested grid of per-currency amounts. The constructor builds the fixed labels once,
 * and each binds its text, color and visibility to properties of the row's item. The nested grid
 * is a field so that OnBindingContextChanged can rebuild it for every item the cell receives. It
 * gets one column per entry in the item's ListOfCurrency, showing currency codes on header rows
 * and formatted amounts on other rows.
 */
using System.Collections.Generic;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    public class ShiftDiegstDetailViewCell : ViewCell
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Clearing both children and column definitions first keeps the currency columns
            // matched to the current item; without it, a cell that receives a new item would
            // append its columns after the previous item's.
            gridView.Children.Clear();
            gridView.ColumnDefinitions.Clear();
            // Any other binding context, including null, leaves the currency grid empty after the
            // clear above.
            var bindItem = BindingContext as ShiftDiegstDetailItem;
            if (bindItem != null)
            {
                foreach (ShiftDiegstCurrency currencyItem in bindItem.ListOfCurrency)
                {
                    var col = new ColumnDefinition
                    {
                        Width = new GridLength(1.54, GridUnitType.Auto),
                    };
                    var amountLabel = new Label
                    {
                        FontSize = ApplicationResourceDictionary.ListItemFontSize,
                        TextColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.End,
                        LineBreakMode = LineBreakMode.NoWrap,
                        WidthRequest = 120,
                        Text = bindItem.IsHeader ? currencyItem.CurrencyCode : currencyItem.AmountValue.ToPrice()
                    };
                    // Bindings set after the initializer take over from the literal Black color,
                    // and they resolve against the item the label inherits from the cell.
                    amountLabel.SetBinding(Label.TextColorProperty, "HeaderTextColor");
                    amountLabel.SetBinding(Label.IsVisibleProperty, "IsCurrenciesVisible");
                    gridView.ColumnDefinitions.Add(col);
                    // Children.Count before the add equals the index of the current currency,
                    // because the grid was cleared, so with three currencies the labels land in
                    // columns 0, 1 and 2, matching the three column definitions just added.
                    gridView.Children.Add(amountLabel, gridView.Children.Count, 0);
                }
            }
        }

        private readonly List<CurrencyItem> currencies = InMemoryDataRepository.GetInMemoryDataRepository().Currencies;
        /// <summary>
        /// Field initializers run before the constructor body, so the grid already exists when the
        /// constructor places it in the last column of the row.
        /// </summary>
        private Grid gridView = new Grid
        {
            ColumnSpacing = 3,
        };

        public ShiftDiegstDetailViewCell()
        {
            #region FontName
            var grayBorder = ApplicationResourceDictionary.GrayBorder;
            var fontName = ApplicationResourceDictionary.DefaultFont;
            var itemFontSize = ApplicationResourceDictionary.ListItemFontSize;
            var buttonFontSize = ApplicationResourceDictionary.MediumFontSize;
            #endregion


            #region Content Grid
            // Nine Auto columns hold, in order, the number, open date, close date, amount,
            // customer, expiry date, coupon code and partial amount labels, then the currency
            // grid; the Children.Add calls below must keep the same indexes.
            var mainGrid = new Grid
            {
                HeightRequest = 75,
                Margin = new Thickness(15),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                ColumnSpacing = 10,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star),
                    },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Auto),
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Auto),
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Auto),
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Auto),
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Auto),
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Auto),
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Auto),
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Auto),
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Auto),
                    },
                },
            };
            #endregion

            #region Labels
            // Each label has a fixed WidthRequest so its Auto column takes the same width in every
            // row whatever the text length, which keeps header and data rows aligned.
            var numberLabel = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 90,
                LineBreakMode = LineBreakMode.NoWrap,
            };
            // All labels bind TextColor to HeaderTextColor, so the item alone decides whether a
            // row is drawn in header or data colors.
            numberLabel.SetBinding(Label.TextProperty, "NumberText");
            numberLabel.SetBinding(Label.TextColorProperty, "HeaderTextColor");

            var openDateLabel = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                WidthRequest = 180,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
            };
            openDateLabel.SetBinding(Label.TextProperty, "OpenDateText");
            openDateLabel.SetBinding(Label.TextColorProperty, "HeaderTextColor");

            var closeDateLabel = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                WidthRequest = 180,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
            };
            closeDateLabel.SetBinding(Label.TextProperty, "CloseDateText");
            closeDateLabel.SetBinding(Label.TextColorProperty, "HeaderTextColor");

            var amountLabel = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                WidthRequest = 120,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap,
            };
            amountLabel.SetBinding(Label.TextProperty, "AmountText");
            amountLabel.SetBinding(Label.TextColorProperty, "HeaderTextColor");
            amountLabel.SetBinding(Label.IsVisibleProperty, "HeaderTextColor");

            var customerLabel = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                WidthRequest = 250,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
            };
            customerLabel.SetBinding(Label.TextProperty, "CustomerName");
            customerLabel.SetBinding(Label.TextColorProperty, "HeaderTextColor");
            // The customer column is shown only when the item's CustomerVisible is true.
            customerLabel.SetBinding(Label.IsVisibleProperty, "CustomerVisible");

            var expireAtLabel = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                WidthRequest = 180,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
            };
            expireAtLabel.SetBinding(Label.TextProperty, "CouponExpireDateText");
            expireAtLabel.SetBinding(Label.TextColorProperty, "HeaderTextColor");
            // The expiry date and coupon code labels share the IsReturnCoupon flag, so they appear
            // and disappear together.
            expireAtLabel.SetBinding(Label.IsVisibleProperty, "IsReturnCoupon");

            var couponCodeLabel = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                WidthRequest = 150,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
            };
            couponCodeLabel.SetBinding(Label.TextProperty, "CouponCodeText");
            couponCodeLabel.SetBinding(Label.TextColorProperty, "HeaderTextColor");
            couponCodeLabel.SetBinding(Label.IsVisibleProperty, "IsReturnCoupon");

            var partialAmountLabel = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap,
            };
            partialAmountLabel.SetBinding(Label.TextProperty, "PartialAmountText");
            partialAmountLabel.SetBinding(Label.TextColorProperty, "HeaderTextColor");
            // The partial amount has its own visibility flag, separate from the coupon fields.
            partialAmountLabel.SetBinding(Label.IsVisibleProperty, "IsPartialAmountVisible");
            #endregion

            mainGrid.Children.Add(numberLabel, 0, 0);
            mainGrid.Children.Add(openDateLabel, 1, 0);
            mainGrid.Children.Add(closeDateLabel, 2, 0);
            mainGrid.Children.Add(amountLabel, 3, 0);
            mainGrid.Children.Add(customerLabel, 4, 0);
            mainGrid.Children.Add(expireAtLabel, 5, 0);
            mainGrid.Children.Add(couponCodeLabel, 6, 0);
            mainGrid.Children.Add(partialAmountLabel, 7, 0);
            // The currency grid goes into the last column, so its variable number of amount
            // columns extends the row to the right after the fixed fields.
            mainGrid.Children.Add(gridView, 8, 0);
            // Assigning View makes the whole grid the cell's content, and the cell's binding
            // context flows from here to every label.
            View = mainGrid;
        }

        /// <summary>
        /// Clears the list's selection after a tap so the tapped row does not stay highlighted;
        /// sender is cast directly, so a sender that is not a ListView throws InvalidCastException.
        /// </summary>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A null event argument returns before the cast, leaving the selection as it was.
            if (e == null)
                return;

            var listView = (ListView)sender;
            listView.SelectedItem = null;
        }
    }
}
