/*
 * Wraps an account record for binding, raising change notifications through SetProperty, and
 * produces the display name from either the account or the linked customer. LocalizedName is
 * computed by ToString, which picks the customer's names when a non-empty CustomerGuid is present
 * and the account's names otherwise, preferring the primary name in right-to-left layouts and the
 * Latin name elsewhere.
 */
using System;
using PosSmartDevices.Common;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models.PrintDesigns;
using Xamarin.Forms;


namespace PosSmartDevices.PageModels
{
    public class AccountViewModel:BindableBase
    {
        #region Prperties
        public string AccountCode { get; set; }
        public Guid AccountGuid { get; set; }
        public Guid? CustomerGuid { get; set; }
        public Guid? ParentGuid { get; set; }
        public int? NSons { get; set; }
         string _accountName;
         public string AccountName
        {
            get => _accountName;
            set
            {
                // LocalizedName is derived from this name, so a change must also notify
                // LocalizedName or bound labels keep the old text.
                SetProperty(ref _accountName, value);
                OnPropertyChanged(nameof(LocalizedName));

            }
        }
        string _accountLatinName;
        public string AccountLatinName
        {
            get => _accountLatinName;
            set
            {
                // Same reason as AccountName: LocalizedName reads this value in left-to-right
                // layouts.
                SetProperty(ref _accountLatinName, value);
                OnPropertyChanged(nameof(LocalizedName));
            }
        }
        double? _customerNumber;
        public double? CustomerNumber
        {
            get => _customerNumber;
            set { SetProperty(ref _customerNumber, value); }
        }
        string _customerName;
        public string CustomerName
        {
            get => _customerName;
            set { SetProperty(ref _customerName, value); }
        }
        string _customerLatinName;
        public string CustomerLatinName
        {
            get => _customerLatinName;
            set { SetProperty(ref _customerLatinName, value); }
        }
        string _eMail;
        public string EMail
        {
            get => _eMail;
            set { SetProperty(ref _eMail, value); }
        }
        string _phone1;
        public string Phone1
        {
            get => _phone1;
            set { SetProperty(ref _phone1, value); }
        }
        string _phone2;
        public string Phone2
        {
            get => _phone2;
            set { SetProperty(ref _phone2, value); }
        }
        public string LocalizedName => ToString();
        #endregion

        /// <summary>
        /// A null or Guid.Empty CustomerGuid means the account has no customer, so account names
        /// are used. Example: left-to-right, CustomerGuid null, AccountLatinName blank gives
        /// AccountName; with a CustomerGuid set and CustomerLatinName "X", the result is "X".
        /// </summary>
        public override string ToString()
        {
            string text = string.Empty;
            if (!CustomerGuid.HasValue || CustomerGuid == Guid.Empty)
                text = Configuration.IsRtl() ? AccountName : string.IsNullOrWhiteSpace(AccountLatinName) ? AccountName : AccountLatinName;
            else
                text = Configuration.IsRtl() ? CustomerName : string.IsNullOrWhiteSpace(CustomerLatinName) ? CustomerName : CustomerLatinName;
            return text;
        }
    }
}
