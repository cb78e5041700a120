/*
 * Narrows master area or city lists to the children of a selected city or country, matching each
 * entry's ParentGUID to the parent's Guid.
 */
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.AddressModels;
using System.Collections.ObjectModel;
using System.Linq;

namespace PosSmartDevices.PageModels.Customers
{
    public class CustomerAddressHelper
    {
        public CustomerAddressHelper()
        {

        }

        public ObservableCollection<AreaModel> SetAreas(ObservableCollection<AreaModel> OreginalAreaList, CityModel City)
        {
            if (City != null && !City.Guid.IsNullOrEmpty())
                return OreginalAreaList.Where(a => a.ParentGUID == City.Guid).ToObservableCollection();
            // With no city or an empty Guid, the master list instance itself is returned, not a
            // copy.
            return OreginalAreaList;
        }

        public ObservableCollection<CityModel> SetCities(CountryModel Country, ObservableCollection<CityModel> OreginalCityList)
        {
            if (Country != null && !Country.Guid.IsNullOrEmpty())
                return OreginalCityList.Where(a => a.ParentGUID == Country.Guid).ToObservableCollection();
            return OreginalCityList;
        }
    }
}
