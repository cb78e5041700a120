/*
 * Styles a segmented control with a fixed size, transparent fill and white selected text, and ties
 * its border, font and selection indicator colors to IsEnabled: dark blue from
 * ApplicationResourceDictionary when enabled, dark gray when disabled. The constructor applies
 * these colors once, and OnPropertyChanged reapplies them each time IsEnabled changes.
 */
using PosSmartDevices.Utilities;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.CustomControls
{
    /// <summary>
    /// Custom SfSegmentControl control
    /// </summary>
    public class CustomSfSegmentControl : SfSegmentedControl
    {
        /// <summary>
        /// Gets the segmentColor
        /// </summary>
        private Color segmentColor => this.IsEnabled ? ApplicationResourceDictionary.DarkBlue : Color.DarkGray;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomSfSegmentControl"/> class.
        /// </summary>
        public CustomSfSegmentControl()
        {
            this.SelectionTextColor = Color.White;
            this.WidthRequest = 200;
            this.HeightRequest = 50;
            this.Color = Color.Transparent;
            // segmentColor is computed on every read, so these three assignments take whatever
            // IsEnabled holds at construction.
            this.BorderColor = this.segmentColor;
            this.FontColor = this.segmentColor;
            this.BorderThickness = 2;
            this.BackgroundColor = Color.Transparent;
            this.FontSize = 14;
            this.SelectionIndicatorSettings = new SelectionIndicatorSettings
            {
                Color = this.segmentColor
            };
        }

        /// <summary>
        /// The OnPropertyChanged
        /// </summary>
        /// <param name="propertyName">The propertyName<see cref="string"/></param>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // The literal must match the IsEnabled property name exactly, or disabling the control
            // would leave it in its enabled colors.
            if (propertyName == "IsEnabled")
            {
                this.BorderColor = this.segmentColor;
                this.FontColor = this.segmentColor;
                // The indicator settings are replaced with a new instance carrying the recomputed
                // color.
                this.SelectionIndicatorSettings = new SelectionIndicatorSettings
                {
                    Color = this.segmentColor
                };
            }
        }
    }
}
