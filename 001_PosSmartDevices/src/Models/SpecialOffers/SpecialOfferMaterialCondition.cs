/*
 * Stores one material condition of a special offer as operator, name and value strings, keyed by
 * GUID, with an offer group flag.
 */
using SQLite;
using System;

namespace PosSmartDevices.Models.SpecialOffers
{
  public   class SpecialOfferMaterialCondition
    {
        [PrimaryKey]
        public Guid GUID { get; set; }
        public int Number { get; set; }
        public Guid SpecialOfferGUID { get; set; }
        public string Operator { get; set; }
        public string Name { get; set; }  
        public string Value { get; set; }
        public bool IsOfferGroup { get; set; }

    }
}
