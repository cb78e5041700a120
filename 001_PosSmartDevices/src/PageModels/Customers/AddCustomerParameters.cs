/*
 * Bundles the customer and station Guid passed to AddOrUpdateCustomerAsync.
 */
using PosSmartDevices.Models;
using System;

namespace PosSmartDevices.PageModels.Customers
{
    public class AddCustomerParameters
    {
        public Customer Customer { get; set; }

        public System.Guid StationGuid { get; set; }
    }
}
