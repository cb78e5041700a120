/*
 * Keeps an Entry's text convertible to a double and free of commas. It does this by handling
 * TextChanged while attached and putting back the previous text after a bad edit.
 */
using PosSmartDevices.Extenstions;
using System;
using Xamarin.Forms;

namespace PosSmartDevices.Behaviors
{
    public class DoubleValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            base.OnDetachingFrom(entry);
            entry.TextChanged -= OnEntryTextChanged;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // Null, empty or a lone "-" pass unchecked, so the field can be cleared or a negative
            // number begun.
            if ((args.NewTextValue == null) || (args.NewTextValue.Length == 1 && args.NewTextValue == "-") || args.NewTextValue.Length == 0)
                return;

            // A comma is rejected even when the conversion check accepts the text.
            if (!(args.NewTextValue.CanConvertToDouble()) || args.NewTextValue.Contains(","))
            {
                ((Entry)sender).Text = string.IsNullOrEmpty(args.NewTextValue) ? string.Empty : args.OldTextValue;
                return;
            }
        }
    }
}
