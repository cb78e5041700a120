/*
 * Plain carrier of the identifiers, integer codes, note texts and driver commission that describe
 * one order state change. It holds no logic, and every property starts at its type's default
 * because the constructor sets nothing.
 */
using System;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    public class OrderChangeStateParameters{
        public Guid DriverGuid { get; set; }
        public Guid TicketGuid { get; set; }
        public Guid ShiftGuid { get; set; }
        public Guid UserGuid { get; set; }
        public int ChangeStateType { get; set; }
        public int NewTicketState { get; set; }
        public int Event { get; set; }
        public string ExternalOperationNote1 { get; set; }
        public string ExternalOperationNote2 { get; set; }
        public string DriverCommissionExternalOperationNote { get; set; }
        public string TransientDriverName { get; set; }
        public double DriverCommissionValue { get; set; }

        public OrderChangeStateParameters()
        {

        }
    }
}
