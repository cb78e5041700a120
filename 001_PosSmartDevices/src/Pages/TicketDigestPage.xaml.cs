/*
 * Shows a ticket summary popup bound to a view model built from the ticket, and hides one grid row
 * when that view model's tax label is empty.
 */
using PosSmartDevices.Pages.Base;
using PosSmartDevices.PageModels;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
	[XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class TicketDigestPage : PopupPageBase
	{
        TicketDigestPageViewModel _viewModel;

        public TicketDigestPage(TicketViewModel ticket)
        {
            InitializeComponent();            
            Initialize(ticket);
        }

        public void Initialize(TicketViewModel ticket)
        {
            BindingContext = _viewModel = new TicketDigestPageViewModel(ticket);
            if (_viewModel != null)
            {
                // Only an exactly empty TaxLabel collapses childGrid's fourth row to zero height;
                // a null label leaves the row shown.
                if (_viewModel.TaxLabel == string.Empty)
                    childGrid.RowDefinitions[3].Height = 0;
            }
                
        }
	}
}
