/*
 * Builds the formatted discount and addition texts of a ticket line. The class is registered with
 * the Xamarin.Forms DependencyService and is reachable only through ITextFormatter, since both
 * methods are explicit implementations.
 */
using PosSmartDevices.Extenstions;
using PosSmartDevices.Interfaces;
using PosSmartDevices.PageModels;
using PosSmartDevices.Resources;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Utilities.TextFormatter))]
namespace PosSmartDevices.Utilities
{
    public class TextFormatter : ITextFormatter
    {
        void ITextFormatter.UpdateDiscountText(TicketItemViewModel ticketItem)
        {
            var val = ticketItem.ValueToDiscount;
            // Computes the discount as a percentage of the line value, so 20 off a value of 200
            // gives 10. A zero value yields 0 instead of dividing by zero.
            var per = ticketItem.Value == 0 ? 0.0 : val / ticketItem.Value * 100;
            ticketItem.DiscountText = val == 0
                ? new FormattedString {Spans = {new Span {Text = AppResources.None}}}
                : ticketItem.DiscountType == 0
                    ? per.GetFormattedString(val, true)
                    : val.GetFormattedString(per);
        }

        void ITextFormatter.UpdateAdditionText(TicketItemViewModel ticketItem)
        {
            // per is the addition as a share of Value only when AdditionType is 0, so 10 on 200
            // gives 5; otherwise per is AdditionValue itself.
            var per = ticketItem.AdditionType == 0
                ? ticketItem.Value == 0
                    ? 0.0
                    : ticketItem.AdditionValue / ticketItem.Value * 100
                : ticketItem.AdditionValue;
            var val = ticketItem.AdditionType == Enum.DiscountType.Percentage
                ? ticketItem.AdditionValue * ticketItem.Value / 100
                : ticketItem.AdditionValue;
            ticketItem.AdditionText = ticketItem.AdditionValue == 0
                ? new FormattedString {Spans = {new Span {Text = AppResources.None}}}
                : ticketItem.AdditionType == 0
                    ? per.GetFormattedString(val, true)
                    : val.GetFormattedString(per);
        }
    }
}
