/*
 * Turns an Image into a tappable circular check box, showing one of four images picked by the
 * enabled and checked states. A tap flips Checked through its CLR setter, which stores the value
 * in the bindable property and raises CheckedChanged only when the value really changes. The
 * property's changed callback then swaps the image. IsEnabled changes come in through the
 * PropertyChanged event instead, and they dim the control and re-pick the image.
 */
using PosSmartDevices.Helper;
using PosSmartDevices.MarkupExtensions;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.CustomControls.CustomCheckBox
{
    /// <summary>
    /// A control that can be used as a circular check box.
    /// </summary>
    public class CircularCheck : Image
    {
        #region Constants
        /// <summary>
        /// File names of the four state images, chosen in GetImageSource by the pair (enabled,
        /// checked).
        /// </summary>
        private static string UnCheckedImage = "BlueCheckMark_Empty_Enabled.png";
        private static string CheckedImage = "BlueCheckMark_Checked_Enabled.png";
        private static string UnCheckedImageDisabled = "BlueCheckMark_Empty_Disabled.png";
        private static string CheckedImageDisabled = "BlueCheckMark_Checked_Disabled.png";
        #endregion
        public CircularCheck()
        {
            // Matches the default Checked value of false, shown as enabled.
            this.Source = ImageResourceExtension.GetImageSource(UnCheckedImage);

            var imageTapGesture = new TapGestureRecognizer();

            imageTapGesture.Tapped += this.ImageTapGestureOnTapped;
            this.GestureRecognizers.Add(imageTapGesture);

            // IsEnabled changes never reach the Checked callback, so they are watched here to keep
            // opacity and image current.
            this.PropertyChanged += this.OnPropertyChanged;

        }

        private void ImageTapGestureOnTapped(object sender, System.EventArgs eventArgs)
        {
            // A disabled control ignores taps and keeps its state.
            if (this.IsEnabled)
            {
                this.Checked = !this.Checked;
            }
        }

        public event System.EventHandler<EventArgs<bool>> CheckedChanged;
        /// <summary>
        /// Binds TwoWay by default, so a tap writes back to the bound source, and every stored
        /// change runs OnCheckedPropertyChanged.
        /// </summary>
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create("Checked", typeof(bool), typeof(CircularCheck), false, BindingMode.TwoWay, null, OnCheckedPropertyChanged);

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set
            {
                // Skipping equal values keeps CheckedChanged from firing on no-ops, and makes the
                // reassignment in OnCheckedPropertyChanged a no-op.
                if (this.Checked != value)
                {
                    this.SetValue(CheckedProperty, value);
                    this.CheckedChanged?.Invoke(this, value);
                }
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e?.PropertyName == IsEnabledProperty?.PropertyName)
            {
                // A disabled control is drawn at half opacity, and the image switches to its
                // disabled variant.
                this.Opacity = IsEnabled ? 1 : .5;
                Source = GetImageSource(IsEnabled, Checked);
            }
        }

        private static void OnCheckedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is CircularCheck circularCheck)
            {
                // By now GetValue already returns newValue, so this setter call finds no
                // difference and does not raise CheckedChanged; a change made through a binding
                // updates the image but raises no event.
                circularCheck.Checked = (newValue as bool?).GetValueOrDefault();
                circularCheck.Source = GetImageSource(circularCheck.IsEnabled, (newValue as bool?).GetValueOrDefault());
            }
        }

        /// <summary>
        /// Example: isEnabled false and isChecked true gives CheckedImageDisabled; isEnabled true
        /// and isChecked false gives UnCheckedImage.
        /// </summary>
        private static ImageSource GetImageSource(bool isEnabled, bool isChecked)
        {
            if (isChecked)
                return ImageResourceExtension.GetImageSource(isEnabled ? CheckedImage : CheckedImageDisabled);
            else
                return ImageResourceExtension.GetImageSource(isEnabled ? UnCheckedImage : UnCheckedImageDisabled);
        }
    }
}
