/*
 * Supplies a Syncfusion data grid style whose header text color is always the application's dark
 * blue resource.
 */
using PosSmartDevices.Utilities.Syncfusion.Styles;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

using PosSmartDevices.Utilities;

namespace PosSmartDevices.Pages.ReportViews
{
    public class CustomGridStyle : DataGridStyle
    {
        public override Color GetHeaderForegroundColor()
        {
            return ApplicationResourceDictionary.DarkBlue;
        }
    }
}
