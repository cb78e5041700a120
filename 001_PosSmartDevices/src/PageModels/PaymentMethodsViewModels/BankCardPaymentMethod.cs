/*
 * A bank-card payment option that marks itself as the BankCards payment type and can produce a
 * copy with new received and net amounts.
 */
using System;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;

namespace PosSmartDevices.PageModels.PaymentMethodsViewModels
{
    public class BankCardPaymentMethod : PaymentMethod
    {
        #region property
        public BankCard BankCard { get; set; }


        #endregion

        public BankCardPaymentMethod()
        {
            PaymentMethodType = PaymentMethods.BankCards;
        }

        /// <summary>
        /// The copy keeps the identity and display fields and replaces the amounts; expected change
        /// is ticketNet minus totalRecieved, so a net of 50 with 60 received gives -10.
        /// </summary>
        public BankCardPaymentMethod Copy(double totalRecieved, double ticketNet)
        {
            return new BankCardPaymentMethod
            {
                Guid = this.Guid,
                BankCard = this.BankCard,
                CheckNumberText = this.CheckNumberText,
                PaymentMethodName = this.PaymentMethodName,
                PaymentMethodType =this.PaymentMethodType,
                BackgroundImageUrl = this.BackgroundImageUrl,
                TotalRecieved = totalRecieved,
                TicketNet = ticketNet,
                TotalExpectedChange = ticketNet - totalRecieved
            };
        }
    }
}
