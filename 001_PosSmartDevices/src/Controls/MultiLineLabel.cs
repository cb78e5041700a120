/*
 * Adds a bindable integer Lines property that defaults to 1 and binds one way; nothing in this
 * class applies it to the text.
 */
using Xamarin.Forms;

namespace PosSmartDevices.Controls
{
    public class MultiLineLabel : Label
    {
        public static readonly BindableProperty LinesProperty =
            BindableProperty.Create("Lines", typeof(int), typeof(MultiLineLabel), 1, BindingMode.OneWay);

        public int Lines
        {
            get => (int)GetValue(LinesProperty);
            set => SetValue(LinesProperty, value);
        }
    }
}
