using Syncfusion.SfChart.XForms;

namespace PosSmartDevices.Controls.CustomControls
{
    /// <summary>
    /// Custom SfChart control
    /// </summary>
    public class CustomSfChart: SfChart
    {
    }
}
