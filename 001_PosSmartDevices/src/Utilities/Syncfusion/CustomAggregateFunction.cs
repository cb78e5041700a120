/*
 * Supplies a custom aggregate for a Syncfusion data grid. The returned delegate receives the grid
 * rows and, when the aggregated property is named StdDev, stores the text built from the tickets'
 * OpenDate values in StdDev.
 */
using PosSmartDevices.PageModels;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PosSmartDevices.Utilities.Syncfusion
{
    class CustomAggregate
    {
        public string StdDev { get; set; }

        public CustomAggregate()
        {

        }

        public Action<IEnumerable, string, PropertyInfo> CalculateAggregateFunc()
        {
            return (items, property, pd) =>
            {
                var ticketViewModels = items as IEnumerable<TicketViewModel>;

                if (pd.Name == "StdDev")
                {
                    StdDev = ticketViewModels.StdDev(q => q.OpenDate);
                }
            };
        }
    }

    public static class LinqExtensions
    {
        /// <summary>
        /// Groups values by the selector and joins the selected values of the first group with ",
        /// ". For example, values A, A, B give "A, A", and an empty sequence gives an empty string.
        /// </summary>
        public static string StdDev<T>(this IEnumerable<T> values, Func<T, DateTime?> selector)
        {
            var ss = values.GroupBy(selector);
            return string.Join(", ", ss.FirstOrDefault()?.Select(selector) ?? Enumerable.Empty<DateTime?>());
        }
    }
}
