/*
 * Groups sale tickets by year and month for an expandable list. SaleForExchangeTicketGroup carries
 * the raw tickets of one period. SearchResultViewModel is the matching header: it shows the period
 * as text and an arrow icon that follows its Expanded state.
 */
using PosSmartDevices.Extenstions;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.PageModels.Base;
using System;

namespace PosSmartDevices.PageModels.ExchangeFromSaleViewModels
{
    public class Period
    {
        public int Year { get; set; }
        public int Month { get; set; }
    }

    public class SaleForExchangeTicketGroup
    {
        public Period Period { get; set; }

        public System.Collections.Generic.List<Models.TicketModel> DetailsList { get; set; }
    }

    public class SearchResultViewModel : ExpandableGroupHeaderBase<TicketViewModel>
    {
        private Period _period;

        public SearchResultViewModel(bool expanded = true)
        {
            Expanded = expanded;
        }

        public Period Period
        {
            get => _period;
            set => SetProperty(ref _period, value);
        }

        /// <summary>
        /// Computed on each read from the current Period. Month 3 gives the current culture's full
        /// name for March, then a space, then the year passed through ToLocalizedString.
        /// </summary>
        public string PeriodDateText => GetPeriodText(Period.Month, Period.Year);

        public Xamarin.Forms.ImageSource StateIcon => Expanded ? ImageResourceExtension.GetImageSource("DropDownArrow.png") : ImageResourceExtension.GetImageSource("collaspeArrow.png");

        public string GetPeriodText(int month, int year)
        {
            // Day 1 is a fixed placeholder, because only the month and year are formatted. A month
            // outside 1 to 12 makes the DateTime constructor throw.
            var dateTime = new DateTime(year, month, 1);
            return dateTime.ToString("MMMM") + " " + dateTime.Year.ToString().ToLocalizedString();
        }
    }
}
