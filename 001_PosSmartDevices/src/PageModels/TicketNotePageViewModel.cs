/*
 * Holds one editable note text for a view to bind to; every assignment to Note passes its backing
 * field and value to the base class's SetProperty.
 */
using PosSmartDevices.Common;

namespace PosSmartDevices.PageModels
{
    public class TicketNotePageViewModel : BindableBase
    {
        private string _note;
        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                SetProperty(ref _note, value);
            }
        }

        public TicketNotePageViewModel()
        {
        }
    }
}
