/*
 * Edits a ticket's note in a popup. A view model is seeded with the ticket's current note and the
 * user edits that copy; OnDone then writes it back to the ticket and closes the popup.
 */
using PosSmartDevices.Pages.Base;
using PosSmartDevices.PageModels;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Buttons;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
	[XamlCompilation(XamlCompilationOptions.Skip)]
	public partial class TicketNotePage : PopupPageBase
    {
        TicketViewModel _ticket;

        public TicketNotePage(TicketViewModel ticket)
        {
            InitializeComponent();
            Initialize(ticket);
        }

        public void Initialize(TicketViewModel ticket)
        {
            _ticket = ticket;
            var viewModel = new TicketNotePageViewModel() { Note = ticket.Note };
            ticketNoteViewModel = viewModel;
            BindingContext = viewModel;
        }

        public TicketNotePageViewModel ticketNoteViewModel { get; private set; }
        

        private void OnDone(object sender, EventArgs e)
        {
            // Until this handler runs, edits stay in the view model and the ticket's note is
            // unchanged.
            _ticket.Note = ticketNoteViewModel.Note;
            PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
