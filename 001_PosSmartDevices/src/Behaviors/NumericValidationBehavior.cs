/*
 * Limits an Entry to text that Int32.TryParse accepts, putting back the previous text when an edit
 * breaks that.
 */
using System;
using Xamarin.Forms;

namespace PosSmartDevices.Behaviors
{
    public class NumericValidationBehavior : Behavior<Entry>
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
            int result;
            bool isValid = Int32.TryParse(args.NewTextValue, out result);
            // Reverts only when the new text fails to parse and the old text was empty or parsed.
            // For example, typing "a" after "12" restores "12".
            if (!isValid && (string.IsNullOrEmpty(args.OldTextValue) ? !string.IsNullOrEmpty(args.NewTextValue) : Int32.TryParse(args.OldTextValue, out result)))
                ((Entry)sender).Text = args.OldTextValue;
        }
    }
}
