/*
 * Renders one list row with three bound header labels, an on/off switch and a small numeric entry
 * for a copy count. The switch and the entry bind two-way to IsUsed and
 * CopyPrintSettingHeaderCount on the row's binding context, so edits flow back to that object.
 * Every text change in the entry passes through OnEntryTextChanged. When that handler rejects a
 * value, it rewrites the entry's text, and the corrected text then travels back through the same
 * two-way binding.
 */
using System;
using PosSmartDevices.Extenstions;
using PosSmartDevices.PageModels.Printing;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    internal class LabelSwitchViewCell : ViewCell
    {
        public StationPrinterAdditionalCopyViewModel viewModel;
        private Label HeaderText1;
        private Label HeaderText2;
        private Label HeaderText3;
        private Switch IsUsed;
        private Entry CopyPrintSettingHeaderCount;
        public LabelSwitchViewCell()
        {
            // The outer grid has one star row and three star columns in ratio 8:1:1, so on a row
            // about 300 units wide the labels get about 240 units and the switch and entry about
            // 30 each.
            var grid = new Grid { Padding = new Thickness(2), HeightRequest = 60 };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The three labels sit in Auto-width columns of a nested grid placed in the wide outer
            // column, so each takes only the width its bound text needs.
            var leftGrid = new Grid { Padding = new Thickness(2), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.StartAndExpand };
            leftGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            leftGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            leftGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            HeaderText1 = new Label
            {
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                TextColor = ApplicationResourceDictionary.ListItemTextColor,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            HeaderText1.SetBinding(Label.TextProperty, "HeaderText1");
            leftGrid.Children.Add(HeaderText1, 0, 0);


            HeaderText2 = new Label
            {
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                TextColor = ApplicationResourceDictionary.ListItemTextColor,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            HeaderText2.SetBinding(Label.TextProperty, "HeaderText2");
            leftGrid.Children.Add(HeaderText2, 1, 0);


            HeaderText3 = new Label
            {
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                TextColor = ApplicationResourceDictionary.ListItemTextColor,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            HeaderText3.SetBinding(Label.TextProperty, "HeaderText3");
            leftGrid.Children.Add(HeaderText3, 2, 0);

            grid.Children.Add(leftGrid, 0, 0);

            IsUsed = new Switch { VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.EndAndExpand };
            // Two-way, so toggling the switch writes IsUsed back to the binding context.
            IsUsed.SetBinding(Switch.IsToggledProperty, "IsUsed", BindingMode.TwoWay);
            grid.Children.Add(IsUsed, 1, 0);

            CopyPrintSettingHeaderCount = new Entry
            {
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                FontSize = ApplicationResourceDictionary.LargeFontSize,
                TextColor = ApplicationResourceDictionary.DarkBlue,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            CopyPrintSettingHeaderCount.SetBinding(Entry.TextProperty, "CopyPrintSettingHeaderCount", BindingMode.TwoWay);
            // Subscribed after the binding is set up, so later changes to Text are checked here,
            // whether typed or pushed in when the binding context arrives.
            CopyPrintSettingHeaderCount.TextChanged += OnEntryTextChanged;
            grid.Children.Add(CopyPrintSettingHeaderCount, 2, 0);

            View = grid;
        }

        /// <summary>
        /// An event fired on entry text changed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Text changed event args.</param>
        public void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that the IsNumeric extension rejects is undone by restoring the previous value;
            // assigning Text raises TextChanged again, this time with the old value as the new
            // one.
            if (!e.NewTextValue.IsNumeric())
            {
                CopyPrintSettingHeaderCount.Text = e.OldTextValue;
            }
            else
            {
                // Inside this branch the IsNumeric test is already true, so the condition comes
                // down to non-empty text whose integer value lies in 1 to 10 inclusive. For
                // example "7" passes and is kept, while "0" or "15" fail and the entry is reset to
                // "1", which passes the same check on the next TextChanged.
                if (!e.NewTextValue.IsNumeric() || (!string.IsNullOrEmpty(e.NewTextValue) &&
                    Convert.ToInt32(e.NewTextValue) >= 1 && Convert.ToInt32(e.NewTextValue) <= 10))
                {
                    // The entry already holds this value, so assigning it leaves Text unchanged
                    // and raises no further TextChanged.
                    CopyPrintSettingHeaderCount.Text = e.NewTextValue;
                }
                else
                {
                    CopyPrintSettingHeaderCount.Text = "1";
                }
            }

        }
    }
}
