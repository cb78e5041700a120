/*
 * Lets the user spend an existing return coupon or return card as payment. The entered code is
 * looked up online by OnVerify, and on success SetReturnCoupon fills in the amount, expiry and
 * customer name from the returned coupon. Coupon and PaymentValue together decide whether the
 * verify or the delete button is enabled, and OnDelete clears everything back. A duplicate-code
 * result goes to HandelDublicateCoupon subscribers instead of being shown as an error.
 */
using System;
using static PosSmartDevices.Data.DataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Resources;

using Xamarin.Forms;

using static PosSmartDevices.Extenstions.NumberFormatExtensions;

namespace PosSmartDevices.PageModels.PaymentMethodsViewModels
{
    public class RecieveReturnCouponPaymentMethod : ReturnCouponPaymentMethod
    {
        public string _code;
        public string _customerNameText;
        public POSSDReturnCoupon _coupon;
        public Command OnVerifyCommand { get; set; }
        public Command OnDeleteCommand { get; set; }
        public string Code
        {
            get => _code;

            set
            {
                SetProperty(ref _code, value);
            }
        }
        public string CustomerNameText
        {
            get => _customerNameText;

            set
            {
                SetProperty(ref _customerNameText, value);
            }
        }
        public override string PaymentMethodText => CouponType == CouponType.Coupon ? AppResources.ReturnCouponText + "  (" + CurrencyItem.LocalizedName + ")" :
                                                                                     AppResources.ReturnCardText + " (" + CurrencyItem.LocalizedName + ")";

        public string EnterCodeText => CouponType == CouponType.Coupon ? AppResources.EnterCopunCode : AppResources.EnterCardCode;
        public string InvalidCouponCodeText => CouponType == CouponType.Coupon ? AppResources.InvalidCouponCode : AppResources.InvalidCardCode;
        public string UsedCopunCodeText => CouponType == CouponType.Coupon ? AppResources.UsedCopunCode : AppResources.UsedCardCode;
        public string ReturnCouponExpiredText => CouponType == CouponType.Coupon ? AppResources.ReturnCouponExpired : AppResources.ReturnCardExpired;
        /// <summary>
        /// Verify is enabled only when no coupon is set and the payment is zero; Delete is always
        /// the exact opposite.
        /// </summary>
        public bool IsVerifyButtonEnable => Coupon == null && PaymentValue == 0;
        public bool IsDeleteButtonEnable => !IsVerifyButtonEnable;

        public POSSDReturnCoupon Coupon
        {
            get => _coupon;
            set
            {
                SetProperty(ref _coupon, value);
                OnPropertyChanged(nameof(IsVerifyButtonEnable));
                OnPropertyChanged(nameof(IsDeleteButtonEnable));
            }
        }

        public event Action HandelDublicateCoupon = delegate { };

        /// <summary>
        /// The base constructor receives ReadOnlyReturnCoupon, which maps to CouponType 1 and skips
        /// the station expiry presets. CouponType can still be replaced afterwards, as Clone does.
        /// </summary>
        public RecieveReturnCouponPaymentMethod() : base(PaymentMethods.ReadOnlyReturnCoupon)
        {
            PaymentMethodType = PaymentMethods.ReadOnlyReturnCoupon;
            OnVerifyCommand = new Command(OnVerify);
            OnDeleteCommand = new Command(OnDelete);
        }
        /// <summary>
        /// The initializer runs after the parameterless constructor, so the clone gets its own
        /// commands. TempRemain adds back this method's own contribution. For example, ticketNet
        /// 100, totalRecieved 80 and PaymentValue 10 at CurrencyVal 1 give 30. StoredPaymentValue
        /// records the payment value at the moment of cloning.
        /// </summary>
        public RecieveReturnCouponPaymentMethod Clone(double totalRecieved, double ticketNet) => new RecieveReturnCouponPaymentMethod
        {
            Guid = Guid,
            CurrencyItem = CurrencyItem.Copy(),
            CurrentTicket = CurrentTicket,
            CheckNumberText = CheckNumberText,
            PaymentMethodName = PaymentMethodName,
            PaymentMethodType = PaymentMethodType,
            CouponType = CouponType,
            BackgroundImageUrl = BackgroundImageUrl,
            TempRemain = ticketNet - totalRecieved + PaymentValue * CurrencyItem.CurrencyVal,
            PaymentValue = PaymentValue,
            TicketNet = ticketNet,
            TotalRecieved = totalRecieved,
            ExpireDaysCount = ExpireDaysCount,
            Code = Code,
            ExpireDate = ExpireDate,
            CustomerNameText = CustomerNameText,
            Coupon = Coupon,
            IsCustomerBalanceVisible = IsCustomerBalanceVisible,
            StoredPaymentValue = PaymentValue
        };

        /// <summary>
        /// With no internet connection it returns silently. The code is converted to Western Arabic
        /// numerals before the lookup. A null result clears Coupon without a message and leaves
        /// PaymentValue as it was. Invalid, used and expired results clear both and show the card
        /// or coupon wording for the current CouponType.
        /// </summary>
        public async void OnVerify()
        {
            if (!await IsInternetConnected(false)) return;
            var code = Code.ConvertToWesternArabicNumerals();
            var coupon = await PosSmartDevices.Data.DataRepository.ReturnCouponsService.GetCoupon(code, CouponType);
            if (coupon == null)
            {
                Coupon = null;
                return;
            }
            switch (coupon.Status)
            {
                case ReturnCouponResultStatus.DublicatedCouponCode:
                    HandelDublicateCoupon();
                    return;
                case ReturnCouponResultStatus.Invalid:
                    Coupon = null;
                    PaymentValue = 0;
                    ErrorMessageRequest(InvalidCouponCodeText);
                    break;
                case ReturnCouponResultStatus.Used:
                    Coupon = null;
                    PaymentValue = 0;
                    ErrorMessageRequest(UsedCopunCodeText);
                    break;
                case ReturnCouponResultStatus.Expired:
                    Coupon = null;
                    PaymentValue = 0;
                    ErrorMessageRequest(ReturnCouponExpiredText);
                    break;
                case ReturnCouponResultStatus.Success:
                    SetReturnCoupon(coupon.Coupon);
                    break;
            }
        }
        /// <summary>
        /// ExpiryDays and TransactionDate must have values, or .Value throws. ExpireDate is the
        /// transaction date plus the expiry days, so a 30-day coupon expires 30 days after its
        /// transaction. The code is shown back in localized form, and the customer name is read
        /// through CustomersService.
        /// </summary>
        public void SetReturnCoupon(POSSDReturnCoupon coupon)
        {
            Coupon = coupon;
            ExpireDaysCount = coupon.ExpiryDays.Value;
            PaymentValue = coupon.Amount;
            Code = coupon.Code.ToLocalizedString();
            ExpireDate = coupon.TransactionDate.Value.AddDays(ExpireDaysCount);
            CustomerNameText = PosSmartDevices.Data.SqlLiteDataRepository.CustomersService.GetCustomerName(coupon.CustomerGUID);
        }
        /// <summary>
        /// Resets every field SetReturnCoupon filled, which re-enables the verify button; the
        /// payment is zeroed before Coupon, whose change raises the button states.
        /// </summary>
        public void OnDelete()
        {
            PaymentValue = 0;
            Coupon = null;
            ExpireDaysCount = 0;
            Code = string.Empty;
            ExpireDate = DateTime.MinValue;
            CustomerNameText = string.Empty;
        }
    }
}
