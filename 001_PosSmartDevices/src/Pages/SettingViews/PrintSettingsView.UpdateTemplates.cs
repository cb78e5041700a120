/*
 * Builds the data templates for a print settings list. One template makes a full-width row with a
 * centered icon on a resource-colored background, covered by a transparent tap layer. The other
 * makes a label-and-switch cell. Colors are looked up in the view's own resources first, then in
 * the application's.
 */
namespace PosSmartDevices.Pages.SettingViews
{
    using FFImageLoading.Forms;
    using PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates;
    using PosSmartDevices.MarkupExtensions;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    public partial class PrintSettingsView : ContentView
    {

        private DataTemplate CreateUpdatePrinterTemplate()
        {
            // The factory runs each time the template is applied, so every row gets its own grid,
            // image and tap subscription.
            return new DataTemplate(() =>
            {
                var printerGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                printerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var iconGrid = new Grid
                {
                    BackgroundColor = GetResourceColor("whiteBackground"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, -4, 0, -4)
                };
                Grid.SetColumn(iconGrid, 0);

                var icon = new CachedImage
                {
                    Source = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = "TicketNoteIcon.png" }).ProvideValue(null),
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                iconGrid.Children.Add(icon);

                // Added after the icon, so it sits on top and takes taps anywhere in the icon
                // area.
                var tapArea = new BoxView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    BackgroundColor = Color.Transparent
                };
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += OnUpdatePrinterTapped;
                tapArea.GestureRecognizers.Add(tapGesture);
                iconGrid.Children.Add(tapArea);

                printerGrid.Children.Add(iconGrid);
                return printerGrid;
            });
        }

        private DataTemplate CreateLabelSwitchTemplate()
        {
            return new DataTemplate(() => new LabelSwitchViewCell());
        }

        private Color GetResourceColor(string key)
        {
            object value;
            // For the same key, a view-level resource wins over an application-level one. A
            // non-Color value under the key makes the cast throw.
            if (Resources.TryGetValue(key, out value))
                return (Color)value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return (Color)value;
            // Reached when neither dictionary has the key, or when there is no current application
            // and the view lacks the key.
            return Color.Default;
        }

    }
}
