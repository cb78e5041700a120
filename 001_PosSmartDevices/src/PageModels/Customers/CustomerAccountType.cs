/*
 * Holds a choice between saving the customer in a new or an existing account, defaulting to new,
 * and raises Done when DoneCommand executes.
 */
using PosSmartDevices.Common;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.Customers
{
    public class CustomerAccountType : BindableBase
    {
        /// <summary>
        /// The empty lambda lets Done() run without a null check.
        /// </summary>
        public event System.Action Done = () => { };

        public CustomerAccountType()
        {
            SaveCustomerInNewAccount = true;
            SaveCustomerInExistsAccount = false;
            DoneCommand = new Command(OnDone);
        }
        public bool SaveCustomerInNewAccount { get; set; }

        public bool SaveCustomerInExistsAccount { get; set; }

        public Command DoneCommand { get; set; }

        private void OnDone()
        {
            Done();
        }
    }
}
