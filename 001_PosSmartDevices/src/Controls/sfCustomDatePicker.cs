/*
 * Provides a month/day/year picker with its own OK and Cancel footer and reports the chosen date.
 * The constructor builds the month names, a year range and the days of the current month, and
 * packs them into Date in that column order. It also sets column headers and replaces the footer
 * with a four-column grid. Each selection change first queues UpdateDays on the main thread, which
 * rebuilds the day column when the month or year moved and keeps the day inside the new month. It
 * then raises SelectedItemChanged with the selection converted to a DateTime. OK and Cancel only
 * raise the custom events with empty arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Helper;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;

namespace PosSmartDevices.Controls
{
    public class sfCustomDatePicker : SfPicker
    {
        /// <summary>
        /// Maps each month name to itself; lookups through it turn a selected month text back into
        /// a name that DateTimeHelper converts to a number.
        /// </summary>
        internal Dictionary<string, string> Months { get; set; }
        /// <summary>
        /// Column list in fixed order month, day, year; UpdateDays and the date conversion rely on
        /// indexes 0, 1 and 2.
        /// </summary>
        public ObservableCollection<object> Date { get; set; }
        internal ObservableCollection<object> Day { get; set; }
        internal ObservableCollection<object> Month { get; set; }
        internal ObservableCollection<object> Year { get; set; }
        public ObservableCollection<string> Headers { get; set; }
        public event Action<DateTime> SelectedItemChanged = delegate { };
        private DateTimeFormatInfo dateTimeFormateInfo { get => DateTimeExtensions.CultureDateTimeFormat; }
        /// <summary>
        /// The year column runs from minYear up to one year after the current year, because the
        /// loop stops before maxYear; populateDays returns no days for years below minYear.
        /// </summary>
        private int minYear = 1950, maxYear = DateTime.Today.Year + 2;

        public event Action<object, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs> CustomOkButtonClicked = delegate { };
        public event Action<object, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs> CustomCancelButtonClicked = delegate { };

        public sfCustomDatePicker()
        {
            Months = new Dictionary<string, string>();
            Date = new ObservableCollection<object>();
            Day = new ObservableCollection<object>();
            Month = new ObservableCollection<object>();
            Year = new ObservableCollection<object>();
            PopulateDateCollection();
            defineHeaders();
            SelectionChanged += CustomDatePicker_SelectionChanged;
            SelectedItemTextColor = ApplicationResourceDictionary.DarkBlue;
            ShowFooter = true;
            defineFooter();
            ShowHeader = false;
            ShowColumnHeader = true;
            BorderColor = Xamarin.Forms.Color.White;
            BackgroundColor = Xamarin.Forms.Color.White;
            FooterHeight = 40;
        }


        private void CustomDatePicker_SelectionChanged(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            UpdateDays(e);
            // Runs before the queued day update, so the date is read from SelectedItem as it is at
            // this moment.
            SelectedItemChanged.Invoke(convertSelectedItemToDateTime());
        }

        public void UpdateDays(Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            // Queued on the main thread because it replaces the day column and the selection.
            Device.BeginInvokeOnMainThread(() =>
            {
                var pickerItemsSource = this.ItemsSource as System.Collections.IList;
                // Only a three-column source such as Date is handled; anything else leaves the
                // columns as they are.
                if (pickerItemsSource is null || pickerItemsSource.Count != 3)
                {
                    return;
                }
                try
                {
                    bool isMonthOrYearChanged = DetectIsMonthOrYearChanged(e);
                    if (isMonthOrYearChanged)
                    {
                        System.Collections.IList newValueList = e.NewValue as System.Collections.IList;
                        if (newValueList is null || newValueList.Count < 3)
                        {
                            return;
                        }

                        // A month text missing from Months throws from the indexer, and the catch
                        // below absorbs it, so the columns stay unchanged.
                        var currentMonthString = Months[newValueList[0].ToString()];
                        if (currentMonthString is null)
                        {
                            return;
                        }

                        var currentMonthInt = DateTimeHelper.GetMonthNumber(currentMonthString);
                        var currentYearInt = 0;
                        // A year that does not parse ends the update without touching the day
                        // column.
                        if (!int.TryParse(newValueList[2].ToString(), out currentYearInt))
                        {
                            return;
                        }

                        var currentDays = populateDays(currentYearInt, currentMonthInt);
                        // Column 1 is replaced in place in the ItemsSource list, and only when the
                        // new month has days.
                        if (currentDays.Count > 0)
                        {
                            pickerItemsSource[1] = currentDays;
                        }

                        CalculateSelectedDay(pickerItemsSource, newValueList);
                    }
                }
                catch (Exception ex)
                {

                }
            });
        }

        /// <summary>
        /// Returns true when the column count differs, or when the month (index 0) or year (index
        /// 2) differs. A change of the day alone returns false, as do null old or new values.
        /// </summary>
        private static bool DetectIsMonthOrYearChanged(Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            bool isMonthOrYearChanged = false;
            if (e.OldValue != null && e.NewValue != null)
            {
                System.Collections.IList oldValue = e.OldValue as System.Collections.IList;
                System.Collections.IList newValue = e.NewValue as System.Collections.IList;

                if (oldValue.Count != newValue.Count)
                {
                    isMonthOrYearChanged = true;
                }

                if (oldValue.Count > 0 && !object.Equals(oldValue[0], newValue[0]))
                {
                    isMonthOrYearChanged = true;
                }

                if ((e.OldValue as System.Collections.IList).Count > 2 && !object.Equals(oldValue[2], newValue[2]))
                {
                    isMonthOrYearChanged = true;
                }
            }

            return isMonthOrYearChanged;
        }

        /// <summary>
        /// Copies the new selection and keeps its day when the day column still has it; otherwise
        /// the day moves to the last day. Switching from the 31st to a 30-day month changes "31" to
        /// "30".
        /// </summary>
        private void CalculateSelectedDay(System.Collections.IList itemsSourceList, System.Collections.IList newValueList)
        {
            ObservableCollection<object> newValue = new ObservableCollection<object>();
            foreach (object item in newValueList)
            {
                newValue.Add(item);
            }
            if ((itemsSourceList[1] as System.Collections.IList).Contains(newValue[1]))
            {
                SelectedItem = newValue;
            }
            else
            {
                var days = itemsSourceList[1] as System.Collections.IList;
                newValue[1] = days[days.Count - 1];
                SelectedItem = newValue;
            }
        }

        private void PopulateDateCollection()
        {

            // Loops over twelve months. A name already present is not added to Months twice, but
            // Month always gets all twelve entries.
            for (int i = 1; i < 13; i++)
            {
                if (!Months.ContainsKey(DateTimeHelper.GetMonthName(i)))
                    Months.Add(DateTimeHelper.GetMonthName(i), DateTimeHelper.GetMonthName(i));
                Month.Add(DateTimeHelper.GetMonthName(i));
            }


            for (int i = minYear; i < maxYear; i++)
            {
                Year.Add(i.ToString());
            }

            // The day column starts with the days of the current month.
            Day = populateDays(DateTime.Now.Year, DateTime.Now.Month);

            Date.Add(Month);
            Date.Add(Day);
            Date.Add(Year);

        }

        private void defineHeaders()
        {
            Headers = new ObservableCollection<string>();

            Headers.Add(AppResources.Month);
            Headers.Add(AppResources.Day);
            Headers.Add(AppResources.Year);

            ColumnHeaderText = Headers;
            HeaderBackgroundColor = Xamarin.Forms.Color.White;
        }

        private void defineFooter()
        {
            var view = new Grid()
            {
                ColumnSpacing = 2,
                BackgroundColor = Xamarin.Forms.Color.White
            };

            // Four equal columns: Cancel sits in the first and OK in the last, with the middle two
            // left empty as spacing.
            view.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            view.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            view.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            view.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

            var cancelButton = new Button() { Text = AppResources.Cancel, TextColor = ApplicationResourceDictionary.DarkBlue,BackgroundColor=Xamarin.Forms.Color.White, Style= ApplicationResourceDictionary.MediumButtonTextStyle };
            cancelButton.Clicked += CancelButton_Clicked; ;
            view.Children.Add(cancelButton, 0, 0);

            var okButton = new Button() { Text = AppResources.Ok, TextColor = ApplicationResourceDictionary.DarkBlue, BackgroundColor = Xamarin.Forms.Color.White, Style = ApplicationResourceDictionary.MediumButtonTextStyle };
            okButton.Clicked += OkButton_Clicked;
            view.Children.Add(okButton, 3, 0);
            FooterView = view;

        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            if (CustomCancelButtonClicked != null)
                CustomCancelButtonClicked.Invoke(sender, new Syncfusion.SfPicker.XForms.SelectionChangedEventArgs());
        }

        private void OkButton_Clicked(object sender, EventArgs e)
        {
            if (CustomOkButtonClicked != null)
                CustomOkButtonClicked.Invoke(sender, new Syncfusion.SfPicker.XForms.SelectionChangedEventArgs());
        }

        /// <summary>
        /// Reads month, day and year from indexes 0, 1 and 2 of SelectedItem. A missing part, or a
        /// parse or range failure, ends in the empty catch, and today's date is returned instead.
        /// </summary>
        private DateTime convertSelectedItemToDateTime()
        {
            try
            {
                if (this.SelectedItem != null)
                {
                    System.Collections.IList selectedValues = this.SelectedItem as System.Collections.IList;
                    if (selectedValues != null && selectedValues.Count > 2)
                    {
                        int month = DateTimeHelper.GetMonthNumber(Months[selectedValues[0].ToString()]);
                        int year = int.Parse(selectedValues[2].ToString());
                        int day = int.Parse(selectedValues[1].ToString());
                        return new DateTime(year, month, day);
                    }
                }

            }
            catch (Exception ex)
            {

            }
            return DateTime.Today.Date;
        }


        /// <summary>
        /// Day texts are two-digit strings, so 1 to 9 become "01" to "09". A leap-year February
        /// gives 29 entries; a year below minYear or a month below 1 gives an empty list.
        /// </summary>
        private ObservableCollection<object> populateDays(int year, int month)
        {
            ObservableCollection<object> days = new ObservableCollection<object>();
            if (year < minYear || month < 1)
                return days;
            for (int i = 1; i <= DateTime.DaysInMonth(year, month); i++)
            {
                if (i < 10)
                {
                    days.Add("0" + i.ToString());
                }
                else
                    days.Add(i.ToString());
            }
            return days;
        }
    }
}
