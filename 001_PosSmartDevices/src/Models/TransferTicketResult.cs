/*
 * Groups a ticket's GUID and code with its SaveTicketState outcome and an exception message.
 */
using System;

namespace PosSmartDevices.Models
{
    public class TransferTicketResult
    {
        public Guid TicketGuid { get; set; }
        public string TicketCode { get; set; }
        public string ExceptionMessage { get; set; }
        public SaveTicketState SaveState { get; set; }
    }
}
