/*
 * Holds a picker page's state: a list of string choices, the selected position and a heading, all
 * set by the constructor and each stored through the base class's SetProperty.
 */
using System.Collections.ObjectModel;
using PosSmartDevices.PageModels.Base;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels { 
    public class PickerPageViewModel : ViewModelBase{

        private string _headerText;
        private int _selectedIndex;
        private ObservableCollection<string> _items;

        /// <summary>
        /// Assigns through the properties rather than the fields, so every value passes through
        /// SetProperty; selectedIndex is not checked against the size of itemsSource.
        /// </summary>
        public PickerPageViewModel(ObservableCollection<string> itemsSource, int selectedIndex, string headetText)
        {
            Items = itemsSource;
            SelectedIndex = selectedIndex;
            HeaderText = headetText;
        }

        public string HeaderText
        {
            get => _headerText;
            set
            {
                SetProperty<string>(ref _headerText, value); 
            }
        }
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                SetProperty<int>(ref _selectedIndex, value);
            }
        }
        /// <summary>
        /// Keeps the caller's collection itself rather than a copy.
        /// </summary>
        public ObservableCollection<string> Items
        {
            get => _items;
            set
            {
                SetProperty<ObservableCollection<string>>(ref _items, value);
            }
        }
    }
}
