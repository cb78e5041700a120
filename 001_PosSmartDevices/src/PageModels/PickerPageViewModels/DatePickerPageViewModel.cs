/*
 * Holds the state for a date picker page: the caller's item collection, the chosen date, and the
 * three-part value (month name, day, year) the picker opens on. The constructor stores both inputs
 * and then builds that opening value from SelectedDate, so SelectedDate has to be assigned before
 * SetPickerStartDate runs. The opening value is replaced as a whole, so its setter raises one
 * change notice.
 */
using PosSmartDevices.Helper;
using PosSmartDevices.PageModels.Base;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using PosSmartDevices;
using PosSmartDevices.Extenstions;

namespace PosSmartDevices.PageModels.PickerPageViewModels
{
    public class DatePickerPageViewModel : ViewModelBase
    {
        #region Private Fields

        private DateTime _selectedDate;
        private ObservableCollection<object> _pickerStartDate;
        #endregion Private Fields

        #region Propeties & Commands

        public ObservableCollection<object> Date { get; set; }
        public DateTime SelectedDate
        {
            get => _selectedDate;
            set => SetProperty(ref _selectedDate, value);
        }
        public ObservableCollection<object> PickerStartDate
        {
            get => _pickerStartDate;
            set => SetProperty(ref _pickerStartDate, value);
        }

        DateTimeFormatInfo dateTimeFormateInfo => DateTimeExtensions.CultureDateTimeFormat;
        #endregion Propeties & Commands

        #region Constructors

        public DatePickerPageViewModel(DateTime startDate, ObservableCollection<object> date)
        {
            Date = date;
            SelectedDate = startDate;
            SetPickerStartDate();
          
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Builds the opening selection in month, day, year order, with the month name from
        /// DateTimeHelper and every part as a string. Days below 10 get a leading zero, so day 5
        /// becomes "05" while day 12 stays "12", and the year is written with ToString.
        /// </summary>
        void SetPickerStartDate()
        {
            ObservableCollection<object> objs = new ObservableCollection<object>();
            objs.Add(DateTimeHelper.GetMonthName(SelectedDate.Date.Month));
            if(SelectedDate.Date.Day<10)
            objs.Add("0"+SelectedDate.Date.Day.ToString());
            else
            objs.Add(SelectedDate.Date.Day.ToString());
            objs.Add(SelectedDate.Date.Year.ToString());
            PickerStartDate = objs;
        }

        #endregion Methods
    }
}
