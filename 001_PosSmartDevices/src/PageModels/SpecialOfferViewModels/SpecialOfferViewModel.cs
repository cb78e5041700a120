/*
 * Wraps one SpecialOffer for binding and forwards material queries to it. Setters write the new
 * value both to a local field, raising change notification, and to the wrapped offer. IsOfferGroup
 * selects which material set each query asks the offer for. FilterSpecialOfferMaterials and
 * FillSpecialOfferMaterials both leave their result in FilteredSpecialOfferMaterials, the
 * collection the search works from.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.SpecialOffers;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.PageModels.GridViewModels;
using PosSmartDevices.Resources;
using PosSmartDevices.SpecialOffers;
using System;
using System.Linq;

namespace PosSmartDevices.PageModels.SpecialOfferViewModels
{
    public class SpecialOfferViewModel : ViewModelBase
    {
        #region Fields
        private readonly SpecialOffer _specialOffer;
        private SpecialOfferType _type;
        private double _discount;
        private int _number;
        private string _name;
        private string _latinName;
        #endregion

        /// <summary>
        /// A null argument is replaced by a new SpecialOffer, so later reads and writes through
        /// _specialOffer need no null check.
        /// </summary>
        public SpecialOfferViewModel(SpecialOffer specialOffer = null)
        {
            if (specialOffer == null)
                specialOffer = new SpecialOffer();

            _specialOffer = specialOffer;
        }

        #region Properties
        private StationSpecialOfferManager _specialOfferManager => StationSpecialOfferManager.GetStationSpecialOfferManager();
        /// <summary>
        /// Type and Discount return the local field, which keeps its default until set. Number,
        /// Name and LatinName read back from the wrapped offer.
        /// </summary>
        public SpecialOfferType Type { get { return _type; } set { SetProperty(ref _type, value); _specialOffer.Type = _type; } }
        public double Discount { get { return _discount; } set { SetProperty(ref _discount, value); _specialOffer.Discount = _discount; } }
        public int Number { get { return _specialOffer.Number; } set { SetProperty(ref _number, value); _specialOffer.Number = _number; } }
        public string Name { get { return _specialOffer.Name; } set { SetProperty(ref _name, value); _specialOffer.Name = _name; } }
        public string LatinName { get { return _specialOffer.LatinName; } set { SetProperty(ref _latinName, value); _specialOffer.LatinName = _latinName; } }
        public bool IsOfferGroup { get; set; }
        /// <summary>
        /// Reads Discount from the wrapped offer, so it shows the offer's own value even before the
        /// Discount property is set.
        /// </summary>
        public string Note { get { return $"{ AppResources.SpecialOfferNote}{ _specialOffer.Discount}%"; } }
        /// <summary>
        /// For a Bundle, the header names either the group materials or the discount materials
        /// depending on IsOfferGroup, followed by the bundle name after " : ". Other types show
        /// TypeText and NameText joined by ":".
        /// </summary>
        public string SpecialOfferHeaderText { get { return _specialOffer.Type == SpecialOfferType.Bundle ? (IsOfferGroup ? AppResources.Materials : AppResources.DiscountMaterials) + AppResources.OfBundleOffer + " : " + _specialOffer.NameText : _specialOffer.TypeText + ":" + _specialOffer.NameText; } }
        /// <summary>
        /// Both getters call FillSpecialOfferMaterials. Each read builds a new collection, resets
        /// FilteredSpecialOfferMaterials and returns the set chosen by IsOfferGroup at that moment,
        /// not a fixed set per property.
        /// </summary>
        public ObservableCollection<Material> SpecialOfferMaterials { get { return FillSpecialOfferMaterials(); } }
        public ObservableCollection<Material> DiscountSpecialOfferMaterials { get { return FillSpecialOfferMaterials(); } }
        public ObservableCollection<Material> FilteredSpecialOfferMaterials { get; set; }
        private string _pagePositionText;
        public string PagePositionText
        {
            get { return _pagePositionText; }
            set { SetProperty(ref _pagePositionText, value); }
        }
        public ObservableCollection<GridViewModel> MaterialPages { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// Matching is a case-insensitive substring test on LocalizedName using ToLower. A null,
        /// empty or whitespace term restores the whole set. Reading the full set first resets
        /// FilteredSpecialOfferMaterials, and the filtered copy then replaces it.
        /// </summary>
        public void FilterSpecialOfferMaterials(string searchTerm)
        {
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                if (IsOfferGroup)
                    FilteredSpecialOfferMaterials = SpecialOfferMaterials;
                else
                    FilteredSpecialOfferMaterials = DiscountSpecialOfferMaterials;
            }
            else
            {
                if (IsOfferGroup)
                    FilteredSpecialOfferMaterials = new ObservableCollection<Material>(SpecialOfferMaterials.Where(m => m.LocalizedName.ToLower().Contains(searchTerm.ToLower())));
                else
                    FilteredSpecialOfferMaterials = new ObservableCollection<Material>(DiscountSpecialOfferMaterials.Where(m => m.LocalizedName.ToLower().Contains(searchTerm.ToLower())));
            }
        }
        public List<CellViewModel> GetSpecialOfferMaterials(int pageIndex, int rows, string filterName, bool isRtl)
        {
            return _specialOffer.GetSpecialOfferMaterials(pageIndex, rows, filterName, isRtl, IsOfferGroup);
        }
        public int GetSpecialOfferMaterialCount(string filterName)
        {
            return _specialOffer.GetSpecialOfferMaterialCount(filterName, IsOfferGroup);
        }

        public ObservableCollection<Material> FillSpecialOfferMaterials()
        {
            return FilteredSpecialOfferMaterials = _specialOffer.GetMaterialsWithoutSubItems(IsOfferGroup).ToObservableCollection();
        }
        public List<CellViewModel> GetSpecialOfferCompundMaterialsByParent(Guid parentItemGUID)
        {
            return _specialOffer.GetSpecialOfferCompundMaterials(parentItemGUID, IsOfferGroup);
        }
        #endregion
    }
}
