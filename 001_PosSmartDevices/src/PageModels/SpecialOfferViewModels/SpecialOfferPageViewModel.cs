/*
 * Builds the list of expandable rows for the special-offers page. Each row wraps one SpecialOffer
 * in a details grid bound to its own SpecialOfferViewModel. LoadDate either shows every offer that
 * the station manager reports as having available quantity, or a narrower set. That set holds the
 * offers a ticket is close to reaching, plus notifying SXGD offers when the current ticket carries
 * no special offer. Close-to-applied offers are looked up by GUID, grouped by type with duplicates
 * dropped, and then emitted type by type into one shared result list.
 */
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Controls.ExpandableContentView;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.SpecialOffers;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.SpecialOffers;

namespace PosSmartDevices.PageModels.SpecialOfferViewModels
{
    public class SpecialOfferPageViewModel : ViewModelBase
    {
        #region Properties
        private StationSpecialOfferManager stationSpecialOfferManager => StationSpecialOfferManager.GetStationSpecialOfferManager();

        private string _pagePositionText;
        public string PagePositionText
        {
            get { return _pagePositionText; }
            set { SetProperty(ref _pagePositionText, value); }
        }
        #endregion

        /// <summary>
        /// If GetSpecialOffersWithAvailableQty returns null, the result is empty even when
        /// close-to-applied offers exist, because every branch sits inside that check. An empty
        /// list is returned, never null.
        /// </summary>
        public List<ExpandableContentViewSource> LoadDate(List<TicketSpecialOffer> ticketSpecialOfferCloseToApplied = null, bool isAllOffersShown = true)
        {
            List<ExpandableContentViewSource> vResult = new List<ExpandableContentViewSource>();
            List<SpecialOffer> vSpecialOffers = stationSpecialOfferManager.GetSpecialOffersWithAvailableQty();

            if (vSpecialOffers != null)
            {
                if (!isAllOffersShown)
                {
                    if (ticketSpecialOfferCloseToApplied != null && ticketSpecialOfferCloseToApplied.Count > 0)
                        SetSpecialOffersCloseTobeApplied(ticketSpecialOfferCloseToApplied, vResult);

                    // SXGD offers are added after the close-to-applied groups, and only while no
                    // offer is attached to the current ticket. They come from the
                    // available-quantity list, not the full list.
                    if (InMemoryDataRepository.CurrentTicket.SpecialOfferGUID.IsNullOrEmpty())
                        SetSpecificSpecialOffer(vSpecialOffers.Where(o => o.Type == SpecialOfferType.SXGD && o.IsNotifyWhenclosetoOffer == true).ToList(), vResult);
                }
                else
                {
                    SetSpecificSpecialOffer(vSpecialOffers, vResult);
                }
            }
            return vResult;
        }
        private void SetSpecialOffersCloseTobeApplied(List<TicketSpecialOffer> ticketSpecialOfferCloseToApplied, List<ExpandableContentViewSource> vResult)
        {
            List<SpecialOffer> vAllSpecialOffers = stationSpecialOfferManager.GetSpecialOffers();
            List<SpecialOffer> bogoSpecialOffers = new List<SpecialOffer>();
            List<SpecialOffer> bogseSpecialOffers = new List<SpecialOffer>();
            List<SpecialOffer> bundleSpecialOffers = new List<SpecialOffer>();
            List<SpecialOffer> sgpSpecialOffers = new List<SpecialOffer>();
            List<SpecialOffer> slideSpecialOffers = new List<SpecialOffer>();
            // Only entries flagged for notification are used. Types outside the five cases, such
            // as SXGD, fall through the switch and are ignored here.
            foreach (TicketSpecialOffer item in ticketSpecialOfferCloseToApplied.Where(s => s.IsNotifyWhenSpecialOfferCloseToApplied == true))
            {
                switch (item.SpecialOfferType)
                {
                    case SpecialOfferType.BOGO:
                        // Skips a GUID already collected for this type. For example, ticket
                        // entries BOGO A, SGP B and BOGO A give bogo [A] and sgp [B]. The offer
                        // must also carry the same type in the full list to be added.
                        if (bogoSpecialOffers.FirstOrDefault(so => so.GUID == item.SpecialOfferGuid) == null)
                            bogoSpecialOffers.AddRange(vAllSpecialOffers.Where(t => t.GUID == item.SpecialOfferGuid && t.Type == SpecialOfferType.BOGO));
                        break;
                    case SpecialOfferType.Slides:
                        if (slideSpecialOffers.FirstOrDefault(so => so.GUID == item.SpecialOfferGuid) == null)
                            slideSpecialOffers.AddRange(vAllSpecialOffers.Where(t => t.GUID == item.SpecialOfferGuid && t.Type == SpecialOfferType.Slides));
                        break;
                    case SpecialOfferType.BOGSE:
                        if (bogseSpecialOffers.FirstOrDefault(so => so.GUID == item.SpecialOfferGuid) == null)
                            bogseSpecialOffers.AddRange(vAllSpecialOffers.Where(t => t.GUID == item.SpecialOfferGuid && t.Type == SpecialOfferType.BOGSE));
                        break;
                    case SpecialOfferType.Bundle:
                        if (bundleSpecialOffers.FirstOrDefault(so => so.GUID == item.SpecialOfferGuid) == null)
                            bundleSpecialOffers.AddRange(vAllSpecialOffers.Where(t => t.GUID == item.SpecialOfferGuid && t.Type == SpecialOfferType.Bundle));
                        break;
                    case SpecialOfferType.SGP:
                        if (sgpSpecialOffers.FirstOrDefault(so => so.GUID == item.SpecialOfferGuid) == null)
                            sgpSpecialOffers.AddRange(vAllSpecialOffers.Where(t => t.GUID == item.SpecialOfferGuid && t.Type == SpecialOfferType.SGP));

                        break;
                }
            }
            // Output is ordered by type (BOGO, Slides, BOGSE, Bundle, SGP), not by the order of
            // the ticket entries.
            SetSpecificSpecialOffer(bogoSpecialOffers, vResult);
            SetSpecificSpecialOffer(slideSpecialOffers, vResult);
            SetSpecificSpecialOffer(bogseSpecialOffers, vResult);
            SetSpecificSpecialOffer(bundleSpecialOffers, vResult);
            SetSpecificSpecialOffer(sgpSpecialOffers, vResult);
        }

        /// <summary>
        /// Appends one row per offer, in input order. Each row gets a new SpecialOfferViewModel, so
        /// rows share no view-model state.
        /// </summary>
        private void SetSpecificSpecialOffer(List<SpecialOffer> specialOffers, List<ExpandableContentViewSource> vResult)
        {
            foreach (var item in specialOffers)
            {
                ExpandableContentViewSource vContentViewSource = new ExpandableContentViewSource
                {
                    Name = item.NameText,
                    Type = item.TypeText,
                    ContentItems = new ExpandableDetailsGrid
                    {
                        BindingContext = new SpecialOfferViewModel(item),
                        IsTicketItem = false,
                        NoteOfferText = item.Note,
                        ExtraNoteOfferText = item.ExtraNote,
                        TypeOffer = item.Type
                    }
                };
                vResult.Add(vContentViewSource);
            }
        }
    }
}
