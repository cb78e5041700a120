/*
 * Holds one currency's identifier, name and opening cash amount for a shift opening; the name and
 * amount are written through the base class's SetProperty.
 */
using System;
using PosSmartDevices.Controls;

namespace PosSmartDevices.PageModels
{
    public class ShiftOpeningCashCurrency : ViewCellViewModel
    {
        public Guid CurrenceyGUID { get; set; }

        private string _currenceyName;
        public string CurrenceyName
        {
            get => _currenceyName;
            set => SetProperty(ref _currenceyName, value);
        }

        private double _openingCash;
        public double OpeningCash
        {
            get => _openingCash;
            set => SetProperty(ref _openingCash, value);
        }
    }
}
