/*
 * A Syncfusion radio button that carries a Value of any type, which SFBindableRadioGroup compares
 * and reports. It also has SetDefaultTheme, which applies the application's font, alignment and
 * check colours.
 */
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using PosSmartDevices.Common;
using PosSmartDevices.Helper;
using PosSmartDevices.Utilities;

namespace PosSmartDevices.Controls.CustomControls.CustomRadioButton
{
    public class SFCustomRadioButton : SfRadioButton
    {
        #region Public Properties
        /// <summary>
        /// Compared by SFBindableRadioGroup after Convert.ChangeType to the type of the value it is
        /// looking for.
        /// </summary>
        public object Value { get; set; }
        #endregion
        #region Public Methods
        /// <summary>
        /// Sets the theme.
        /// </summary>
        public void SetDefaultTheme()
        {
            this.HorizontalTextAlignment = TextAlignment.Start;
            this.VerticalOptions = LayoutOptions.Center;
            this.HorizontalOptions = LayoutOptions.Start;

            this.FontSize = ApplicationResourceDictionary.MediumFontSize;
            this.FontFamily = ApplicationResourceDictionary.DefaultFont;
            this.TextColor = ApplicationResourceDictionary.LabelTextColor;

            // The checked colour depends on IsEnabled at call time and is not updated if IsEnabled
            // changes later, so call this after setting IsEnabled.
            if (this.IsEnabled) this.CheckedColor = ApplicationResourceDictionary.DarkBlue;
            else this.CheckedColor = ApplicationResourceDictionary.RadioButtonUnCheckedColor;

            this.UncheckedColor = ApplicationResourceDictionary.RadioButtonUnCheckedColor;
        }
        #endregion
    }
}
