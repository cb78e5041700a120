/*
 * Five layout sections, declared from report header down to report footer.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum PrintLayoutSectionType
    {
        ReportHeader,
        Header,
        Body,
        Footer,
        ReportFooter
    }
}
