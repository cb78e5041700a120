/*
 * Number-pad button styled from the "KeyboardNumbersButtonStyle" resource; it shows the key text
 * localized but builds its AutomationId from the raw text.
 */
using PosSmartDevices.Extenstions;
using System;
using Xamarin.Forms;

namespace PosSmartDevices.Controls
{
    internal class KeyboardNumbersButton : Button
    {
        public KeyboardNumbersButton(string text, EventHandler onClick)
        {
            Style = (Style)Application.Current.Resources["KeyboardNumbersButtonStyle"];
            Text = text.ToLocalizedString(false);
            Clicked += onClick;
            AutomationId = $"Button_KeyboardNumbersPad_{text}";
        }
    }
}
