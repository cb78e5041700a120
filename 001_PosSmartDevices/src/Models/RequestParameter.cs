/*
 * Carries device, POS, employee and shift identifiers, along with general flag, integer and string
 * slots named bFld1, intFld1, intFld2, strFld1 and strFld2.
 */
using System;

namespace PosSmartDevices.Models
{
    public class RequestParameter
    {
        public string DeviceId { get; set; }
        public Guid PosGuid { get; set; }
        public Guid EmployeeId { get; set; }
        public Guid ShiftGuid { get; set; }
        public bool bFld1 { get; set; }
        public int intFld1 { get; set; }
        public int intFld2 { get; set; }
        public string strFld1 { get; set; }
        public string strFld2 { get; set; }
    }
}
