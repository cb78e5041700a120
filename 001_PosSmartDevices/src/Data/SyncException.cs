/*
 * Signals a failed synchronization step and, depending on which constructor is used, either logs
 * it to the local database or shows it to the user. The option-based constructor prefixes the
 * message with the option name and maps the option to a patch group through GetPatchType. It then
 * starts InsertException, which saves a SynchronizationException row through
 * SqlLiteDataRepository.SyncExceptionService without waiting for the save to finish. The
 * message-based constructor stores an optional reason and can show an error alert through
 * AlertManager. It records no row and leaves the option and patch at their defaults.
 */
using Acr.UserDialogs;
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using System;
using Syncfusion.Data.Extensions;
using PosSmartDevices.Data;

namespace PosSmartDevices.Data
{
    [Serializable]
    public class SyncException : Exception
    {
        /// <summary>
        /// Only the message-based constructor sets this; an exception built from a sync option
        /// leaves it null.
        /// </summary>
        public string m_Reason { get; private set; }

        private string m_Message;
        private SynchronizationOptionType m_Option;
        private SyncPatchType m_Patch;

        /// <summary>
        /// Example: SyncDrivers with message "timeout" gives the base Message "SyncDrivers
        /// timeout", while the stored row keeps just "timeout" with patch Order. With the default
        /// empty message, the base Message ends in a trailing space.
        /// </summary>
        public SyncException(SynchronizationOptionType syncOptions, string message = "") : base(syncOptions.ToString() +" "+ message)
        {
            m_Message = message;
            m_Option = syncOptions;
            m_Patch = GetPatchType(syncOptions);
            InsertException();
        }
        public SyncException(string errorMessage, bool displayErrorMessage = false, string reason = "") : base(errorMessage)
        {
            m_Reason = reason;
            if (displayErrorMessage) DisplayErrorMessage(errorMessage);
        }
        /// <summary>
        /// Because this is async void, the constructor returns as soon as Add starts awaiting the
        /// lock, so the exception can be thrown and caught before its row is written.
        /// </summary>
        async void InsertException()
        {
            var exception = new SynchronizationException()
            {
                Patch = m_Patch.ToString(),
                Option = m_Option.ToString(),
                Message = m_Message
            };

            await SqlLiteDataRepository.SyncExceptionService.Add(exception);
        }
        /// <summary>
        /// This is called from inside the constructor, so the alert appears when the exception is
        /// created, whether or not it is later thrown or caught.
        /// </summary>
        private void DisplayErrorMessage(string errorMessage)
        {
            AlertManager.DisplayAlert("Error", errorMessage, "Ok");

        }
        private string GetErrorMessage(SynchronizationOptionType syncOptions)
        {

            return "Exception [" + syncOptions.ToString() + "]: " + Message;
        }

        /// <summary>
        /// Several options share one patch group. For example, SyncPosStation, SyncShopInfo and
        /// SyncOptions all map to Station, while SyncDrivers and SyncDeliveryArea map to Order.
        /// </summary>
        public SyncPatchType GetPatchType(SynchronizationOptionType option)
        {
            switch (option)
            {
                case SynchronizationOptionType.SyncPosStation:
                    return SyncPatchType.Station;
                case SynchronizationOptionType.SyncCloseShiftDifferencesAccount:
                    return SyncPatchType.Station;
                case SynchronizationOptionType.SyncShopInfo:
                    return SyncPatchType.Station;
                case SynchronizationOptionType.SyncUser:
                    return SyncPatchType.User;
                case SynchronizationOptionType.SyncUserPermission:
                    return SyncPatchType.User;
                case SynchronizationOptionType.SyncBillTypes:
                    return SyncPatchType.Bill;
                case SynchronizationOptionType.SyncReturnSalesOptions:
                    return SyncPatchType.Bill;
                case SynchronizationOptionType.SyncOrderOptions:
                    return SyncPatchType.Order;
                case SynchronizationOptionType.SyncSalesmen:
                    return SyncPatchType.General;
                case SynchronizationOptionType.SyncDrivers:
                    return SyncPatchType.Order;
                case SynchronizationOptionType.SyncDeliveryArea:
                    return SyncPatchType.Order;
                case SynchronizationOptionType.SyncCodingInfo:
                    return SyncPatchType.General;
                case SynchronizationOptionType.SyncBankCards:
                    return SyncPatchType.General;
                case SynchronizationOptionType.SyncOptions:
                    return SyncPatchType.Station;
                case SynchronizationOptionType.SyncCustomerOptions:
                    return SyncPatchType.Customer;
                case SynchronizationOptionType.SyncReturnCopounSettings:
                    return SyncPatchType.Bill;
                case SynchronizationOptionType.SyncSegment:
                    return SyncPatchType.Material;
                case SynchronizationOptionType.IsGroupsChecked:
                    return SyncPatchType.Material;
                case SynchronizationOptionType.SyncNewMaterials:
                    return SyncPatchType.Material;
                case SynchronizationOptionType.SyncModifiedMaterials:
                    return SyncPatchType.Material;
                case SynchronizationOptionType.IsMaterialImageChecked:
                    return SyncPatchType.MaterialImages;
                case SynchronizationOptionType.IsCustomersChecked:
                    return SyncPatchType.Customer;
                case SynchronizationOptionType.IsAccountsChecked:
                    return SyncPatchType.Customer;
                case SynchronizationOptionType.IsExchangeChecked:
                    return SyncPatchType.Exchange;
                case SynchronizationOptionType.IsPrintChecked:
                    return SyncPatchType.Print;
                case SynchronizationOptionType.IsSpecialOffersChecked:
                    return SyncPatchType.SpecialOffers;



                // Any option without its own case falls back to Station, the same group used for
                // station-level options.
                default:
                    return SyncPatchType.Station;
            }
        }
    }
}
