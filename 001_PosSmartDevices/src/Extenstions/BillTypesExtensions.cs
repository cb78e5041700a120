namespace PosSmartDevices.Extenstions
{
    using PosSmartDevices.Common;

    public static class BillTypesExtensions
    {
        /// <summary>
        /// Maps a ticket type and order type to the localized bill type; sales orders that are not
        /// Normal count as Canceled, and unknown ticket types map to Normal.
        /// </summary>
        public static int GetBillTypeCode(int ticketType, int orderType)
        {
            switch (ticketType)
            {                
                case (int)BillType.Sales:
                    if (orderType == (int)OrderType.Normal)
                        return (int)BillTypeLocalized.Normal;
                    
                    return (int)BillTypeLocalized.Canceled;
                case (int)BillType.Return:
                    return (int)BillTypeLocalized.Return;
                case (int)BillType.QuickServeTicket:
                    return (int)BillTypeLocalized.QuickServeTicket;
                case (int)BillType.Offer:
                    return (int)BillTypeLocalized.Offer;
                default:
                    return (int)BillTypeLocalized.Normal;
            }
        }
    }
}
