/*
 * Builds a list row for one serial number. A label shows SerialNumber.SN, and the right column
 * holds both a minus image and a circular checkbox in the same cell. The visibility of each is
 * bound to its own item property, DeleteSerialNumberVisible and CheckBoxVisible. Taps on the image
 * and changes to the checkbox are not handled here. They are passed on to the
 * SerialNumberItemViewModel in the binding context through RaiseOnSerialNumberDeleted and
 * RaiseOnCheckBoxChanged, and if the context is of another type, nothing is raised.
 */
using System;
using PosSmartDevices.Controls.CustomControls.CustomCheckBox;
using PosSmartDevices.Helper;
using PosSmartDevices.PageModels;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates
{
    /// <summary>
    /// Serial number view cell.
    /// </summary>
    public class SerialNumberViewCell : ViewCell
    {
        /// <summary>
        /// The view model.
        /// </summary>
        public SerialNumberItemViewModel ViewModel;
        /// <summary>
        /// The label is kept in a field so that OnSerialNumberDeleted can read the serial number
        /// text currently on screen.
        /// </summary>
        readonly Label serialNumberLabel;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates.SerialNumberViewCell"/> class.
        /// </summary>
        public SerialNumberViewCell()
        {
            var grid = new Grid()
            {
                Padding = new Thickness(2),
                HeightRequest = 60
            };

            // The columns split the width 3 to 1. For example, 400 units of width give about 300
            // to the serial number and 100 to the action column, before spacing.
            var colDef1 = new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) };
            var colDef2 = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
            var row1 = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
            // This one-unit Absolute row holds only the separator line under the content row.
            var row2 = new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) };

            grid.ColumnDefinitions.Add(colDef1);
            grid.ColumnDefinitions.Add(colDef2);
            grid.RowDefinitions.Add(row1);
            grid.RowDefinitions.Add(row2);

            serialNumberLabel = new Label
            {
                FontFamily = Utilities.ApplicationResourceDictionary.DefaultFont,
                FontSize = Utilities.ApplicationResourceDictionary.ListItemFontSize,
                TextColor = Utilities.ApplicationResourceDictionary.ListItemTextColor,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // The nested path reads SN from the item's SerialNumber object.
            serialNumberLabel.SetBinding(Label.TextProperty, new Binding("SerialNumber.SN", BindingMode.TwoWay));
            serialNumberLabel.SetBinding(Label.TextColorProperty, "TextColor");

            var deleteImage = new Image
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5),
                WidthRequest = 24,
                HeightRequest = 24,
                Source = MarkupExtensions.ImageResourceExtension.GetImageSource("Minus.png")
            };

            // Image has no click event of its own, so a tap recognizer supplies the delete action.
            TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += OnSerialNumberDeleted;
            deleteImage.GestureRecognizers.Add(gestureRecognizer);
            // The item decides through DeleteSerialNumberVisible whether the delete control is
            // shown.
            deleteImage.SetBinding(Image.IsVisibleProperty, "DeleteSerialNumberVisible");

            var circularCheckbox = new CircularCheck
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(5),
                WidthRequest = 30,
                HeightRequest = 30
            };

            // Changes to the checkbox go through OnCheckChanged, which passes them to the item
            // instead of handling them in the cell.
            circularCheckbox.CheckedChanged += OnCheckChanged;
            circularCheckbox.SetBinding(CircularCheck.IsVisibleProperty, "CheckBoxVisible");
            circularCheckbox.SetBinding(CircularCheck.CheckedProperty, "Checked");
            // CanCheck lets the item turn off user interaction while the checkbox stays visible.
            circularCheckbox.SetBinding(CircularCheck.IsEnabledProperty, "CanCheck");

            grid.Children.Add(serialNumberLabel, 0, 0);
            // The image and the checkbox share cell (1,0). Their bound IsVisible values decide
            // which of them is seen in the action column.
            grid.Children.Add(deleteImage, 1, 0);
            grid.Children.Add(circularCheckbox, 1, 0);

            Frame separatorFrame = new Frame();
            separatorFrame.BackgroundColor = Utilities.ApplicationResourceDictionary.ListViewSeparatorColor;
            separatorFrame.HeightRequest = 1;
            separatorFrame.HasShadow = false;
            grid.Children.Add(separatorFrame, 0, 1);
            Grid.SetColumnSpan(separatorFrame, 2);

            View = grid;
        }

        /// <summary>
        /// The current BindingContext is read at the moment the event fires, so a reused cell
        /// passes the change to the item it shows now. Any other context type makes the call a
        /// no-op.
        /// </summary>
        void OnCheckChanged(object sender, Helper.EventArgs<bool> e)
        {
            var viewModel = BindingContext as SerialNumberItemViewModel;
            viewModel?.RaiseOnCheckBoxChanged(sender, e);
        }

        void OnSerialNumberDeleted(object sender, EventArgs e)
        {
            // The tap sender is expected to be the delete image, and any other sender ends the
            // handler without raising anything.
            var deleteImage = sender as Image;
            if (deleteImage == null)
                return;

            // The item is taken from the image's BindingContext, which the image inherits from the
            // cell.
            var viewModel = deleteImage.BindingContext as SerialNumberItemViewModel;
            // The handler passes the label's displayed text, the bound SN value, rather than the
            // item object itself.
            viewModel?.RaiseOnSerialNumberDeleted(serialNumberLabel.Text);
        }
    }
}
