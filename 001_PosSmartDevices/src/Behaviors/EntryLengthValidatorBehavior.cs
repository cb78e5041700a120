/*
 * Caps how many non-dot characters an Entry holds at MaxLength. When the cap is exceeded, the text
 * is cut, characters are overwritten with '9' and a "+" is appended to mark the value as over the
 * limit.
 */
using PosSmartDevices.Extenstions;
using Xamarin.Forms;

namespace PosSmartDevices.Behaviors
{
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Counted in characters other than '.', so "12.5" counts as 3.
        /// </summary>
        public int MaxLength { get; set; }
        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;

            var count = 0;
            var isDecimal = false;
            var DecimalIndex = 0;
            if (entry.Text != null)
            {
                for (int i = 0; i < entry.Text.Length; i++)
                {
                    if (entry.Text[i] != '.')
                        count++;
                    else
                        isDecimal = true;
                }

                var text = entry.Text;
                // Passes MaxLength - 1 to Truncate, leaving one place for the "+" appended below.
                if (count > MaxLength)
                {
                    text = text.Truncate(MaxLength - 1);
                   

                    System.Text.StringBuilder strBuilder = new System.Text.StringBuilder(text);
                    count = text.Length;
                    if (!isDecimal)
                    {

                        for (int i = 0; i < text.Length; i++)
                        {
                            // StringBuilder.Replace swaps every occurrence of that character, so a
                            // cut "12" becomes "99" and the entry shows "99+".
                            strBuilder.Replace(text[i], '9');
                        }
                    }
                    else
                    {
                        count = 0;
                        for (int j = 0; j < text.Length; j++)
                        {
                            if (text[j] == '.')
                                DecimalIndex = j;
                            else
                                count++;
                        }

                        // Starts after the last '.' found above. Replace works on every occurrence
                        // in the builder, so a matching character changes wherever it appears.
                        for (int i = DecimalIndex + 1; i < text.Length; i++)
                        {
                            strBuilder.Replace(text[i], '9');
                        }
                    }

                    text = strBuilder.ToString();
                    // Assigning Text raises TextChanged again, so this handler runs once more on
                    // the capped value.
                    entry.Text = text + "+";
                }
            }
        }
    }
}
