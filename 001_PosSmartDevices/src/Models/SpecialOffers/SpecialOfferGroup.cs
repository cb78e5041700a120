/*
 * Describes one group of a special offer and decides which ticket items and materials it covers.
 * IsItemSatisfayOfferUnitPriceConditions checks a ticket item's unit and price, while the child
 * material methods fetch from MaterialsService and filter through
 * IsSpecialOfferGroupContainsMaterial.
 */
using Newtonsoft.Json;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PosSmartDevices.Models.SpecialOffers
{
    public class SpecialOfferGroup
    {
        [PrimaryKey]
        public Guid GUID { get; set; }
        public int Number { get; set; }
        public Guid SpecialOfferGUID { get; set; }
        public Guid ItemGUID { get; set; }
        public Guid ParentItemGUID { get; set; }
        public bool IsOfferGroup { get; set; }

        public int? PriceType { get; set; }
        public int? UnitType { get; set; }
        public double? Qty { get; set; }

        public List<SpecialOfferRelatedItem> RelatedMaterials;
        public List<SpecialOfferRelatedItem> RelatedGroups;

        public SpecialOfferGroupType SpecialOfferGrpType { get; set; }
         [JsonIgnore]
        [Ignore]
        public Guid SpecialOfferGroupItemGuid { get { return GUID; } }

        /// <summary>
        /// Special Offer Unit Conditions is in any PriceType, in satisfy UnitType
        /// or in multiple PriceType in single Unit type of these PriceType
        /// </summary>
        /// <param name="ticketItem"></param>
        /// <returns></returns>
        public bool IsItemSatisfayOfferUnitPriceConditions(TicketItemViewModel ticketItem)
        {
            // Because && binds before ||, the price test passes when PriceType is 252, or when it
            // equals the item's price type and the item is not manually priced; UnitType 4 accepts
            // any unit. Example: UnitType 2, PriceType 1 against an item with unit 2, price 1 and
            // IsManualPrice 1 gives false.
            if ((UnitType == 4 || UnitType == (int?)ticketItem.UnitType) &&
                (PriceType == 252 || (PriceType == 252 && ticketItem.IsManualPrice == 1) ||
                PriceType == (int?)ticketItem.PriceType && ticketItem.IsManualPrice != 1))
            {
                return true;
            }
            return false;
        }

        public List<Material> GetChildMaterials()
        {
            //Get Materials with SubItems
            var materials = MaterialsService.GetMaterialsWihSubItem();
            return materials.Where(m => IsSpecialOfferGroupContainsMaterial(m)).ToList();
        }

        public List<Material> GetChildMaterialsWithoutSubItems()
        {
            //Get Materials without SubItems
            var materials = MaterialsService.GetMaterials();
            var childMaterials = GetChildMaterials();
            // Keeps each material that is itself a child and has no segments, or that has segments
            // and is the parent of a child, so segmented sub-items collapse to their parent.
            return materials.Where(m => childMaterials.Any(child => (child.GUID == m.GUID && !m.HasSegments) || (child.Parent == m.GUID && m.HasSegments))).ToList();
        }

        public bool IsSpecialOfferGroupContainsMaterial(Material m)
        {
            // RelatedMaterials must be non-null; the group's own ItemGUID counts only when its
            // type is not Group.
            return RelatedMaterials.Any(rel => rel.RelatedItemGuid == m.GUID) || (!SpecialOfferGrpType.Equals(SpecialOfferGroupType.Group) && ItemGUID == m.GUID);
        }
    }
}
