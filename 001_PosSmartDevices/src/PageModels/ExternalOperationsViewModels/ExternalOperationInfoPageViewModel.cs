/*
 * Edits the type of a shared external operation. The constructor copies the operation's IsPayment
 * flag into paymentss as 1 or 0. GetExternalOperationIsPayment later writes that value back.
 * GetTransactionsTypes turns the operation's Transactions into radio items and leaves each item's
 * enabled state to the operation.
 */
using PosSmartDevices.Controls.CustomControls;
using CustomRadioButton = PosSmartDevices.Controls.CustomControls.CustomRadioButton;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.Base;
using System.Collections.Generic;

namespace PosSmartDevices.PageModels.ExternalOperationsViewModels
{
    public class ExternalOperationInfoPageViewModel : ViewModelBase
    {
        public ExternalOperationPageViewModel ExternalOperation { get; set; }
        public ExternalOperationInfoPageViewModel(ExternalOperationPageViewModel externalOperationViewModel)
        {
            ExternalOperation = externalOperationViewModel;
            SetExternalOperationIsPayment();
        }

        /// <summary>
        /// Backing field for paymentss; it holds the payment flag as 1 for payment and 0 otherwise
        /// while the page edits it.
        /// </summary>
        private int _payments;

        public int paymentss
        {
            get
            {
                return _payments;
            }
            set
            {
                SetProperty(ref _payments, value);
            }
        }

        private bool _canChangeExternalOperationType;
        public bool CanChangeExternalOperationType
        {
            get { return _canChangeExternalOperationType; }
            set { SetProperty(ref _canChangeExternalOperationType, value); }
        }

        public void SetExternalOperationIsPayment()
        {
            paymentss = ExternalOperation.CurrentExternalOperation.IsPayment ? 1 : 0;
        }

        /// <summary>
        /// Nothing writes back automatically: the operation keeps its old IsPayment until this
        /// runs. Only 1 maps to true, so 0, 2 or -1 all become false.
        /// </summary>
        public void GetExternalOperationIsPayment()
        {
            ExternalOperation.CurrentExternalOperation.IsPayment = paymentss == 1;
        }

        /// <summary>
        /// Each transaction's key becomes the item value and its value the label.
        /// ExternalOperation.IsItemEnabled is asked separately for every key.
        /// </summary>
        public List<CustomRadioButton.RadioGroupItemSource> GetTransactionsTypes()
        {
            var tempList = new List<CustomRadioButton.RadioGroupItemSource>();
            foreach (var tran in ExternalOperation.Transactions)
            {
                var tempItem = new CustomRadioButton.RadioGroupItemSource
                {
                    Value = tran.Key,
                    Text1 = tran.Value,
                    IsEnabled = ExternalOperation.IsItemEnabled(tran.Key)
                };
                tempList.Add(tempItem);
            }

            return tempList;
        }
    }
}
