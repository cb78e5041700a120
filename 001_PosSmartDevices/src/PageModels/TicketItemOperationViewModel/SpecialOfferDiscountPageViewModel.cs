/*
 * Prepares the read-only figures shown for a ticket item sold under a special offer. These are the
 * quantity and price under the offer, the discount per unit or as a percentage, the total
 * discount, and the offer's type, name and expandable details. Everything is computed once in the
 * constructor, from the ticket item and from the offer looked up by its GUID. Labels come from the
 * app resources, and later changes to the ticket item are not reflected here.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.PageModels.TicketItemOperationViewModel;

using PosSmartDevices.Enum;
using PosSmartDevices.Common;
using PosSmartDevices.Utilities;
using PosSmartDevices.Services;
using PosSmartDevices.Resources;
using PosSmartDevices.Data;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Controls.ExpandableContentView;
using PosSmartDevices.Extenstions;
using PosSmartDevices.SpecialOffers;
using Rg.Plugins.Popup.Extensions;
using PosSmartDevices.Models;
using System;

namespace PosSmartDevices.PageModels.TicketItemOperationViewModel
{
    public class SpecialOfferDiscountPageViewModel : ViewModelBase
    {

        #region public properties


        public double LabelFontSize { get; set; }
        public double EntryFontSize { get; set; }
        public double QtyUnderOffer { get; set; }
        /// <summary>
        /// The formatted texts are computed on each read, so they follow any later change to the
        /// numeric property behind them.
        /// </summary>
        public string QtyUnderOfferToQtyText
        {
            get => QtyUnderOffer.ToQty();
        }
        public string QtyUnderOfferText { get; set; }
        public double PriceUnderOffer { get; set; }
        public string PriceUnderOfferToPriceText
        {
            get => PriceUnderOffer.ToPrice();
        }
        public string PriceUnderOfferText { get; set; }
        public string Discount { get; set; }
        public string DiscountText { get; set; }
        public double TotalDiscount { get; set; }
        public string TotalDiscountToPriceText
        {
            get => TotalDiscount.ToPrice();
        }
        public string TotalDiscountText { get; set; }
        public string OfferType { get; set; }
        public string OfferName { get; set; }

        public ExpandableDetailsGrid OfferDetails { get; set; }

        #endregion

        #region services 

        /// <summary>
        /// Fetched from GetStationSpecialOfferManager on every access rather than held in a field.
        /// </summary>
        StationSpecialOfferManager specialOfferManager => StationSpecialOfferManager.GetStationSpecialOfferManager();


        #endregion


        #region Constructors

        public SpecialOfferDiscountPageViewModel(TicketItemViewModel ticketItem)
        {

            LabelFontSize = ApplicationResourceDictionary.MediumFontSize;
            EntryFontSize = ApplicationResourceDictionary.MediumFontSize;
            Intialize(ticketItem);
        }

        #endregion

        #region Private Methods

        void Intialize(TicketItemViewModel ticketItem)
        {
            QtyUnderOffer = ticketItem.SpecialOfferQty;
            PriceUnderOffer = ticketItem.PriceUnderOffer;
            // A percentage discount is shown as "% " followed by its value. A value discount is
            // divided by the offer quantity to show the amount per unit: a value of 30 over a
            // quantity of 3 shows the formatted 10.
            Discount = ticketItem.DiscountType == DiscountType.Percentage ? "% " + ticketItem.DiscountValue.ToPrice() : (ticketItem.DiscountValue / ticketItem.SpecialOfferQty).ToPrice();
            TotalDiscount = ticketItem.ValueToDiscount;
            IntializeTextProprities(ticketItem.DiscountType == DiscountType.Percentage);
            // The offer is looked up by the ticket item's SpecialOfferGUID; its type, name, notes
            // and details all come from this one object.
            var ticketItemSlide = specialOfferManager.GetSpecialOfferWithGuid(ticketItem.SpecialOfferGUID);
            // In right-to-left layouts the colon goes before the type text, otherwise after it.
            // OfferName gets a leading space so it stays apart from that label.
            OfferType = Configuration.IsRtl() ? ":" + ticketItemSlide.TypeText : ticketItemSlide.TypeText + ":";
            OfferName = " " + ticketItemSlide.NameText;

            // Text of the slide that was actually applied, chosen by the ticket item's
            // SpecialOfferSlideGUID.
            var applySlideText = ticketItemSlide.GetAppliedSlideText(ticketItem.SpecialOfferSlideGUID);


            // The details grid is bound to a SpecialOfferViewModel of the same offer and is
            // flagged with IsTicketItem.
            OfferDetails = new ExpandableDetailsGrid()
            {
                BindingContext = new SpecialOfferViewModels.SpecialOfferViewModel(ticketItemSlide),
                IsTicketItem = true,
                NoteOfferText = ticketItemSlide.Note,
                ExtraNoteOfferText = ticketItemSlide.ExtraNote,
                TypeOffer = ticketItemSlide.Type,
                AppliedSlideText = applySlideText

            };
        }

        void IntializeTextProprities(bool isDiscountPercentage)
        {
            QtyUnderOfferText = AppResources.QtyUnderOffer;
            PriceUnderOfferText = AppResources.PriceUnderOffer;
            // The discount label matches the way Discount was formatted in Intialize, either as a
            // percentage or as a value.
            DiscountText = isDiscountPercentage ? AppResources.DiscountOfferPercentage : AppResources.DiscountOfferValue;
            TotalDiscountText = AppResources.TotalDiscountOffer;
        }

        #endregion

    }

}
