/*
 * Keys for each item a print design can place, with explicit numbers grouped in ranges by section:
 * header, line break and tax keys below 10, POS and ticket info from 10, item lines from 50,
 * totals from 100, footer from 120, customer from 200, delivery from 300 and order summaries from
 * 400. Gaps between the ranges leave numbers free, so a key can be added inside its section
 * without shifting any other value.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum PrintSectionItemKey
    {
        #region Header
        PosLogo = 1,
        PosName = 2,
        ExtraText=3,
        #endregion
        /// <summary>
        /// These two generic line break keys sit between the header and tax keys; several later
        /// ranges also have their own line break key.
        /// </summary>
        LineBreak=4,
        LineBreakForItems=5,
        #region TaxInfo
        /// <summary>
        /// Values 8 and 9 belong to no member; the POS info keys resume at 10.
        /// </summary>
        TaxNo=6,
        TaxNoCode=7,
        #endregion
        #region POSInfo
        PosUser=10,
        PosCode=11,
        #endregion
        #region Ticket-Info
        ShiftCode=12,
        TicketCode=13, 
        TicketNumber=14,
        TicketDate=15,
        TicketTime=16,
        TicketNote=17,
        TicketSalesmanName=18,
        TicketSalesmanCostCenterName=19,
        TicketCodeBarcode=20,
        TicketNumberBarcode=21,
        TicketType=22,
        LineBreakForTicketInfo=23,
        OrderType=24,
        TicketOrderNumber=25,
        SRCouponExpiryDate=26,
        SRCouponValue=27,
        SalesPerson=28,
        SRCouponExpiryDays=29,
        TaxLocation=30,
        TicketTaxNo=31,
        TicketTaxCode=32,
        TicketDeliveryTime=33,
        TicketDeliveryDate=34,
        TicketAddressName=35,
        OrderPaymentType=36,
        #endregion
        #region Ticket-ItemInfo
        ItemName = 50,
        ItemNet = 51,
        ItemUnit = 52,
        ItemPrice=53,
        ItemQty=54,
        ItemValue=55,
        ItemDiscount=56,
        ItemAddition=57,
        ItemTax=58,
        ItemSerialNumbers=59,
        ItemCode=60,
        LineBreakForMaterialInfo=61,
        POS_Num =62,
        POS_Name =63,
        ItemComposite=64,
        #endregion
        #region Ticket-Totals
        ItemsTotal=100,
        ItemsDiscountTotal=101,
        ItemsAdditionTotal=102,
        TicketDiscount=103,
        TicketAddition=104,
        TotalDiscount=105,
        TotalAddition=106,
        TotalTax=107,
        ExchangeSalesReturnNet=108,
        ItemsValueNet=109,
        ItemsCount=110,
        ItemsQtyTotal=111,
        /// <summary>
        /// ItemTaxCode is numbered 112, inside the totals range rather than the item range.
        /// </summary>
        ItemTaxCode=112,
        DownPayment = 113,
        DeliveryFee = 114,
        LineBreakForTotal=115,
        #endregion
        #region Ticket-Footer
        /// <summary>
        /// Footer keys start at 120, after the totals range ends at 115.
        /// </summary>
        ExtraFooterText =120,
        PosCardLocationImage=121,
        PosCardAddress=122,
        #endregion

        #region Customer-Info
        /// <summary>
        /// Customer keys run from 200 to 229, the last being the customer line break.
        /// </summary>
        CustomerName=200,
        CustomerLatinName=201,
        CustomerPrefix=202,
        CustomerSuffix=203,
        CustomerAccountCode=204,
        CustomerAccountName=205,
        CustomerAccountLatinName=206,
        CustomerNationality=207,
        CustomerAddressName=208,
        CustomerNotes=209,
        CustomerCountry=210,
        CustomerCity=211,
        CustomerArea=212,
        CustomerStreet=213,
        CustomerZipCode=214,
        CustomerPOBox=215,
        CustomerBulidingNumber=216,
        CustomerFloorNumber=217,
        CustomerDetails=218,
        CustomerPhone1=219,
        CustomerPhone2=220,
        CustomerMobile=221,
        CustomerPager=222,
        CustomerFax=223,
        CustomerTelex=224,
        CustomerEmail=225,
        CustomerTaxNum=226,
        CustomerTaxCode=227,
        CustomerTaxLocation=228,
        CustomerLineBreak=229,
        #endregion

        #region Ticket-Delivery-Info
        /// <summary>
        /// Delivery keys run from 300 to 302, and order summary keys from 400 to 402.
        /// </summary>
        TicketDriverName=300,
        TicketDeliveryNumber=301,
        LineBreakDelivery=302,
        #endregion
        #region OrderssSummaryInfo

        OrdersValue=400,
        OrdersCount=401,
        LineBreakOrdersSummary=402,
        #endregion
    }
}
