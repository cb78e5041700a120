/*
 * Builds a settings-menu row for a list: one non-wrapping label is placed inside a horizontal
 * stack. The label's text and color, and the row's background, come from bindings to each row's
 * item.
 */
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    internal class SettingsViewCell : ViewCell
    {
        public SettingsViewCell()
        {
            #region Label Component
            var fontName = ApplicationResourceDictionary.DefaultFont;
            var buttonFontSize = ApplicationResourceDictionary.MediumFontSize;

            var labelView = new Label
            {
                FontFamily = fontName,
                FontSize = buttonFontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(6),
                LineBreakMode=LineBreakMode.NoWrap
            };
            // Binding paths are strings resolved against each row's item at runtime, so renaming
            // TextColor or MenuName on the model leaves the label unbound without a compile error.
            labelView.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
            labelView.SetBinding(Label.TextProperty, new Binding("MenuName"));
            #endregion

            #region Content Layout
            var contentLayout = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Children =
                {
                    labelView
                }
            };
            // This binding replaces the White given in the initializer with the item's
            // BackgroundColor, so rows can be tinted individually.
            contentLayout.SetBinding(StackLayout.BackgroundColorProperty, "BackgroundColor");
            #endregion

            View = contentLayout;
        }
    }
}
