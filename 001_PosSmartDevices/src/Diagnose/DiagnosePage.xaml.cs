/*
 * Defines a popup page whose constructor only loads its XAML and whose Initialize does nothing,
 * and MemoryInfo, which holds free, total and maximum memory and derives used memory as total
 * minus free.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Diagnose
{
    public partial class DiagnosePage : PopupPage
    {
        public DiagnosePage()
        {
            InitializeComponent();
        }
        public void Initialize()
        {
        }
    }

    public class MemoryInfo
    {
        public long FreeMemory { get; set; }
        public long MaxMemory { get; set; }
        public long TotalMemory { get; set; }

        public long UsedMemory => TotalMemory - FreeMemory;

        /// <summary>
        /// Returns a fraction, not a percentage: 300 used of 1000 total gives 0.3. A zero divisor
        /// gives NaN or infinity rather than an exception, as the division is in double.
        /// </summary>
        public double HeapUsage()
        {
            return (double)UsedMemory / TotalMemory;
        }

        public double Usage()
        {
            return (double)UsedMemory / MaxMemory;
        }
    }
}
