/*
 * Builds the payment-method panel in code: a ScrollView wraps a white two-column Grid of twelve
 * rows. A header spanning both columns stacks an image, the ticket code and a caption. Below it
 * come caption/value rows, two numeric entries and Cancel/Ok buttons, each bound by path to the
 * BindingContext. AddToGrid places every row's views, so CurrencyDetailView must be created before
 * it is called.
 */
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    public partial class PaymentMethodView : ContentView
    {
        private Grid CurrencyDetailView;
        private CachedImage Image;
        private Label ticketCode;
        private NumericEntry paymentValueEntry;
        private Label expectedChangelbl;
        private Label Refundlbl;
        private NumericEntry currencyRateEntry;
        private Label customerBalanceLabel;
        private Entry verificationNumberEntry;
        private Button PaymentMethodOkButton;

        private static T GetResource<T>(string key)
        {
            // The cast throws if the resource holds another type.
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string text)
        {
            // A null service provider lets the markup extension resolve the localized text outside
            // XAML.
            return (string)((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null);
        }

        private static double LargeFontSize
        {
            get { return Device.GetNamedSize(NamedSize.Large, typeof(Label)); }
        }

        private static double MediumFontSize
        {
            get { return Device.GetNamedSize(NamedSize.Medium, typeof(Label)); }
        }

        /// <summary>
        /// Row, column and span are set before the view is added. The default span of 1 keeps the
        /// view in one column, and 2 stretches it across both.
        /// </summary>
        private void AddToGrid(View view, int row, int column, int columnSpan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetColumnSpan(view, columnSpan);
            CurrencyDetailView.Children.Add(view);
        }

        private void InitializeComponent()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var stackLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = GetResource<Color>("grayBackground")
            };

            CurrencyDetailView = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 1,
                ColumnSpacing = 1,
                BackgroundColor = Color.White
            };
            var rowHeights = new[]
            {
                GridLength.Auto, GridLength.Auto, new GridLength(60), GridLength.Auto,
                GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto,
                GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Star
            };
            foreach (var height in rowHeights)
            {
                CurrencyDetailView.RowDefinitions.Add(new RowDefinition { Height = height });
            }
            CurrencyDetailView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            CurrencyDetailView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Header with background image, ticket code and payment method caption
            var headerGrid = new Grid
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(0)
            };

            Image = new CachedImage
            {
                HeightRequest = 200,
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                DownsampleToViewSize = true,
                CacheType = CacheType.Memory,
                BitmapOptimizations = true,
                InputTransparent = false,
                BackgroundColor = Color.White,
                Aspect = Aspect.AspectFit
            };
            Image.SetBinding(CachedImage.SourceProperty, new Binding("BackgroundImageUrl", BindingMode.TwoWay));
            Grid.SetRow(Image, 0);
            Grid.SetColumn(Image, 0);
            headerGrid.Children.Add(Image);

            ticketCode = new Label
            {
                HeightRequest = 200,
                Margin = new Thickness(10),
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            ticketCode.SetBinding(Label.TextProperty, new Binding("CurrentTicket.Code", BindingMode.TwoWay));
            ticketCode.FontSize = LargeFontSize;
            Grid.SetRow(ticketCode, 0);
            Grid.SetColumn(ticketCode, 0);
            headerGrid.Children.Add(ticketCode);

            var captionBackground = new BoxView
            {
                HeightRequest = 50,
                Opacity = 0.4,
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(1)
            };
            Grid.SetRow(captionBackground, 0);
            Grid.SetColumn(captionBackground, 0);
            headerGrid.Children.Add(captionBackground);

            var paymentMethodLabel = new Label
            {
                TextColor = Color.White,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            paymentMethodLabel.SetBinding(Label.TextProperty, new Binding("PaymentMethodText", BindingMode.TwoWay));
            paymentMethodLabel.FontSize = LargeFontSize;
            paymentMethodLabel.LineBreakMode = LineBreakMode.NoWrap;
            Grid.SetRow(paymentMethodLabel, 0);
            Grid.SetColumn(paymentMethodLabel, 0);
            headerGrid.Children.Add(paymentMethodLabel);

            AddToGrid(headerGrid, 0, 0, 2);

            // Payment value
            paymentValueEntry = new NumericEntry
            {
                Margin = new Thickness(3),
                TextColor = Color.Black
            };
            paymentValueEntry.SetBinding(Entry.FontSizeProperty, new Binding("LabelFontSize"));
            paymentValueEntry.FontAttributes = FontAttributes.Bold;
            paymentValueEntry.HorizontalTextAlignment = TextAlignment.Center;
            paymentValueEntry.VerticalOptions = LayoutOptions.FillAndExpand;
            paymentValueEntry.Keyboard = Keyboard.Numeric;
            paymentValueEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            paymentValueEntry.SetBinding(Entry.TextProperty, new Binding("PaymentValueDecimal", BindingMode.TwoWay, GetResource<IValueConverter>("NullToZeroConverter")));
            paymentValueEntry.BackgroundColor = GetResource<Color>("grayBackground");
            AddToGrid(paymentValueEntry, 1, 0, 2);

            // Remain / expected change
            var remainLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0),
                Text = Translate("Remain"),
                TextColor = Color.Black,
                FontSize = MediumFontSize
            };
            AddToGrid(remainLabel, 2, 0);

            expectedChangelbl = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            expectedChangelbl.SetBinding(Label.TextProperty, new Binding("ExpectedChangetText", BindingMode.TwoWay));
            expectedChangelbl.TextColor = GetResource<Color>("darkBlue");
            expectedChangelbl.FontSize = MediumFontSize;
            expectedChangelbl.BackgroundColor = Color.Transparent;
            expectedChangelbl.LineBreakMode = LineBreakMode.NoWrap;
            var remainTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            remainTap.Tapped += OnRemainTapped;
            expectedChangelbl.GestureRecognizers.Add(remainTap);
            AddToGrid(expectedChangelbl, 2, 1);

            // Refund
            var refundCaptionLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0, 0, 0)
            };
            refundCaptionLabel.SetBinding(Label.TextProperty, new Binding("RefundLabelText", BindingMode.TwoWay));
            refundCaptionLabel.TextColor = Color.Black;
            refundCaptionLabel.FontSize = MediumFontSize;
            AddToGrid(refundCaptionLabel, 3, 0);

            Refundlbl = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Refundlbl.SetBinding(Label.TextProperty, new Binding("RefundtText", BindingMode.TwoWay));
            Refundlbl.TextColor = GetResource<Color>("darkBlue");
            Refundlbl.FontSize = MediumFontSize;
            Refundlbl.BackgroundColor = Color.Transparent;
            Refundlbl.LineBreakMode = LineBreakMode.NoWrap;
            var refundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            refundTap.Tapped += OnRefundTapped;
            Refundlbl.GestureRecognizers.Add(refundTap);
            AddToGrid(Refundlbl, 3, 1);

            // Currency value
            var currencyValueLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0),
                Text = Translate("CurrencyValue"),
                TextColor = Color.Black,
                FontSize = MediumFontSize
            };
            AddToGrid(currencyValueLabel, 4, 0);

            currencyRateEntry = new NumericEntry
            {
                WidthRequest = 100,
                BackgroundColor = GetResource<Color>("grayBackground"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Numeric
            };
            currencyRateEntry.SetBinding(Entry.TextProperty, new Binding("CurrencyValueText", BindingMode.TwoWay));
            currencyRateEntry.Completed += OnCurrencyValueEntryCompleted;
            currencyRateEntry.HorizontalTextAlignment = TextAlignment.End;
            currencyRateEntry.TextColor = Color.Black;
            AddToGrid(currencyRateEntry, 4, 1);

            // Equivalent
            var equivalentLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0, 0, 0),
                Text = Translate("Equivalent"),
                TextColor = Color.Black,
                FontSize = MediumFontSize
            };
            AddToGrid(equivalentLabel, 5, 0);

            var equivalentValueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            equivalentValueLabel.SetBinding(Label.TextProperty, new Binding("EquivalentText", BindingMode.TwoWay));
            equivalentValueLabel.HeightRequest = 60;
            equivalentValueLabel.HorizontalTextAlignment = TextAlignment.End;
            equivalentValueLabel.VerticalTextAlignment = TextAlignment.Center;
            equivalentValueLabel.LineBreakMode = LineBreakMode.NoWrap;
            equivalentValueLabel.FontSize = MediumFontSize;
            equivalentValueLabel.TextColor = Color.Black;
            AddToGrid(equivalentValueLabel, 5, 1);

            // Customer balance
            var customerBalanceCaptionLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0, 0, 0),
                Text = Translate("CustomerBalance"),
                TextColor = Color.Black,
                FontSize = MediumFontSize
            };
            AddToGrid(customerBalanceCaptionLabel, 6, 0);

            customerBalanceLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            customerBalanceLabel.SetBinding(Label.TextProperty, new Binding("CustomerBalanceText", BindingMode.TwoWay));
            customerBalanceLabel.HorizontalTextAlignment = TextAlignment.End;
            customerBalanceLabel.Margin = new Thickness(0, 0, 10, 0);
            customerBalanceLabel.FontSize = MediumFontSize;
            customerBalanceLabel.TextColor = Color.Black;
            AddToGrid(customerBalanceLabel, 6, 1);

            // Card verification number
            verificationNumberEntry = new Entry
            {
                WidthRequest = 400,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            verificationNumberEntry.SetBinding(Entry.TextProperty, new Binding("CheckNumberText", BindingMode.TwoWay));
            verificationNumberEntry.TextColor = Color.Black;
            verificationNumberEntry.Keyboard = Keyboard.Numeric;
            verificationNumberEntry.HorizontalTextAlignment = TextAlignment.Center;
            verificationNumberEntry.Placeholder = Translate("EnterBankCardVerificationNumber");
            verificationNumberEntry.BackgroundColor = GetResource<Color>("grayBackground");
            verificationNumberEntry.HeightRequest = 45;
            AddToGrid(verificationNumberEntry, 7, 0, 2);

            // Customer
            var customerCaptionLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0),
                Text = Translate("Customer"),
                TextColor = Color.Black,
                FontSize = MediumFontSize
            };
            AddToGrid(customerCaptionLabel, 8, 0);

            var customerNameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            customerNameLabel.SetBinding(Label.TextProperty, new Binding("CurrentTicket.CustomerNameText", BindingMode.TwoWay));
            customerNameLabel.HorizontalTextAlignment = TextAlignment.End;
            customerNameLabel.Margin = new Thickness(0, 0, 10, 0);
            customerNameLabel.FontSize = MediumFontSize;
            customerNameLabel.TextColor = Color.Black;
            AddToGrid(customerNameLabel, 8, 1);

            // Expire days count
            var expireDaysCountCaptionLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0),
                Text = Translate("ExpireDaysCount"),
                TextColor = Color.Black,
                FontSize = MediumFontSize
            };
            AddToGrid(expireDaysCountCaptionLabel, 9, 0);

            var expireDaysCountLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            expireDaysCountLabel.SetBinding(Label.TextProperty, new Binding("ExpireDaysCountText", BindingMode.TwoWay));
            expireDaysCountLabel.HorizontalTextAlignment = TextAlignment.End;
            expireDaysCountLabel.Margin = new Thickness(0, 0, 10, 0);
            expireDaysCountLabel.FontSize = MediumFontSize;
            expireDaysCountLabel.TextColor = Color.Black;
            AddToGrid(expireDaysCountLabel, 9, 1);

            // Expire date
            var expireDateCaptionLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0),
                Text = Translate("ExpireDate"),
                TextColor = Color.Black,
                FontSize = MediumFontSize
            };
            AddToGrid(expireDateCaptionLabel, 10, 0);

            var expireDateLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            expireDateLabel.SetBinding(Label.TextProperty, new Binding("ExpireDateText", BindingMode.TwoWay));
            expireDateLabel.HorizontalTextAlignment = TextAlignment.End;
            expireDateLabel.Margin = new Thickness(0, 0, 10, 0);
            expireDateLabel.FontSize = MediumFontSize;
            expireDateLabel.TextColor = Color.Black;
            AddToGrid(expireDateLabel, 10, 1);

            // Buttons
            var cancelButton = new Button
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 45,
                WidthRequest = 200,
                Margin = new Thickness(5, 5, 5, 13),
                Style = GetResource<Style>("darkBlueButtonStyle"),
                Text = Translate("Cancel")
            };
            cancelButton.SetBinding(Button.CommandProperty, new Binding("OnCancelCommand"));
            AddToGrid(cancelButton, 11, 0);

            PaymentMethodOkButton = new Button
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 45,
                WidthRequest = 200,
                Margin = new Thickness(5, 5, 5, 13)
            };
            PaymentMethodOkButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsOkButtonEnalbe"));
            PaymentMethodOkButton.Text = Translate("Ok");
            PaymentMethodOkButton.Style = GetResource<Style>("darkBlueButtonStyle");
            PaymentMethodOkButton.SetBinding(Button.CommandProperty, new Binding("OnDoneCommand"));
            AddToGrid(PaymentMethodOkButton, 11, 1);

            stackLayout.Children.Add(CurrencyDetailView);
            scrollView.Content = stackLayout;
            Content = scrollView;
        }
    }
}
