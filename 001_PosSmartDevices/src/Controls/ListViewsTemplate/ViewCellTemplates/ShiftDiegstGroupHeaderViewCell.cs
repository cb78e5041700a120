/*
 * Builds the group header row of a shift digest list: a tappable state icon, the group's note, its
 * transaction count and total, then one amount per currency in a nested grid. The fixed part is
 * built once in the constructor and binds to properties of the group. The currency part is cleared
 * and rebuilt on every change of binding context, because the number of currencies can differ
 * between groups. A tap on the icon is passed to the bound ShiftDiegstGroup through
 * RaiseOnHeaderTapped, so the cell keeps no tap state of its own.
 */
using PosSmartDevices.Extenstions;
using PosSmartDevices.PageModels;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    public class ShiftDiegstGroupHeaderViewCell : ViewCell
    {
        /// <summary>
        /// Holds the per-currency amount labels. It lives as long as the cell, so each new context
        /// clears and refills only this grid rather than the whole row.
        /// </summary>
        private readonly Grid gridView = new Grid
        {
            ColumnSpacing = 10
        };

        public ShiftDiegstGroupHeaderViewCell()
        {
            var shadeColor = ApplicationResourceDictionary.GrayBorder;
            var appFont = ApplicationResourceDictionary.DefaultFont;
            var itemFontSize = ApplicationResourceDictionary.ListItemFontSize;
            var itemHeaderFontSize = ApplicationResourceDictionary.MediumFontSize;

            var mainView = new Grid { HeightRequest = 60, Margin = new Thickness(5), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, ColumnSpacing = 10 };
            mainView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The first four columns are fixed at 24, 346, 80 and 80 units, so the icon, note,
            // count and total line up from header to header. The star column after them takes the
            // remaining width for the currency grid.
            mainView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24, GridUnitType.Absolute) });
            mainView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(346, GridUnitType.Absolute) });
            mainView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });
            mainView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });
            mainView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The background comes from the group's own BackgroundColor property, so each header
            // can be shaded differently.
            mainView.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor", BindingMode.Default);

            #region Items
            //icon
            var imageIcon = new FancyImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 24,
                TappedCommand = new Command(OnHeaderTapped),
            };
            // Only the icon reacts to taps, through its TappedCommand. The picture itself is
            // chosen by the group through StateIcon.
            imageIcon.SetBinding(Image.SourceProperty, "StateIcon", BindingMode.Default);

            //number
            var lblNumber = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0),
                LineBreakMode = LineBreakMode.NoWrap,
            };
            // Despite its variable name, this label shows the group's Note. It shares
            // SumGroupTextColor and SumGroupFontAttributes with the other header labels, so the
            // group sets the color and weight of the whole row.
            lblNumber.SetBinding(Label.TextProperty, "Note", BindingMode.TwoWay);
            lblNumber.SetBinding(Label.TextColorProperty, "SumGroupTextColor", BindingMode.TwoWay);
            lblNumber.SetBinding(Label.FontAttributesProperty, "SumGroupFontAttributes", BindingMode.TwoWay);

            //TransactionCountText
            var lblTransactionCountText = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
            };
            lblTransactionCountText.SetBinding(Label.TextProperty, "TransactionsCountText", BindingMode.TwoWay);
            lblTransactionCountText.SetBinding(Label.TextColorProperty, "SumGroupTextColor", BindingMode.TwoWay);
            lblTransactionCountText.SetBinding(Label.FontAttributesProperty, "SumGroupFontAttributes", BindingMode.TwoWay);

            //SumTransactionTotalText
            var lblSumTransactionTotalText = new Label
            {
                FontSize = itemFontSize,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap,
            };
            lblSumTransactionTotalText.SetBinding(Label.TextProperty, "SumTransactionTotalText", BindingMode.TwoWay);
            lblSumTransactionTotalText.SetBinding(Label.TextColorProperty, "SumGroupTextColor", BindingMode.TwoWay);
            lblSumTransactionTotalText.SetBinding(Label.FontAttributesProperty, "SumGroupFontAttributes", BindingMode.TwoWay);


            #endregion

            #region Actions

            mainView.Children.Add(imageIcon, 0, 0);
            mainView.Children.Add(lblNumber, 1, 0);
            mainView.Children.Add(lblTransactionCountText, 2, 0);
            mainView.Children.Add(lblSumTransactionTotalText, 3, 0);
            mainView.Children.Add(gridView, 4, 0);

            #endregion

            View = mainView;
        }

        /// <summary>
        /// Runs each time a context is assigned, including when the list reuses this cell. Columns
        /// and labels from the previous context are cleared first, then rebuilt for the bound
        /// group's currencies. Any other context type is skipped.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            gridView.Children.Clear();
            gridView.ColumnDefinitions.Clear();

            if (!(BindingContext is ShiftDiegstGroup parentGroup)) return;

            int k = 0;

            // A null ListOfCurrency makes the foreach throw NullReferenceException. An empty list
            // leaves the grid with no columns and no labels.
            foreach (var currencyValue in parentGroup.ListOfCurrency)
            {
                // Every currency column gets the same 1.6 star weight, so together they split the
                // width equally; with four currencies, each takes a quarter.
                var cd = new ColumnDefinition
                {
                    Width = new GridLength(1.6, GridUnitType.Star),
                };

                // The text is set once from AmountValue.ToPrice() rather than bound. A later
                // change to an amount therefore shows only after the cell receives a context
                // again.
                var lblCurrencyValue = new Label
                {
                    FontSize = ApplicationResourceDictionary.ListItemFontSize,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Text = currencyValue.AmountValue.ToPrice()
                };

                // These bindings resolve against the group, which each label inherits as its
                // context once it is added to the cell's view tree. This gives the amounts the
                // same color and weight as the header labels.
                lblCurrencyValue.SetBinding(Label.TextColorProperty, "SumGroupTextColor", BindingMode.TwoWay);
                lblCurrencyValue.SetBinding(Label.FontAttributesProperty, "SumGroupFontAttributes", BindingMode.TwoWay);


                gridView.ColumnDefinitions.Add(cd);
                // The column index is the number of labels already added plus k, and k stays 0. So
                // the first currency goes to column 0, the second to column 1, and so on. With
                // three currencies, the labels fill the three columns just defined.
                gridView.Children.Add(lblCurrencyValue, gridView.Children.Count + k, 0);

            }
        }



        /// <summary>
        /// Clears the sender's selection so that the tapped row stays unhighlighted. A sender that
        /// is not a ListView makes the cast throw.
        /// </summary>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
                return; // has been set to null, do not 'process' tapped event
            ((ListView)sender).SelectedItem = null;

        }

        /// <summary>
        /// Runs from the icon's command. If the context is not a ShiftDiegstGroup, the tap is
        /// ignored.
        /// </summary>
        private void OnHeaderTapped(object obj)
        {
            if (!(BindingContext is ShiftDiegstGroup model)) return;
            model.RaiseOnHeaderTapped();
        }



    }


}
