using Microsoft.CSharp.RuntimeBinder;
using PosSmartDevices.Pages.Base;
using System.Runtime.CompilerServices;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
	public partial class TransactionView : ContentViewBase
	{
	}
}
