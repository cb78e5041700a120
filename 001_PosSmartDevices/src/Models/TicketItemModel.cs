/*
 * Defines one line item of a ticket as a SQLite table row, holding quantity, price, discount and
 * addition values, tax, special-offer data and unit settings. Most properties have a backing field
 * and a setter that does nothing when the new value equals the stored one. Otherwise the setter
 * stores the value and, if TrackChange from ModelBase is true, calls NotifyOnChangeEvent with the
 * property name, the old value and the new value. The auto-properties and the SerialNumbers field
 * skip that path, so changes to them are never reported.
 */
using SQLite;
using System;
using System.Collections.Generic;
using PosSmartDevices.Data;
using PosSmartDevices.Common;
using Newtonsoft.Json;

namespace PosSmartDevices.Models
{
    [Table("TicketItem")]
    public class TicketItemModel : ModelBase, IModel
    {
        #region Constructior
        /// <summary>
        /// Defaults are assigned through the property setters, so any of them that changes a field
        /// raises a notification if TrackChange is already true at this point.
        /// NumberOfSpecialOfferApplied is already 0, so setting it to 0 hits the equality check and
        /// does nothing. A new Guid is generated for each instance so every new item starts with
        /// its own primary key.
        /// </summary>
        public TicketItemModel()
        {
            CanChangeUnit = true;
            IsDiscountPercentage = true;
            IsAdditionPercentage = true;
            // UnitType starts at 3 rather than the int default of 0.
            UnitType = 3;
            NumberOfSpecialOfferApplied = 0;
            Guid = System.Guid.NewGuid();
        }
        #endregion

        #region Fields
        /// <summary>
        /// Getters read these fields directly and setters write them, so assigning a field inside
        /// the class bypasses the equality check and the change notification.
        /// </summary>
        float qty;
        double price;

        bool isDiscountPercentage;
        double discountValue;

        bool isAdditionPercentage;
        double additionValue;

        double itemValue;

        double tax;
        double taxRatio;

        System.Guid specialOfferGUID;
        double specialOfferQty;
        int priceType;

        int isManualPrice;
        int unitType;

        double returnedQty;
        int numberOfSpecialOfferApplied;
        System.Guid specialOfferSlideGUID;

        /// <summary>
        /// Explicitly false, which is the same as the bool default.
        /// </summary>
        [JsonIgnore]
        bool isSwitchedItem = false;

        [JsonIgnore]
        bool canChangeUnit;
        #endregion

        #region Properties 

        /// <summary>
        /// Mapped as the table's primary key in a column named Guid, so two items with the same
        /// Guid cannot both be stored as rows.
        /// </summary>
        [PrimaryKey]
        [Column("Guid")]
        public Guid Guid { get; set; }
        /// <summary>
        /// Nullable, so an item can exist without a number.
        /// </summary>
        public int? Number { get; set; }
        public Guid TicketGUID { get; set; }

        public Guid? MatGUID { get; set; }
        public int TaxCode { get; set; }

        /// <summary>
        /// Excluded from the table by the SQLite Ignore attribute, so this object is not saved with
        /// the row, while MatGUID is.
        /// </summary>
        [Ignore]
        public Material Material { get; set; }

        /// <summary>
        /// The check uses exact float equality. Setting 2 when Qty is 2 does nothing, while
        /// changing 2 to 3 calls NotifyOnChangeEvent("Qty", 2, 3) when tracking is on.
        /// </summary>
        public float Qty
        {
            get { return qty; }
            set
            {
                if (qty != value)
                {
                    // The old value is captured before the field is overwritten so the
                    // notification can carry both values.
                    var oldValue = qty;
                    qty = value;
                    if (TrackChange) NotifyOnChangeEvent("Qty", oldValue, value);
                }
            }
        }

        public double Price
        {
            get { return price; }
            set
            {
                if (price != value)
                {
                    var oldValue = price;
                    price = value;
                    if (TrackChange) NotifyOnChangeEvent("Price", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Auto-property with no equality check or notification, unlike Qty.
        /// </summary>
        public float PresentQty { get; set; }


        /// <summary>
        /// The constructor sets this to true, so a new item starts with its discount flagged as a
        /// percentage.
        /// </summary>
        public bool IsDiscountPercentage
        {
            get { return isDiscountPercentage; }
            set
            {

                if (isDiscountPercentage != value)
                {
                    var oldValue = isDiscountPercentage;
                    isDiscountPercentage = value;
                    if (TrackChange) NotifyOnChangeEvent("IsDiscountPercentage", oldValue, value);
                }
            }
        }

        public double DiscountValue
        {
            get { return discountValue; }
            set
            {
                if (discountValue != value)
                {
                    var oldValue = discountValue;
                    discountValue = value;
                    if (TrackChange) NotifyOnChangeEvent("DiscountValue", oldValue, value);
                }
            }
        }


        /// <summary>
        /// Also set to true by the constructor, matching IsDiscountPercentage.
        /// </summary>
        public bool IsAdditionPercentage
        {
            get { return isAdditionPercentage; }
            set
            {

                if (isAdditionPercentage != value)
                {
                    var oldValue = isAdditionPercentage;
                    isAdditionPercentage = value;
                    if (TrackChange) NotifyOnChangeEvent("IsAdditionPercentage", oldValue, value);
                }
            }
        }

        public double AdditionValue
        {
            get { return additionValue; }
            set
            {
                if (additionValue != value)
                {
                    var oldValue = additionValue;
                    additionValue = value;
                    if (TrackChange) NotifyOnChangeEvent("AdditionValue", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Backed by itemValue and reported under the name "Value", so listeners must match that
        /// string rather than the field name.
        /// </summary>
        public double Value
        {
            get { return itemValue; }
            set
            {
                if (itemValue != value)
                {
                    var oldValue = itemValue;
                    itemValue = value;
                    if (TrackChange) NotifyOnChangeEvent("Value", oldValue, value);
                }
            }
        }

        public double Tax
        {
            get { return tax; }
            set
            {
                if (tax != value)
                {
                    var oldValue = tax;
                    tax = value;
                    if (TrackChange) NotifyOnChangeEvent("Tax", oldValue, value);
                }
            }
        }

        public double TaxRatio
        {
            get { return taxRatio; }
            set
            {

                if (taxRatio != value)
                {
                    var oldValue = taxRatio;
                    taxRatio = value;
                    if (TrackChange) NotifyOnChangeEvent("TaxRatio", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Guid comparison is by value, so assigning an equal Guid raises no notification.
        /// </summary>
        public Guid SpecialOfferGUID
        {
            get { return specialOfferGUID; }
            set
            {
                if (specialOfferGUID != value)
                {
                    var oldValue = specialOfferGUID;
                    specialOfferGUID = value;
                    if (TrackChange) NotifyOnChangeEvent("SpecialOfferGUID", oldValue, value);
                }
            }
        }

        public double SpecialOfferQty
        {
            get { return specialOfferQty; }
            set
            {
                if (specialOfferQty != value)
                {
                    var oldValue = specialOfferQty;
                    specialOfferQty = value;
                    if (TrackChange) NotifyOnChangeEvent("SpecialOfferQty", oldValue, value);
                }
            }
        }

        /// <summary>
        /// This and ItemShareOfTotalDiscount are plain auto-properties, so changes to them are
        /// stored in the object but never reported.
        /// </summary>
        public double ItemShareOfTotalAddition { get; set; }

        public double ItemShareOfTotalDiscount { get; set; }


        public int PriceType
        {
            get { return priceType; }
            set
            {
                if (priceType != value)
                {
                    var oldValue = priceType;
                    priceType = value;
                    if (TrackChange) NotifyOnChangeEvent("PriceType", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Held as an int rather than a bool, so any int value is stored and compared as it is.
        /// </summary>
        public int IsManualPrice
        {
            get { return isManualPrice; }
            set
            {

                if (isManualPrice != value)
                {
                    var oldValue = isManualPrice;
                    isManualPrice = value;
                    if (TrackChange) NotifyOnChangeEvent("IsManualPrice", oldValue, value);
                }
            }
        }

        public int UnitType
        {
            get { return unitType; }
            set
            {

                if (unitType != value)
                {
                    var oldValue = unitType;
                    unitType = value;
                    if (TrackChange) NotifyOnChangeEvent("UnitType", oldValue, value);
                }
            }
        }


        /// <summary>
        /// A double, while Qty is a float, so comparing the two mixes precisions.
        /// </summary>
        public double ReturnedQty
        {
            get { return returnedQty; }
            set
            {
                if (returnedQty != value)
                {
                    var oldValue = returnedQty;
                    returnedQty = value;
                    if (TrackChange) NotifyOnChangeEvent("ReturnedQty", oldValue, value);
                }
            }
        }


        /// <summary>
        /// Starts at 0 through the constructor, and each later change is reported like the other
        /// tracked fields.
        /// </summary>
        public int NumberOfSpecialOfferApplied
        {
            get { return numberOfSpecialOfferApplied; }
            set
            {
                if (numberOfSpecialOfferApplied != value)
                {
                    var oldValue = numberOfSpecialOfferApplied;
                    numberOfSpecialOfferApplied = value;
                    if (TrackChange) NotifyOnChangeEvent("NumberOfSpecialOfferApplied", oldValue, value);
                }
            }
        }

        public Guid SpecialOfferSlideGUID
        {
            get { return specialOfferSlideGUID; }
            set
            {

                if (specialOfferSlideGUID != value)
                {
                    var oldValue = specialOfferSlideGUID;
                    specialOfferSlideGUID = value;
                    if (TrackChange) NotifyOnChangeEvent("SpecialOfferSlideGUID", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Tracked the same way as the other properties. The JsonIgnore attribute sits on the
        /// private backing field, not on this property.
        /// </summary>
        public bool IsSwitchedItem
        {
            get { return isSwitchedItem; }
            set
            {
                if (isSwitchedItem != value)
                {
                    var oldValue = isSwitchedItem;
                    isSwitchedItem = value;
                    if (TrackChange) NotifyOnChangeEvent("IsSwitchedItem", oldValue, value);
                }
            }
        }

        /// <summary>
        /// The constructor sets this to true. Since the field defaults to false, that first
        /// assignment passes the equality check.
        /// </summary>
        public bool CanChangeUnit
        {
            get { return canChangeUnit; }
            set
            {
                if (canChangeUnit != value)
                {
                    var oldValue = canChangeUnit;
                    canChangeUnit = value;
                    if (TrackChange) NotifyOnChangeEvent("CanChangeUnit", oldValue, value);
                }
            }
        }

        /// <summary>
        /// A public field with no initializer, so it is null until something assigns a list, and
        /// code reading it must allow for null.
        /// </summary>
        public List<SerialNumberModel> SerialNumbers;
        #endregion

    }
}
