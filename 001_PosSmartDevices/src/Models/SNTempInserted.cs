/*
 * Holds an SN string alongside a TicketType number and a MatGuid.
 */
using System;

namespace PosSmartDevices.Models
{
    public class SNTempInserted
    {
        public string SN { get; set; }
        public int TicketType { get; set; }
        public Guid MatGuid { get; set; }
    }
}
