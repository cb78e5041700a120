/*
 * Holds one special offer as a SQLite row keyed by GUID and serialized with Newtonsoft.Json, and
 * derives from its fields the display texts and checks a sale needs. Note and TypeText pick
 * localized resource templates by Type and fill them with discount, quantity and spent-amount
 * values, while ExtraNote builds a sentence from the weekday flags and the date and time fields.
 * CheckDateTimeValidaty combines the weekday check with date and time-of-day comparisons against
 * DateTime.Now. Item matching goes through SpecialOffersService and the SpecialOfferGroups list,
 * which must be assigned before those methods run.
 */
using Newtonsoft.Json;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Helper;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.GridViewModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PosSmartDevices.Models.SpecialOffers
{
    /// <summary>
    /// Pairs an offer's GUID with a station's GUID; the constructor's posGuid argument is stored as
    /// StationGUID.
    /// </summary>
    public class SpecialOfferParameters
    {
        public SpecialOfferParameters(Guid specialOfferGuid, Guid posGuid)
        {
            SpecialOfferGUID = specialOfferGuid;
            StationGUID = posGuid;
        }

        public Guid SpecialOfferGUID { get; set; }
        public Guid StationGUID { get; set; }
    }

    /// <summary>
    /// Properties marked Ignore are computed on each read and are not SQLite columns; JsonIgnore
    /// keeps them and IsQtyExpired out of JSON.
    /// </summary>
    public class SpecialOffer : BindableBase
    {
        #region Public

        [PrimaryKey]
        public Guid GUID { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string LatinName { get; set; }
        public SpecialOfferType Type { get; set; }
        public double Discount { get; set; }
        public bool IsDiscountPercentage { get; set; }
        public int State { get; set; }
        public double? MaxQty { get; set; }
        public double? ExpireQty { get; set; }
        public bool? IsNotifyWhenclosetoOffer { get; set; }
        public bool? IsCompoundWithOffers { get; set; }
        public bool? IsAppliedOnValueMultiplies { get; set; }

        /// <summary>
        /// IsDateRange and IsTimeRange gate both CheckDateTimeValidaty and ExtraNote; with neither
        /// set the offer fails the validity check and gets no date note.
        /// </summary>
        public bool IsDateRange { get; set; }
        public bool IsTimeRange { get; set; }

        /// <summary>
        /// Still a SQLite column, since only JsonIgnore is applied, but it is not serialized.
        /// </summary>
        [JsonIgnore]
        public bool IsQtyExpired { get; set; }

        private DateTime? _startDate;
        public DateTime? StartDate
        {
            // The getter returns local time: a Utc value is converted, an Unspecified one is
            // treated as local, so with a UTC+3 zone a stored Utc 10:00 reads as 13:00; the setter
            // stores the raw value. The same applies to EndDate, StartTime and EndTime.
            get => _startDate?.ToUniversalTime().ToLocalTime();
            set => _startDate = value;

        }

        private DateTime? _endDate;
        public DateTime? EndDate
        {
            get => _endDate?.ToUniversalTime().ToLocalTime();
            set => _endDate = value;
        }

        private DateTime? _startTime;
        public DateTime? StartTime
        {
            get => _startTime?.ToUniversalTime().ToLocalTime();
            set => _startTime = value;
        }

        private DateTime? _endTime;
        public DateTime? EndTime
        {
            get => _endTime?.ToUniversalTime().ToLocalTime();
            set => _endTime = value;
        }
        /// <summary>
        /// When none of the seven flags is true the offer runs every day; ExtraNote reads them with
        /// .Value, so they must be non-null when a date or time range is set.
        /// </summary>
        public bool? Saturday { get; set; }
        public bool? Sunday { get; set; }
        public bool? Monday { get; set; }
        public bool? Tuesday { get; set; }
        public bool? Wednesday { get; set; }
        public bool? Thursday { get; set; }
        public bool? Friday { get; set; }

        [JsonIgnore, Ignore]
        public string Note => GetSpecialOfferTypeText();

        [JsonIgnore, Ignore]
        public string ExtraNote => GetSpecialOfferTimeDateNote();

        private string GetSpecialOfferTypeText()
        {
            string result = string.Empty;

            switch (Type)
            {
                case SpecialOfferType.Discount:
                    {
                        // The discount part keeps a leading space: " 10%" when
                        // IsDiscountPercentage, otherwise " 10" plus the default currency's
                        // localized name.
                        result = string.Format(GetSpecialOfferNoteAccordingToType(), (IsDiscountPercentage ? string.Format(" {0}%", Discount) : string.Format(" {0} {1}", Discount, InMemoryDataRepository.GetInMemoryDataRepository().DefaultCurrencyItem.LocalizedName)));
                        break;
                    }
                case SpecialOfferType.BOGO:
                    {
                        // Placeholder order for BOGO and BOGSE is OfferQty, discount, GrantQty;
                        // the template picked for the type decides where each lands.
                        result = string.Format(GetSpecialOfferNoteAccordingToType(), OfferQty, (IsDiscountPercentage ? string.Format(" {0}%", Discount) : string.Format(" {0} {1}", Discount, InMemoryDataRepository.GetInMemoryDataRepository().DefaultCurrencyItem.LocalizedName)), GrantQty);
                        break;
                    }
                case SpecialOfferType.BOGSE:
                    {
                        result = string.Format(GetSpecialOfferNoteAccordingToType(), OfferQty, (IsDiscountPercentage ? string.Format(" {0}%", Discount) : string.Format(" {0} {1}", Discount, InMemoryDataRepository.GetInMemoryDataRepository().DefaultCurrencyItem.LocalizedName)), GrantQty);
                        break;
                    }
                case SpecialOfferType.Bundle:
                    {
                        result = string.Format(GetSpecialOfferNoteAccordingToType(), (IsDiscountPercentage ? string.Format(" {0}%", Discount) : string.Format(" {0} {1}", Discount, InMemoryDataRepository.GetInMemoryDataRepository().DefaultCurrencyItem.LocalizedName)));
                        break;
                    }
                case SpecialOfferType.SXGD:
                    {
                        // SXGD and SGP lead with the spent amount in currency, then the discount;
                        // SGP also passes GrantQty. A null OfferSpentAmount formats as an empty
                        // string before the currency name.
                        result = string.Format(GetSpecialOfferNoteAccordingToType(), string.Format(" {0} {1}", OfferSpentAmount, InMemoryDataRepository.GetInMemoryDataRepository().DefaultCurrencyItem.LocalizedName), (IsDiscountPercentage ? string.Format(" {0}%", Discount) : string.Format(" {0} {1}", Discount, InMemoryDataRepository.GetInMemoryDataRepository().DefaultCurrencyItem.LocalizedName)));
                        break;
                    }
                case SpecialOfferType.SGP:
                    {
                        result = string.Format(GetSpecialOfferNoteAccordingToType(), string.Format(" {0} {1}", OfferSpentAmount, InMemoryDataRepository.GetInMemoryDataRepository().DefaultCurrencyItem.LocalizedName), (IsDiscountPercentage ? string.Format(" {0}%", Discount) : string.Format(" {0} {1}", Discount, InMemoryDataRepository.GetInMemoryDataRepository().DefaultCurrencyItem.LocalizedName)), GrantQty);
                        break;
                    }
                case SpecialOfferType.Slides:
                    {
                        // The Slides template is used without arguments; its percentage or fixed
                        // variant is chosen in GetSpecialOfferNoteAccordingToType.
                        result = string.Format(GetSpecialOfferNoteAccordingToType());
                        break;
                    }
                default:
                    {
                        result = string.Empty;
                        break;
                    }
            }

            return result;
        }

        [JsonIgnore, Ignore]
        public string TypeText => GetSpecialOfferType();

        /// <summary>
        /// Uses Name in right-to-left layouts or when LatinName is blank, otherwise LatinName.
        /// </summary>
        [JsonIgnore, Ignore]
        public string NameText => Configuration.IsRtl() || string.IsNullOrWhiteSpace(LatinName) ? Name : LatinName;


        private string GetSpecialOfferType()
        {
            string result = string.Empty;

            switch (Type)
            {
                case SpecialOfferType.Discount:
                    {
                        result = Resources.AppResources.DiscountOfferType;
                        break;
                    }
                case SpecialOfferType.BOGO:
                    {
                        result = Resources.AppResources.BOGOOfferType;
                        break;
                    }
                case SpecialOfferType.BOGSE:
                    {
                        result = Resources.AppResources.BOGSEOfferType;
                        break;
                    }
                case SpecialOfferType.Bundle:
                    {
                        result = Resources.AppResources.BundleOfferType;
                        break;
                    }
                case SpecialOfferType.SGP:
                    {
                        result = Resources.AppResources.SGPOfferType;
                        break;
                    }
                case SpecialOfferType.SXGD:
                    {
                        result = Resources.AppResources.SXGDOfferType;
                        break;
                    }
                case SpecialOfferType.Slides:
                    {
                        result = Resources.AppResources.SlidesOfferType;
                        break;
                    }
                default:
                    {
                        result = string.Empty;
                        break;
                    }
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string unless Type is Slides and the GUID matches a slide. A slide with
        /// FromQty 5 and ToQty 10 gives the range text with "5" and "10"; a ToQty of null or 0
        /// means no upper bound and gives the open-ended text with "5" alone.
        /// </summary>
        public string GetAppliedSlideText(Guid SpecialOfferSlideGUID)
        {
            string result = string.Empty;

            if (Type == SpecialOfferType.Slides)
            {
                var slide = SpecialOfferSlides.Where(s => s.GUID == SpecialOfferSlideGUID).FirstOrDefault();
                if (slide != null)
                {
                    if (slide.ToQty != null && slide.ToQty != 0)
                    {
                        result = string.Format(Resources.AppResources.AppliedSlideText, string.Format("{0}", slide.FromQty), string.Format("{0}", slide.ToQty));
                    }
                    else
                    {
                        result = string.Format(Resources.AppResources.AppliedSlideMoreText, string.Format("{0}", slide.FromQty));
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// OfferQty and GrantQty fill the BOGO and BOGSE notes; GrantQty is also what GetGrantQty
        /// returns for every type except Bundle.
        /// </summary>
        public double OfferQty { get; set; }
        public double GrantQty { get; set; }

        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }


        public bool? IsTimeLinkedToDate { get; set; }

        /// <summary>
        /// Spending threshold shown in the SXGD and SGP notes and used by IsCloseToOffer.
        /// </summary>
        public float? OfferSpentAmount { get; set; }

        /// <summary>
        /// Reads StartDate and EndDate with .Value before any branch, so both must be set whenever
        /// this is called. Returns false on a blocked weekday.
        /// </summary>
        public bool CheckDateTimeValidaty()
        {
            var currentDate = DateTime.Now.Date;
            var currentTime = DateTime.Now.TimeOfDay;
            var endDate = EndDate.Value.Date;
            var startDate = StartDate.Value.Date;

            // isDateAndTimeRanges also requires IsDateRange, so an offer with a time range but no
            // date range reaches none of the returns below and yields false.
            bool isDateAndTimeRanges = IsDateRange && IsTimeRange;
            bool isOnlyDateRange = IsDateRange && !IsTimeRange;
            if (IsSpecialOfferActiveInCurrentDay())
            {
                // The result hinges on IsTimeLinkedToDate.IsTrue(); every other case takes the
                // unlinked branch below.
                if (IsTimeLinkedToDate.IsTrue())
                {
                    if (isDateAndTimeRanges)
                    {
                        // When time is linked to date, the times bound only the first and last
                        // days. For example, with a start of the 1st at 18:00 and an end of the
                        // 3rd at 09:00: any time is valid on the 2nd, only from 18:00 on the 1st,
                        // and only until 09:00 on the 3rd. If both are the same day, both bounds
                        // apply.
                        return (startDate < currentDate && endDate > currentDate) || (startDate == currentDate && IsStartTimeValid() && (endDate != currentDate || IsEndTimeValid()))
                                || (endDate == currentDate && IsEndTimeValid() && (startDate != currentDate || IsStartTimeValid()));
                    }
                    else if (isOnlyDateRange)
                    {
                        return IsCurrentDateValid();
                    }
                }
                else if (!IsTimeLinkedToDate.IsTrue())
                {
                    if (isDateAndTimeRanges)
                    {
                        // Unlinked times apply on every day of the range: for dates 1st to 3rd and
                        // times 09:00 to 17:00, 12:00 on the 2nd passes and 18:00 on the 2nd
                        // fails.
                        return IsCurrentDateValid() && IsStartTimeValid() && IsEndTimeValid();
                    }
                    else if (isOnlyDateRange)
                    {
                        return IsCurrentDateValid();
                    }
                }

            }
            return false;
        }


        /// <summary>
        /// Compares date parts only, inclusive at both ends: start 1st and end 3rd pass on the 1st,
        /// 2nd and 3rd.
        /// </summary>
        private bool IsCurrentDateValid()
        {
            var currentDate = DateTime.Now.Date;
            var endDate = EndDate.Value.Date;
            var startDate = StartDate.Value.Date;

            return startDate <= currentDate && endDate >= currentDate;
        }

        /// <summary>
        /// A missing EndTime puts no upper bound; only the time of day is compared, inclusive, so
        /// the date part of EndTime plays no role.
        /// </summary>
        private bool IsEndTimeValid()
        {
            var currentTime = DateTime.Now.TimeOfDay;
            return !EndTime.HasValue || EndTime.Value.TimeOfDay >= currentTime;
        }

        /// <summary>
        /// A missing StartTime puts no lower bound; the comparison is inclusive and uses only the
        /// time of day.
        /// </summary>
        private bool IsStartTimeValid()
        {
            var currentTime = DateTime.Now.TimeOfDay;
            return !StartTime.HasValue || StartTime.Value.TimeOfDay <= currentTime;
        }

        /// <summary>
        /// If no weekday flag is true every day is allowed. Otherwise today's name is taken in the
        /// en-US culture so it matches the property names Saturday to Friday on any device locale;
        /// only a value that prints as "False" blocks the day, so a null flag for today still
        /// allows it.
        /// </summary>
        public bool IsSpecialOfferActiveInCurrentDay()
        {
            var weekDaysPermissionts = Saturday.IsTrue() || Sunday.IsTrue() || Monday.IsTrue() || Tuesday.IsTrue() || Wednesday.IsTrue() || Thursday.IsTrue() || Friday.IsTrue();

            if (weekDaysPermissionts)
            {
                string currentWeekDay = DateTime.Now.ToString("dddd", new CultureInfo("en-US"));

                var permissionInCurrentWeekDay = this.GetPropertyValue(currentWeekDay)?.ToString();

                if (permissionInCurrentWeekDay != null && permissionInCurrentWeekDay == false.ToString())
                {
                    return false;
                }
            }
            return true;
        }

        private string GetSpecialOfferNoteAccordingToType()
        {
            switch (Type)
            {
                case SpecialOfferType.Discount:
                    {
                        return Resources.AppResources.DiscountSpecialOfferNote;
                    }
                case SpecialOfferType.BOGO:
                    {
                        return Resources.AppResources.BOGOSpecialOfferNote;
                    }
                case SpecialOfferType.BOGSE:
                    {
                        return Resources.AppResources.BOGSESpecialOfferNote;
                    }
                case SpecialOfferType.Bundle:
                    {
                        return Resources.AppResources.BundleSpecialOfferNote;
                    }
                case SpecialOfferType.SGP:
                    {
                        return Resources.AppResources.SGPSpecialOfferNote;
                    }
                case SpecialOfferType.SXGD:
                    {
                        // The value-multiplies template is chosen only when
                        // IsAppliedOnValueMultiplies is true; null or false gives the plain SXGD
                        // template.
                        return (!IsAppliedOnValueMultiplies.HasValue || !IsAppliedOnValueMultiplies.Value)
                            ? Resources.AppResources.SXGDSpecialOfferNote
                            : Resources.AppResources.SXGDSpecialOfferNoteValueMultiplies;
                    }
                case SpecialOfferType.Slides:
                    {
                        return IsDiscountPercentage
                            ? Resources.AppResources.SlidesSpecialOfferNotePercentage
                            : Resources.AppResources.SlidesSpecialOfferNoteFixed;
                    }
                default:
                    {
                        return string.Empty;
                    }

            }
        }

        /// <summary>
        /// The note has three parts: a days text, a time text and a dates text. They are placed
        /// into the SpecialOfferDateTime template in an order that depends on whether times are set
        /// and linked to dates.
        /// </summary>
        private string GetSpecialOfferTimeDateNote()
        {
            if (!IsDateRange && !IsTimeRange)
                return string.Empty;

            // Any selected day gives the days prefix plus the names joined by " AND " in
            // right-to-left layouts or " , " otherwise; GetSelectedDays has already put AND before
            // the last name in that case.
            string specialOfferDays = Saturday.Value || Sunday.Value || Monday.Value || Tuesday.Value || Wednesday.Value || Thursday.Value || Friday.Value
                ? Resources.AppResources.SpecialOfferDays + " " + string.Join(" " + (Configuration.IsRtl() ? Resources.AppResources.AND : ",") + " ", GetSelectedDays())
                : Resources.AppResources.SpecialOfferAllWeekDays;

            string specialOfferTime = string.Empty;

            // Linked times are written with their dates: start time on the start date, then end
            // time on the end date, both through the SpecialOfferInStartDate template.
            if(IsTimeRange && StartTime.HasValue && EndTime.HasValue && IsTimeLinkedToDate.HasValue && IsTimeLinkedToDate.Value)
            {
                specialOfferTime = string.Format(Resources.AppResources.SpecialOfferStartTime, StartTime.Value.ToFormattedDate(false, true)) + " "
                    + string.Format(Resources.AppResources.SpecialOfferInStartDate, StartDate.Value.ToFormattedDate(true,false)) + " "
                    + string.Format(Resources.AppResources.SpecialOfferEndTime, EndTime.Value.ToFormattedDate(false, true)) +" "
                    + string.Format(Resources.AppResources.SpecialOfferInStartDate,EndDate.Value.ToFormattedDate(true,false));
            }
            else if(IsTimeRange && StartTime.HasValue && EndTime.HasValue && IsTimeLinkedToDate.HasValue && !IsTimeLinkedToDate.Value)
            {
                specialOfferTime = string.Format(Resources.AppResources.specialOfferBetweenTimes ,StartTime.Value.ToFormattedDate(false,true) ,EndTime.Value.ToFormattedDate(false,true));
            }

            string specialOfferDates = string.Empty;
            // A "between dates" text is used only in left-to-right layouts with unlinked start and
            // end times; every other case writes start date and until-end-date texts.
            if(!Configuration.IsRtl() && IsTimeRange && StartTime.HasValue && EndTime.HasValue && IsTimeLinkedToDate.HasValue && !IsTimeLinkedToDate.Value)
            {
                specialOfferDates = string.Format(Resources.AppResources.specialOfferBetweenDates , StartDate.Value.ToFormattedDate(true, false) ,EndDate.Value.ToFormattedDate(true,false));
            }
            else
            {
                specialOfferDates = string.Format(Resources.AppResources.SpecialOfferStartDate, StartDate.Value.ToFormattedDate(true, false)) + " "
                           + string.Format(Resources.AppResources.SpecialOfferUntilEndDate, EndDate.Value.ToFormattedDate(true, false));
            }


            string note = string.Empty;
            // Linked times already carry their dates, so the dates part is left out; unlinked
            // times lead, followed by days and dates; with no times at all, days and dates are
            // used. Any other mix, such as only one time set, leaves the note empty.
            if (IsTimeRange && StartTime.HasValue && EndTime.HasValue && IsTimeLinkedToDate.HasValue && IsTimeLinkedToDate.Value)
            {
                note = string.Format(Resources.AppResources.SpecialOfferDateTime, specialOfferDays, specialOfferTime, string.Empty);
            }
            else if (IsTimeRange && StartTime.HasValue && EndTime.HasValue && IsTimeLinkedToDate.HasValue && !IsTimeLinkedToDate.Value)
            {
                note = string.Format(Resources.AppResources.SpecialOfferDateTime, specialOfferTime, specialOfferDays,specialOfferDates);
            }
            else if (!StartTime.HasValue && !EndTime.HasValue)
            {
                note = string.Format(Resources.AppResources.SpecialOfferDateTime, specialOfferDays, specialOfferDates, string.Empty);
            }

            return note;
        }

        /// <summary>
        /// Days are listed Saturday through Friday. This is called only when at least one flag is
        /// true, so after AND is appended the list has at least two entries and the swap below
        /// moves AND in front of the last day name.
        /// </summary>
        private List<string> GetSelectedDays()
        {
            List<string> days = new List<string>();

            if (Saturday.Value)
                days.Add(Resources.AppResources.Saturday);

            if (Sunday.Value)
                days.Add(Resources.AppResources.Sunday);

            if (Monday.Value)
                days.Add(Resources.AppResources.Monday);

            if (Tuesday.Value)
                days.Add(Resources.AppResources.Tuesday);

            if (Wednesday.Value)
                days.Add(Resources.AppResources.Wednsday);

            if (Thursday.Value)
                days.Add(Resources.AppResources.Thursday);

            if (Friday.Value)
                days.Add(Resources.AppResources.Friday);

            if (!Configuration.IsRtl())
            {
                days.Add(Resources.AppResources.AND);
                string temp = days[days.Count - 2];
                days[days.Count - 1] = temp;
                days[days.Count - 2] = Resources.AppResources.AND;
            }

            return days;
        }


        /// <summary>
        /// Works only when notification is enabled. The threshold is half of OfferSpentAmount: with
        /// 200, an SGP spend of 120 and a total of 150 give true, while a total of 200 gives false.
        /// A null OfferSpentAmount makes both comparisons false.
        /// </summary>
        public bool IsCloseToOffer(double spendingAmountForSGPOffer, double spendingAmount)
        {
            if (IsNotifyWhenclosetoOffer.HasValue && IsNotifyWhenclosetoOffer.Value)
            {
                double? spendingClosetAmount = OfferSpentAmount * 50 / 100;

                return spendingClosetAmount < spendingAmountForSGPOffer && OfferSpentAmount > spendingAmount;
            }

            return false;
        }


        /// <summary>
        /// First looks for a group entry whose ItemGUID matches directly, then searches the
        /// RelatedGroups of entries of type Group; true on the first match.
        /// </summary>
        public bool IsGroupHasOffer(Guid groupGuid)
        {
            List<SpecialOfferGroup> groups;

            if (this.SpecialOfferGroups.Any(sg => sg.ItemGUID == groupGuid))
                return true;
            else
            {
                groups = this.SpecialOfferGroups.Where(g => g.SpecialOfferGrpType == SpecialOfferGroupType.Group).ToList();
                foreach (var group in groups)
                {
                    if (group.RelatedGroups.Any(g => g.RelatedItemGuid == groupGuid))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Switched items never match. The lookup uses this offer's GUID and the item's MatGuid,
        /// which must have a value, and a found group counts only if the item meets its unit-price
        /// conditions.
        /// </summary>
        public SpecialOfferGroup GetSpecialOfferGroupContainsMaterial(TicketItemViewModel item)
        {
            if (item.IsSwitchedItem)
                return null;

            SpecialOfferGroup offerGroup = SpecialOffersService.GetOfferGroupByItemGuid(this.GUID, item.MatGuid.Value, false, false);
            if (offerGroup != null && offerGroup.IsItemSatisfayOfferUnitPriceConditions(item))
                return offerGroup;

            return null;
        }


        /// <summary>
        /// An item belongs to the offer side when its matching group is an offer group, and to the
        /// grant side below when it is not.
        /// </summary>
        public bool DoesItemSatisfiesOfferConditions(TicketItemViewModel item)
        {
            SpecialOfferGroup group = GetSpecialOfferGroupContainsMaterial(item);

            return group != null && group.IsOfferGroup;
        }


        public bool DoesItemSatisfiesGrantConditions(TicketItemViewModel item)
        {
            SpecialOfferGroup group = GetSpecialOfferGroupContainsMaterial(item);

            return group != null && !group.IsOfferGroup;
        }



        public bool DoesItemSatisfiesSpecialOfferConditions(TicketItemViewModel item, bool isOfferGroup = true)
        {
            return isOfferGroup ? DoesItemSatisfiesOfferConditions(item) : DoesItemSatisfiesGrantConditions(item);
        }



        /// <summary>
        /// Concatenates child materials of every group on the chosen side in group order; a
        /// material reached through two groups appears twice.
        /// </summary>
        public List<Material> GetMaterialsOfSpecialOffer(bool isOffer)
        {
            List<Material> materials = new List<Material>();
            var groups = this.SpecialOfferGroups.Where(g => g.IsOfferGroup == isOffer).ToList();

            foreach (var group in groups)
            {
                materials.AddRange(group.GetChildMaterials());
            }

            return materials;
        }

        public List<Material> GetMaterialsWithoutSubItems(bool isOffer)
        {
            List<Material> materials = new List<Material>();
            var groups = this.SpecialOfferGroups.Where(g => g.IsOfferGroup == isOffer).ToList();

            foreach (var group in groups)
            {
                materials.AddRange(group.GetChildMaterialsWithoutSubItems());
            }

            return materials;
        }

        /// <summary>
        /// These three methods pass this offer's GUID with the caller's paging, filter and side
        /// arguments straight to SpecialOffersService.
        /// </summary>
        public List<CellViewModel> GetSpecialOfferMaterials(int pageIndex,int rows, string filterName, bool isRtl, bool isOfferGroup)
        {
            return SpecialOffersService.GetSORelatedMaterial(this.GUID, pageIndex, rows, filterName, isRtl,isOfferGroup);
        }

        public List<CellViewModel> GetSpecialOfferCompundMaterials(Guid parentItemGUID, bool isOfferGroup)
        {
            return SpecialOffersService.GetSOCompundMaterials(this.GUID, parentItemGUID, isOfferGroup);
        }

        public int GetSpecialOfferMaterialCount(string filterName, bool isOfferGroup)
        {
            return SpecialOffersService.GetSORelatedMaterialCount(this.GUID, filterName, isOfferGroup);
        }

        /// <summary>
        /// Returns Guid.Empty when no group matches or the matching group is on the other side.
        /// </summary>
        public Guid GetItemGroupGuid(TicketItemViewModel ticketItem, bool isOfferGroup = true)
        {
            var group = GetSpecialOfferGroupContainsMaterial(ticketItem);
            if (group != null && group.IsOfferGroup == isOfferGroup)
            {
                return group.SpecialOfferGroupItemGuid;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Bundle offers take the quantity of the grant-side group whose item GUID matches, or 0 if
        /// none matches, it is an offer group, or Qty is null; every other type returns the
        /// offer-wide GrantQty for any item.
        /// </summary>
        public double GetGrantQty(Guid itemGuid)
        {
            if (Type.Equals(SpecialOfferType.Bundle))
            {
                SpecialOfferGroup group = this.SpecialOfferGroups.Where(g => g.SpecialOfferGroupItemGuid == itemGuid).FirstOrDefault();
                if (group != null && !group.IsOfferGroup && group.Qty.HasValue)
                {
                    return group.Qty.Value;
                }
            }
            else
            {             
                return this.GrantQty;
            }
            return 0;
        }

        /// <summary>
        /// Public fields assigned outside this class; the matching, material and slide methods
        /// above read them without null checks.
        /// </summary>
        public List<SpecialOfferGroup> SpecialOfferGroups;
        public List<SpecialOfferMaterialCondition> SpecialOfferMaterialConditions;
        public List<SpecialOfferSlide> SpecialOfferSlides;

        #endregion

    }
}
