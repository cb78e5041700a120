/*
 * An Entry that shows the numeric keyboard on iOS and the telephone keyboard elsewhere, and checks
 * input with DoubleValidationBehavior.
 */
using PosSmartDevices.Behaviors;
using Xamarin.Forms;

namespace PosSmartDevices.Controls
{
    internal class NumericEntry : Entry
    {
        public NumericEntry()
        {
            Keyboard = Device.RuntimePlatform == Device.iOS ? Keyboard.Numeric : Keyboard.Telephone;
            Behaviors.Add(new DoubleValidationBehavior());
        }
    }
}
