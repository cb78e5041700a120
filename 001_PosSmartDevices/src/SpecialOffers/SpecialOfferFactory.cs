/*
 * Maps a SpecialOfferType to a new offer handler, with a fresh instance on every call. None yields
 * the base handler rather than null. Any type not listed yields null, so callers must check the
 * result before using it.
 */
using PosSmartDevices.Enum;

namespace PosSmartDevices.SpecialOffers
{
    public class SpecialOfferFactory
    {
        public static ISpecialOffer Create(SpecialOfferType type)
        {
            switch (type)
            {
                case SpecialOfferType.None:
                    return new BaseSpecialOffer();
                case SpecialOfferType.Discount:
                    return new DiscountSpecialOffer();
                case SpecialOfferType.BOGO:
                    return new BOGOSpecialOffer();
                case SpecialOfferType.BOGSE:
                    return new BOGSESpecialOffer();
                case SpecialOfferType.Bundle:
                    return new BundleSpecialOffer();
                case SpecialOfferType.SXGD:
                    return new SXGDSpecialOffer();
                case SpecialOfferType.SGP:
                    return new SGPSpecialOffer();
                case SpecialOfferType.Slides:
                    return new SlidesSpecialOffer();
                default:
                    return null;
            }
        }
    }
}
