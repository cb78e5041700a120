/*
 * Builds the print settings screen's views and list templates in code. One is a horizontal row
 * pairing a bound printer name with a right-arrow image. Another is a text cell showing a
 * printer's name and address. The last is a delete cell whose transparent overlay sends taps to
 * OnDeletePrinterTapped. Each template builds new views for every list item, and their bindings
 * resolve against that item's binding context.
 */
using FFImageLoading.Forms;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace PosSmartDevices.Pages.SettingViews
{
    public partial class PrintSettingsView : ContentView
    {
        /// <summary>
        /// Static, so it reads no instance state. It returns the row as object, and its binding
        /// resolves against whatever binding context the row later inherits.
        /// </summary>
        private static object CreatePrinterNameView()
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            var nameLabel = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                HeightRequest = 60,
                Margin = new Thickness(10)
            };
            // The binding targets FormattedText, not Text, so the context's PrinterName is read as
            // formatted text rather than a plain string.
            nameLabel.SetBinding(Label.FormattedTextProperty, "PrinterName");

            var arrowImage = new Image
            {
                Source = ImageResourceExtension.GetImageSource("RightArrow.png"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 30,
                HeightRequest = 30
            };

            layout.Children.Add(nameLabel);
            layout.Children.Add(arrowImage);
            return layout;
        }

        private DataTemplate CreatePrinterCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new TextCell();
                // Name fills the main text line and Address fills the smaller detail line beneath
                // it.
                cell.SetBinding(TextCell.TextProperty, new Binding("Name"));
                cell.SetBinding(TextCell.DetailProperty, new Binding("Address"));
                return cell;
            });
        }

        private DataTemplate CreateDeletePrinterTemplate()
        {
            return new DataTemplate(() =>
            {
                var outerGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                outerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                object background;
                // The key is looked up in this view's own resources first, then in the application
                // resources. The application indexer throws if the key is absent there too, and
                // the cast below requires the value to be a Color.
                if (Resources == null || !Resources.TryGetValue("whiteBackground", out background))
                {
                    background = Application.Current.Resources["whiteBackground"];
                }

                var innerGrid = new Grid
                {
                    BackgroundColor = (Color)background,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, -4, 0, -4)
                };
                Grid.SetColumn(innerGrid, 0);

                var deleteImage = new CachedImage
                {
                    Source = ImageResourceExtension.GetImageSource("deleteIcon.png"),
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(8)
                };
                innerGrid.Children.Add(deleteImage);

                // Added after the image in the same grid cell, this box sits on top of the icon.
                // Taps anywhere in the cell therefore reach the recognizer, not only taps on the
                // icon itself.
                var tapArea = new BoxView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    BackgroundColor = Color.Transparent
                };
                var tapGestureRecognizer = new TapGestureRecognizer();
                // Every created cell attaches its own recognizer, and the handler receives the
                // tapped box as sender, carrying the cell's bound item.
                tapGestureRecognizer.Tapped += OnDeletePrinterTapped;
                tapArea.GestureRecognizers.Add(tapGestureRecognizer);
                innerGrid.Children.Add(tapArea);

                outerGrid.Children.Add(innerGrid);
                return outerGrid;
            });
        }
    }
}
