/*
 * Holds the station's special offers behind a lazily created shared instance and answers lookups
 * by GUID, type, date validity and ticket item. Almost every getter goes through GetSpecialOffers,
 * which reloads the list from SpecialOffersService on each call. IsThereActiveSpecialOffer reads
 * only the cached list. The discount section copies each discount offer's Discount and
 * IsDiscountPercentage onto the groups and materials it covers.
 */
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.SpecialOffers;
using PosSmartDevices.PageModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PosSmartDevices.SpecialOffers
{
    public class StationSpecialOfferManager
    {
        #region Private Properties

        /// <summary>
        /// Cache filled by FetchSpecialOffers or SetSpecialOffers, and replaced on every
        /// GetSpecialOffers call.
        /// </summary>
        private List<SpecialOffer> _specialOffers;
        private static StationSpecialOfferManager _stationSpecialOfferManager;

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// Creates the single instance on the first call and returns that same instance afterwards.
        /// </summary>
        public static StationSpecialOfferManager GetStationSpecialOfferManager()
        {
            if (_stationSpecialOfferManager == null)
                _stationSpecialOfferManager = new StationSpecialOfferManager();
            return _stationSpecialOfferManager;
        }

        /// <summary>
        /// Reloads before returning, so a list passed to SetSpecialOffers lasts only until the next
        /// call of this method or any method built on it.
        /// </summary>
        public List<SpecialOffer> GetSpecialOffers()
        {
            FetchSpecialOffers();
            return _specialOffers;
        }

        /// <summary>
        /// Drops offers flagged IsQtyExpired; date validity is not checked here.
        /// </summary>
        public List<SpecialOffer> GetSpecialOffersWithAvailableQty()
        {
            return GetSpecialOffers().Where(s => !s.IsQtyExpired).ToList();
        }

        public void SetSpecialOffers(List<SpecialOffer> offers)
        {
            _specialOffers = offers;
        }

        public void FetchSpecialOffers()
        {
            _specialOffers = SpecialOffersService.GetSpecialOffers(true);
        }

        /// <summary>
        /// An empty GUID returns null without fetching.
        /// </summary>
        public SpecialOffer GetSpecialOfferWithGuid(Guid offerGuid)
        {
            if (offerGuid.IsNullOrEmpty()) return null;
            return GetSpecialOffers().FirstOrDefault(o => o.GUID == offerGuid);
        }

        public List<SpecialOffer> GetAvailableSpecialOffers()
        {
            var allOffers = GetSpecialOffers();

            var availableOffers = allOffers.Where(o => o.CheckDateTimeValidaty()).ToList();

            return availableOffers;
        }

        /// <summary>
        /// Unknown or empty GUIDs map to SpecialOfferType.None.
        /// </summary>
        public SpecialOfferType GetSpecialOfferType(Guid offerGuid)
        {
            var offer = GetSpecialOfferWithGuid(offerGuid);
            return offer != null ? offer.Type : SpecialOfferType.None;
        }

        public bool IsNotifyWhenSpecialOfferCloseToBeApplied(Guid offerGuid)
        {
            var offer = GetSpecialOfferWithGuid(offerGuid);
            return offer != null && offer.IsNotifyWhenclosetoOffer.IsTrue();
        }

        public SpecialOffer GetSXGDOffer()
        {
            return GetSpecialOffers().FirstOrDefault(o => o.Type == SpecialOfferType.SXGD);
        }

        /// <summary>
        /// Unlike GetSXGDOffer, skips SXGD offers that fail the date check.
        /// </summary>
        public SpecialOffer GetAvailableSXGDOffer()
        {
            return GetSpecialOffers().FirstOrDefault(o => o.Type == SpecialOfferType.SXGD && o.CheckDateTimeValidaty());
        }

        public List<SpecialOffer> GetDiscountOffers()
        {
            return GetSpecialOffers().Where(so => so.Type == SpecialOfferType.Discount).ToList();
        }

        public bool DoesStationHaveSXGDOffer()
        {
            return GetSXGDOffer() != null;
        }

        /// <summary>
        /// Uses the cached list without fetching, and returns false if no fetch or set has happened
        /// yet.
        /// </summary>
        public bool IsThereActiveSpecialOffer()
        {
            if (_specialOffers != null)
            {
                var activeSpecialOffers = _specialOffers.Where(p => p.CheckDateTimeValidaty()).ToList();

                return activeSpecialOffers != null && activeSpecialOffers.Count != 0;
            }
            return false;
        }

        /// <summary>
        /// True only for a known offer whose expiry quantity is set and above zero.
        /// </summary>
        public bool DoesSpecialOfferHaveExpireQty(Guid specialOfferGuid)
        {
            var offer = GetSpecialOffers().FirstOrDefault(o => o.GUID == specialOfferGuid);
            return offer != null && offer.ExpireQty != null && offer.ExpireQty > 0;
        }

        /// <summary>
        /// Returns the first date-valid offer, in list order, that the item matches with the flag
        /// true or else false. Once one matches, later offers are not considered; returns null when
        /// none match.
        /// </summary>
        public SpecialOffer GetTicketItemSpecialOffer(TicketItemViewModel ticketItem)
        {
            var offers = GetAvailableSpecialOffers();
            foreach (var offer in offers)
            {
                var isRelatedMaterial = offer.DoesItemSatisfiesSpecialOfferConditions(ticketItem, true);
                if (isRelatedMaterial)
                {
                    return offer;
                }
                var isRelatedGroup = offer.DoesItemSatisfiesSpecialOfferConditions(ticketItem, false);
                if (isRelatedGroup)
                {
                    return offer;
                }
            }
            return null;
        }

        #endregion Public Methods

        #region Discount Offer Methods

        /// <summary>
        /// When several discount offers cover one group, the last in list order wins.
        /// </summary>
        public void SetDiscountSpecialOfferGroups(System.Collections.ObjectModel.ObservableCollection<PageModels.GroupViewModel> groups)
        {
            var discountOffers = GetDiscountOffers();
            if (discountOffers == null)
                return;

            foreach (var discountOffer in discountOffers)
            {
                if (discountOffer.SpecialOfferGroups == null)
                    continue;
                foreach (var group in groups)
                {
                    if (discountOffer.IsGroupHasOffer(group.GroupGuid))
                    {
                        group.OfferPercentage = discountOffer.Discount;
                        group.IsOfferPercentage = discountOffer.IsDiscountPercentage;
                    }
                }
            }
        }

        /// <summary>
        /// Returns early when there are no discount offers or no materials.
        /// </summary>
        public void SetDiscountSpecialOfferMaterials(List<Material> allMaterials)
        {
            var discountOffers = GetDiscountOffers();

            if (discountOffers == null || discountOffers.Count < 1  || allMaterials == null || allMaterials.Count == 0)
                return;

            foreach (var discountOffer in discountOffers)
            {
                var materials = discountOffer.GetMaterialsOfSpecialOffer(true);
                if(materials != null && materials.Count > 0)
                {
                    foreach (var mat in allMaterials)
                    {
                        // A material matches when it is one of the offer's materials or the Parent
                        // of one of them. As with groups, a later offer overwrites an earlier one.
                        if (materials.Any(m => m.GUID == mat.GUID || m.Parent == mat.GUID))
                        {
                            mat.OfferPercentage = discountOffer.Discount;
                            mat.IsOfferPercentage = discountOffer.IsDiscountPercentage;
                        }
                    }
                }
            }
        }

        #endregion Discount Offer Methods
    }
}
