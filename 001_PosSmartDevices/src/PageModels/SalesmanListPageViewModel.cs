/*
 * Loads local salesmen into a sorted list and filters it by a search term typed by the user.
 * LoadData fills Salesmen once and points FilterdSalesmen at the same collection. Changing
 * SearchTerm, either through the property or through SetSearchTerm, rebuilds FilterdSalesmen. Sort
 * reorders a collection in place by name and always puts a fresh "Undefined" entry first.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Pages;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public class SalesmanListPageViewModel : ViewModelBase
    {
        #region Private-Variables

        private string _searchTerm;
        private ObservableCollection<SalesmanViewModel> _salesmen;
        private ObservableCollection<SalesmanViewModel> _filterdSalesmen;

        #endregion

        #region Properties

        public string SearchTerm
        {
            get
            {
                return _searchTerm;
            }
            set
            {
                SetProperty(ref _searchTerm, value);
                // Every change to the term refilters at once, so the view updates while typing.
                FilterCustomers(SearchTerm);
            }
        }

        public ObservableCollection<SalesmanViewModel> Salesmen
        {
            get { return _salesmen; }
            set
            {
                SetProperty(ref _salesmen, value);
            }
        }

        public ObservableCollection<SalesmanViewModel> FilterdSalesmen
        {
            get { return _filterdSalesmen; }
            set
            {
                SetProperty(ref _filterdSalesmen, value);
            }
        }

        #endregion

        #region Constructors
        public SalesmanListPageViewModel()
        {
            LoadData();
        }

        #endregion

        #region Public-Methods

        public void FilterCustomers(string searchTerm)
        {
            // Before LoadData has finished, _salesmen is still null, so filtering does nothing.
            if (_salesmen == null) return;

            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                // An empty or whitespace term restores the full list itself, not a copy.
                FilterdSalesmen = Salesmen;
            }
            else
            {
                // The match runs on the lower-cased name joined directly to the mobile number, so
                // a term can span both parts. For example, name "Ali" with mobile "555" gives
                // "ali555", which the term "i5" matches. Sort then prepends "Undefined" even when
                // nothing matched, so a term "zz" leaves only that one entry.
                FilterdSalesmen = new ObservableCollection<SalesmanViewModel>(this.Salesmen.Where(c => (c.LocalizedName.ToLower() + c.Mobile).Contains(searchTerm.ToLower())));
                Sort(FilterdSalesmen);
            }
        }

        public void SetSearchTerm(string Name)
        {
            SetProperty(ref _searchTerm, Name);
       
            FilterCustomers(_searchTerm);
        }
        #endregion

        #region Private-Methods

        /// <summary>
        /// Loads only while _salesmen is null, so later calls keep the existing list.
        /// </summary>
        public async void LoadData()
        {
            if (_salesmen == null)
            {
                List<Salesman> salesmen = await SalesmenService.GetLocalSalesmenAsync();
                Salesmen = new ObservableCollection<SalesmanViewModel>(salesmen.Select(c => new SalesmanViewModel(c)));
                Sort(Salesmen);
                FilterdSalesmen = Salesmen;
            }
        }

        /// <summary>
        /// Takes out any entry with an empty GUID, orders the rest by LocalizedName using Move,
        /// then inserts a new "Undefined" entry at index 0. Because the old empty-GUID entry is
        /// removed first, repeated sorts never leave more than one such entry.
        /// </summary>
        public void Sort(ObservableCollection<SalesmanViewModel> collection)
        {
            SalesmanViewModel UndefinedEntity = collection.FirstOrDefault(c => c.GUID == Guid.Empty);
            if (UndefinedEntity != null) collection.Remove(UndefinedEntity);

            var currentOrder = collection.OrderBy(x => x.LocalizedName).ToList();
            for (int i = 0; i < currentOrder.Count; i++) collection.Move(collection.IndexOf(currentOrder[i]), i);
            collection.Insert(0, new SalesmanViewModel(new Salesman() { Name = AppResources.Undefined, GUID = Guid.Empty }));
        }
        #endregion
    }
}
