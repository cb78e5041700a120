/*
 * Plain data for one option of SFBindableRadioGroup: the value it stands for, one or two captions
 * and its enabled flag.
 */
namespace PosSmartDevices.Controls.CustomControls.CustomRadioButton
{
    public class RadioGroupItemSource
    {
        public object Value { get; set; }
        public string Text1 { get; set; }
        /// <summary>
        /// A null or empty Text2 leaves out the second label and its column.
        /// </summary>
        public string Text2 { get; set; }
        public bool IsEnabled { get; set; }
    }
}
