/*
 * Builds one selectable list row for a delivery area. A 100-high grid shows the bound area name
 * next to a checkbox, with a full-width separator line below them. The checkbox's checked state is
 * two-way bound to IsSelected, and its caption shows OrderCount. Everything is read from the
 * cell's BindingContext, and the label and checkbox swap columns when Configuration.IsRtl() is
 * true.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using PosSmartDevices.Common;
using PosSmartDevices.PageModels;
using PosSmartDevices.Utilities;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    public class DeliveryOrderAreaViewCell : ViewCell
    {
        public DeliveryAreaItemViewModel ViewModel;
        public DeliveryOrderAreaViewCell()
        {
            var mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 100
            };
            // Each item supplies its own row color through BackgroundColor, so rows can be
            // highlighted one by one.
            mainGrid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("BackgroundColor", BindingMode.Default));

            // Column 0 takes only the width its content needs and column 1 takes the rest, so the
            // view placed first gets a tight column.
            var columnDefinition1 = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) };
            var columnDefinition2 = new ColumnDefinition { Width = GridLength.Star };
            mainGrid.ColumnDefinitions.Add(columnDefinition1);
            mainGrid.ColumnDefinitions.Add(columnDefinition2);
            // Row 0 gets whatever is left of the 100 requested height after the fixed 1-unit row
            // 1, which holds only the separator.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });


            Label areaLabel = new Label
            {
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                TextColor = ApplicationResourceDictionary.ListItemTextColor,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = Configuration.IsRtl() ? LayoutOptions.EndAndExpand : LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 5, 10, 0)
            };
            areaLabel.SetBinding(Label.TextProperty,
                new Binding("Area", BindingMode.Default));

            var deliveryAreaCheckBox = new SfCheckBox()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                CheckedColor = ApplicationResourceDictionary.DarkBlue,
                UncheckedColor = Color.Black,
                CornerRadius = 4,
                Margin = new Thickness(10, 5, 0, 0),
                WidthRequest = 28
            };
            // TwoWay mode makes a tap on the checkbox write the new state back to the item's
            // IsSelected.
            deliveryAreaCheckBox.SetBinding(SfCheckBox.IsCheckedProperty,
               new Binding("IsSelected", BindingMode.TwoWay));
            deliveryAreaCheckBox.SetBinding(SfCheckBox.TextProperty,
                new Binding("OrderCount", BindingMode.Default));

            var separateLine = new Frame
            {
                BackgroundColor = ApplicationResourceDictionary.ListViewSeparatorColor,
                HeightRequest = 1,
                HasShadow = false
            };

            // In RTL the checkbox goes into the auto column 0 and the label into the star column
            // 1; otherwise the label takes column 0.
            if (Configuration.IsRtl())
            {
                mainGrid.Children.Add(deliveryAreaCheckBox, 0, 0);
                mainGrid.Children.Add(areaLabel, 1, 0);
            }
            else
            {
                mainGrid.Children.Add(areaLabel, 0, 0);
                mainGrid.Children.Add(deliveryAreaCheckBox, 1, 0);
            }
            mainGrid.Children.Add(separateLine, 0, 1);
            // The separator spans both columns, so it runs the full row width whichever order the
            // top row uses.
            Grid.SetColumnSpan(separateLine, 2);
            View = mainGrid;
        }
    }
}
