/*
 * Builds a list row that shows one external operation from a shift digest as six single-line
 * labels in one grid row. Each label reads its text from a property of the row's binding context.
 * All six take their color from the same HeaderTextColor property, so the context sets the whole
 * row's color in one place. The grid is built once in the constructor and becomes the cell's view.
 * A later change of context only refreshes the bindings.
 */
using PosSmartDevices.Extenstions;
using PosSmartDevices.PageModels;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    public class ShiftDiegstExternalOperationsDetailViewCell : ViewCell
    {
        public ShiftDiegstExternalOperationsDetailViewCell()
        {
            var shadeColor = ApplicationResourceDictionary.GrayBorder;
            var appFont = ApplicationResourceDictionary.DefaultFont;
            var itemFontSize = ApplicationResourceDictionary.ListItemFontSize;
            var itemHeaderFontSize = ApplicationResourceDictionary.MediumFontSize;

            // The fixed 75-unit height plus the 10-unit margin above and below gives the row an
            // outer height of 95 units.
            var mainView = new Grid { HeightRequest = 75, Margin = new Thickness(10), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, ColumnSpacing = 5 };
            mainView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The fourth column is a fixed 120 units wide and holds the partial amount, and the
            // five star columns share what is left equally. Example: in 745 units of width, this
            // column takes 120 and the five 5-unit gaps take 25, which leaves 600, so each star
            // column gets 120.
            mainView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120, GridUnitType.Absolute) });
            mainView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            //number
            var lblNumber = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0),
                WidthRequest = 100,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // The black set above shows only until HeaderTextColor supplies a value. The same
            // color property is bound on every label, so the whole row changes color together.
            lblNumber.SetBinding(Label.TextProperty, "NumberText", BindingMode.TwoWay);
            lblNumber.SetBinding(Label.TextColorProperty, "HeaderTextColor", BindingMode.TwoWay);

            //externalTransactionType
            var lblExternalTransactionType = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                WidthRequest = 200
            };
            lblExternalTransactionType.SetBinding(Label.TextProperty, "ExternalTransactionTypeText", BindingMode.TwoWay);
            lblExternalTransactionType.SetBinding(Label.TextColorProperty, "HeaderTextColor", BindingMode.TwoWay);

            //openDate
            var lblOpenDate = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                WidthRequest = 180
            };
            lblOpenDate.SetBinding(Label.TextProperty, "OpenDateText", BindingMode.TwoWay);
            lblOpenDate.SetBinding(Label.TextColorProperty, "HeaderTextColor", BindingMode.TwoWay);

            //PartialAmount
            var lblPartialAmount = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap,
                WidthRequest = 120
            };
            // The amount is end-aligned so that figures line up on their right edge, down the
            // list, inside the fixed 120-unit column.
            lblPartialAmount.SetBinding(Label.TextProperty, "PartialAmountText", BindingMode.TwoWay);
            lblPartialAmount.SetBinding(Label.TextColorProperty, "HeaderTextColor", BindingMode.TwoWay);

            //currencyName
            var lblCurrencyName = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                WidthRequest = 120
            };
            // Unlike the other labels, which bind to a ...Text property, the currency name binds
            // to the CurrencyName property itself.
            lblCurrencyName.SetBinding(Label.TextProperty, "CurrencyName", BindingMode.TwoWay);
            lblCurrencyName.SetBinding(Label.TextColorProperty, "HeaderTextColor", BindingMode.TwoWay);

            //currencyValue
            var lblCurrencyValue = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                WidthRequest = 120
            };
            lblCurrencyValue.SetBinding(Label.TextProperty, "CurrencyValueText", BindingMode.TwoWay);
            lblCurrencyValue.SetBinding(Label.TextColorProperty, "HeaderTextColor", BindingMode.TwoWay);

            #region Actions
            // Column indexes 0 to 5 match the six column definitions one to one. Any label added,
            // removed or moved here must be matched in the definitions above.
            mainView.Children.Add(lblNumber, 0, 0);
            mainView.Children.Add(lblExternalTransactionType, 1, 0);
            mainView.Children.Add(lblOpenDate, 2, 0);
            mainView.Children.Add(lblPartialAmount, 3, 0);
            mainView.Children.Add(lblCurrencyName, 4, 0);
            mainView.Children.Add(lblCurrencyValue, 5, 0);

            #endregion

            // The grid becomes the cell's content once, here in the constructor. From then on, the
            // bindings on its labels follow whatever context the list gives the cell.
            View = mainView;
        }




        /// <summary>
        /// Clears the sender's selection so that a tapped row is not left highlighted. A null
        /// argument returns before anything is touched. A sender that is not a ListView makes the
        /// cast throw InvalidCastException.
        /// </summary>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
                return; // has been set to null, do not 'process' tapped event
            ((ListView)sender).SelectedItem = null;

        }


    }


}
