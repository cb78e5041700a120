/*
 * Turns a TicketViewModel into display values for a special-offer discount ticket. The constructor
 * hands the ticket to Initialize, which copies the spending amount and discount and derives the
 * discountable value, rounding visibility and percentage text. It then fills the label texts,
 * looks the offer up through the station special offer manager and builds an expandable details
 * grid for it. Most properties are plain auto-properties, so their values change only when
 * Initialize runs again.
 */
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Controls.ExpandableContentView;
using System;
using PosSmartDevices.Common;
using PosSmartDevices.SpecialOffers;
using PosSmartDevices.PageModels.SpecialOfferViewModels;

namespace PosSmartDevices.PageModels
{
    public class SpecialOfferDiscountTicketViewModel : ViewModelBase
    {
        public double LabelFontSize { get; set; }
        public double EntryFontSize { get; set; }

        public double PriceUnderOffer { get; set; }
        /// <summary>
        /// Computed on every read from PriceUnderOffer, so it follows later assignments to that
        /// property.
        /// </summary>
        public string PriceUnderOfferToPriceText => PriceUnderOffer.ToPrice();
        public string PriceUnderOfferText { get; set; }
        public string PriceUnderOfferEquation { get; set; }

        public string DiscountableValueText { get; set; }
        public string DiscountableValueEquation { get; set; }

        public string DiscountPercentage { get; set; }

        public double TotalDiscount { get; set; }
        public string TotalDiscountToPriceText => TotalDiscount.ToPrice();
        public string TotalDiscountText { get; set; }
        public string OfferType { get; set; }
        public string OfferName { get; set; }
        public bool IsDiscountPercentage { get; set; }
        public string DiscountableValue { get; set; }
        public ExpandableDetailsGrid OfferDetails { get; set; }



        /// <summary>
        /// Fetched through the static accessor on each read rather than stored.
        /// </summary>
        private StationSpecialOfferManager specialOfferManager
        {
            get => StationSpecialOfferManager.GetStationSpecialOfferManager();
        }
        /// <summary>
        /// Must be set before InitializeTextProprities runs, because it chooses the with-return
        /// equation texts.
        /// </summary>
        private bool isExchangeSaleTicket;

        private bool isRoundingValueVisible;
        public bool IsRoundingValueVisible { get => isRoundingValueVisible; set => isRoundingValueVisible = value; }
        private string roundingValue;
        public string RoundingValue { get => roundingValue; set => roundingValue = value; }

        public SpecialOfferDiscountTicketViewModel(TicketViewModel ticket)
        {
            Initialize(ticket);
        }

        /// <summary>
        /// Public, so it can be called again to load another ticket; every property is overwritten
        /// and a new details grid is built.
        /// </summary>
        public void Initialize(TicketViewModel ticket)
        {
            PriceUnderOffer = ticket.SpendingAmount;
            TotalDiscount = ticket.ValueToDiscount;
            isExchangeSaleTicket = ticket.IsExchangeSaleTicket;
            // Example: subtotal after discount 120 with 20 returned in exchange gives 100.
            var discountableValue = ticket.GetSubTotalAfterDiscount() - ticket.ReturnsValueInExchange;
            // Rounding only shows when the card rounds, the net was rounded and the
            // offer type is SXGD.
            isRoundingValueVisible = InMemoryDataRepository.CurrentPosCard.RoundingType != (int)Enum.RoundingType.NoRounding && ticket.NetIsRounded && ticket.SpecialOfferType == Enum.SpecialOfferType.SXGD;
            // A percentage ticket already stores the percentage in DiscValue; otherwise the ticket
            // works the percentage out itself.
            DiscountPercentage = ticket.IsDiscountPercentage ? ticket.DiscValue.GetPercentage() : ticket.GetDiscountPercentage().GetPercentage();
            // Only computed when rounding is visible; otherwise the text is empty.
            RoundingValue = isRoundingValueVisible ? GetTicketRoudedValue(ticket, discountableValue).ToPrice() : string.Empty;
            DiscountableValue = discountableValue.ToPrice();
            InitializeTextProprities();
            // Requires the ticket to carry a special offer GUID, since .Value throws on a null
            // Nullable.
            var specialOffer = specialOfferManager.GetSpecialOfferWithGuid(ticket.SpecialOfferGUID.Value);
            // The colon goes before the type text in right-to-left layouts and after it otherwise,
            // and the name gets a leading space to separate the two.
            OfferType = Configuration.IsRtl() ? ":" + specialOffer.TypeText : specialOffer.TypeText + ":";
            OfferName = " " + specialOffer.NameText;
            OfferDetails = new ExpandableDetailsGrid()
            {
                BindingContext = new SpecialOfferViewModel(specialOffer),
                IsTicketItem = true,
                NoteOfferText = specialOffer.Note,
                ExtraNoteOfferText = specialOffer.ExtraNote,
                TypeOffer = specialOffer.Type
            };
        }

        private void InitializeTextProprities()
        {
            PriceUnderOfferText = Resources.AppResources.TotalSpendingAmount;
            PriceUnderOfferEquation = isExchangeSaleTicket ? Resources.AppResources.PriceUnderOfferEquationWithReturn: Resources.AppResources.PriceUnderOfferEquation;
            DiscountableValueText = Resources.AppResources.SpecialOfferDiscountableValue;
            DiscountableValueEquation = isExchangeSaleTicket ? Resources.AppResources.DiscountableValueEquationWithReturn : Resources.AppResources.DiscountableValueEquation;
            TotalDiscountText = Resources.AppResources.TotalDiscountOffer;
        }

        private double GetTicketRoudedValue(TicketViewModel ticket, double discountableValue)
        {
            // Percentage case: DiscValue 21, discountable 200 and 10 percent before rounding give
            // 21 - 20 = 1. Amount case: DiscValue 21 minus 20 before rounding also gives 1.
            return ticket.IsDiscountPercentageBeforRounding
                ? ticket.DiscValue - (discountableValue * ticket.DiscountValueBeforRounding / 100)
                : ticket.DiscValue - ticket.DiscountValueBeforRounding;
        }
    }
}
