/*
 * Checks that a numeric validation behavior on an Entry puts back the last accepted text when the
 * new text is not a number or is empty. Also checks that a string-to-bool converter treats blank
 * text as false.
 */
using PosSmartDevices.Behaviors;
using PosSmartDevices.ValueConverters;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class ValidationTests
    {
        [Fact]
        public void NumericEntryKeepsItsLastWholeNumber()
        {
            var entry = new Entry();
            entry.Behaviors.Add(new NumericValidationBehavior());
            entry.Text = "12";
            entry.Text = "12a";
            Assert.Equal("12", entry.Text);
            // Empty text is refused as well, so the entry keeps "12".
            entry.Text = "";
            Assert.Equal("12", entry.Text);
        }

        [Fact]
        public void EmptyNumericEntryRefusesALetter()
        {
            var entry = new Entry();
            entry.Behaviors.Add(new NumericValidationBehavior());
            // Were the old and new texts swapped back and forth without end, this stops the loop.
            int changes = 0;
            // The handler counts text changes and fails once the behavior has changed the text ten
            // times.
            entry.TextChanged += (s, e) => Assert.True(++changes < 10, "the entry keeps changing its text");
            entry.Text = "";
            entry.Text = "a";
            Assert.True(string.IsNullOrEmpty(entry.Text));
        }

        [Fact]
        public void BlankTextIsFalse()
        {
            var converter = new StringToBoolConverter();
            // Whitespace-only text converts to false, and any other text converts to true.
            Assert.Equal(false, converter.Convert("  ", typeof(bool), null, null));
            Assert.Equal(true, converter.Convert("x", typeof(bool), null, null));
        }
    }
}
