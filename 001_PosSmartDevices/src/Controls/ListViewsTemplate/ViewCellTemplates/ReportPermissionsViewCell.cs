/*
 * Builds a single-line list row that shows a menu entry name. A horizontal stack holds one label
 * whose text and colour come from MenuName and TextColor on the binding context, and the stack's
 * background comes from the item's BackgroundColor.
 */
using Xamarin.Forms;
using PosSmartDevices.PageModels;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    /// <summary>
    /// Reports view cell.
    /// </summary>
    public class ReportPermissionsViewCell : ViewCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates.ReportPermissionsViewCell"/> class.
        /// </summary>
        public ReportPermissionsViewCell()
        {
            string font = PosSmartDevices.Utilities.ApplicationResourceDictionary.DefaultFont;
            double fontSize = PosSmartDevices.Utilities.ApplicationResourceDictionary.ListItemFontSize;
            // The font family and size come from the shared resource dictionary, so this row
            // matches the other list templates.
            var nameLabel = new Label { FontFamily = font, FontSize = fontSize };
            nameLabel.VerticalOptions = LayoutOptions.Center;
            nameLabel.HorizontalOptions = LayoutOptions.Start;
            nameLabel.Margin = new Thickness(6);
            // NoWrap, together with the 6-unit margin on every side, keeps long menu names on one
            // line at a fixed row height.
            nameLabel.LineBreakMode = LineBreakMode.NoWrap;

            nameLabel.SetBinding(Label.TextColorProperty, new Binding("TextColor", BindingMode.Default));
            nameLabel.SetBinding(Label.TextProperty, new Binding("MenuName", BindingMode.Default));

            var layout = new StackLayout()
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal
            };
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            // White is the starting background. The binding set below replaces it with the item's
            // BackgroundColor once a binding context provides one.
            layout.BackgroundColor = Color.White;
            layout.Children.Add(nameLabel);

            layout.SetBinding(StackLayout.BackgroundColorProperty, new Binding("BackgroundColor", BindingMode.Default));

            View = layout;
        }
    }
}
