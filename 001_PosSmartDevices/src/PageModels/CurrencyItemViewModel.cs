/*
 * Holds one currency's cash-count line: counted, expected and float cash, with WithdrawnCash and
 * Difference derived from them. The FloatCash and CountedCash setters keep the float within the
 * counted amount. When the current POS card has no central account GUID, the float is forced to
 * equal the counted cash, so nothing is withdrawn.
 */
using PosSmartDevices.Controls;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using Newtonsoft.Json;
using SQLite;
using System;
using PosSmartDevices.Extenstions;

namespace PosSmartDevices.PageModels
{
    public class CurrencyItemViewModel : ViewCellViewModel
    {
 
        private string _currencyName;
        private double _exchangeAverage;
        private double _openingCash;
        private double _floatCash;
        private double _countedCash;
        private double _expectedCash;

        public Guid CurrGUID { get; set; }

        public string CurrencyName
        {
            get { return _currencyName; }
            set { SetProperty(ref _currencyName, value); }
        }

        public double ExchangeAverage
        {
            get { return _exchangeAverage; }
            set { SetProperty(ref _exchangeAverage, value); }
        }

        public double OpeningCash
        {
            get { return _openingCash; }
            set { SetProperty(ref _openingCash, value); }
        }

        /// <summary>
        /// The rules apply in order. With forcing, any value other than CountedCash is replaced by
        /// CountedCash; without it, a value above CountedCash resets the float to 0. For example,
        /// with counted 100, entering 150 gives 0, while entering 40 gives 40 and a withdrawal of
        /// 60.
        /// </summary>
        public double FloatCash
        {
            get { return _floatCash; }
            set
            {
                if (ForceCountedToFloatCash && value != CountedCash)
                { SetProperty(ref _floatCash, CountedCash, true); }
                else if (value > CountedCash)
                { SetProperty(ref _floatCash, 0, true); }
                else
                { SetProperty(ref _floatCash, value); }

                OnPropertyChanged("WithdrawnCash");

            }
        }

        public double CountedCash
        {
            get { return _countedCash; }
            set
            {
                SetProperty(ref _countedCash, value);

                // Lowering the count below the float clears the float through its setter; for
                // example, float 80 and a new count of 50 gives float 0.
                if (value < FloatCash)
                {
                    FloatCash = 0;
                }
                // Writes the field directly, bypassing the FloatCash setter, so the float follows
                // every new count.
                if (ForceCountedToFloatCash)
                {
                    _floatCash = _countedCash;
                    OnPropertyChanged("FloatCash");
                }
                OnPropertyChanged("WithdrawnCash");
                OnPropertyChanged("Difference");


            }
        }

        public double ExpectedCash
        {
            get { return _expectedCash; }
            set
            {
                SetProperty(ref _expectedCash, value);
                OnPropertyChanged("WithdrawnCash");
                OnPropertyChanged("Difference");
            }
        }

        /// <summary>
        /// For example, counted 120 and float 20 give 100 withdrawn; with expected 100, Difference
        /// is +20.
        /// </summary>
        public double WithdrawnCash
        {
            get { return this.CountedCash - this.FloatCash; }
        }

        public double Difference
        {
            get { return this.CountedCash - this.ExpectedCash; }
        }

        /// <summary>
        /// Excluded from SQLite and JSON storage, and reread from the current POS card on every
        /// access.
        /// </summary>
        [Ignore, JsonIgnore]
        public bool ForceCountedToFloatCash
        {
            get
            {
                return InMemoryDataRepository.CurrentPosCard.CentralAccGUID.IsNullOrEmpty();
            }
        }

        public override void Reset()
        {
            BackgroundColor = ApplicationResourceDictionary.GrayBackground;
            TextColor = ApplicationResourceDictionary.ListItemTextColor;
        }
  

        public CurrencyItemViewModel()
        {

        }

    }
}
