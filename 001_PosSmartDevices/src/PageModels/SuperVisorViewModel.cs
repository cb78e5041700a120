/*
 * Runs a supervisor-approval popup. A supervisor types a password, which is matched against the
 * in-memory supervisor list, and the view model decides which of the requested permissions that
 * supervisor grants. Reinitialize loads the requested permission ids, the record they apply to and
 * the percentage being approved, then refreshes the header text, which is chosen from the first
 * requested id. When DoneCommand fires, each requested id is checked, and granted ones replace any
 * earlier stored permission for the record through OperationPermissionsService. The full
 * granted/denied map then goes to OnSupervisorApprovalDone.
 */
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Pages.TicketItemsOperations;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public class SuperVisorViewModel : ViewModelBase
    {
        /// <summary>
        /// Permission ids from the last Reinitialize call; null until then. GetPermissions
        /// enumerates it without a null check, so Reinitialize must run before the done command
        /// fires.
        /// </summary>
        EmployeePermissionType[] CommandIdList;

        /// <summary>
        /// Result map reused across approvals: GetPermissions clears and refills it, and the same
        /// instance is handed to OnSupervisorApprovalDone handlers, so its contents change on the
        /// next approval.
        /// </summary>
        Dictionary<EmployeePermissionType, Boolean> CommandPermissions = new Dictionary<EmployeePermissionType, bool>();

        /// <summary>
        /// Popup that RecognizeSuperVisor pushes back after closing the current one; when it is
        /// null, only the pop happens.
        /// </summary>
        TicketItemOperations _ticketItemOperations;

        /// <summary>
        /// Raised with the permission map after approval. It starts as a no-op, but Reinitialize
        /// sets it to null and so drops every handler, which means handlers must be attached after
        /// Reinitialize.
        /// </summary>
        public event Action<Dictionary<EmployeePermissionType, Boolean>> OnSupervisorApprovalDone = (a) => { };

        /// <summary>
        /// Record the approval belongs to; it is stored on every saved permission and is the key
        /// used when older permissions are deleted.
        /// </summary>
        Guid RecordGuid;

        public SuperVisorViewModel()
        {
            // The done button runs the whole check, save and notify sequence in
            // OnSuperVisorApproval.
            DoneCommand = new Command(OnSuperVisorApproval);
        }

        /// <summary>
        /// Prepares the view model for a new request; params lets callers pass one id or several.
        /// The percentage feeds both the ceiling checks in CheckPermissions and the numbers in the
        /// header text. Only SupervisorHeaderText is notified, so the typed password and the
        /// properties derived from it keep their previous values.
        /// </summary>
        public void Reinitialize(Guid recordGuid, double percentage, params EmployeePermissionType[] commandIdList)
        {
            CommandIdList = commandIdList;
            RecordGuid = recordGuid;
            EnteredPercentage = percentage;
            OnSupervisorApprovalDone = null;
            OnPropertyChanged(nameof(SupervisorHeaderText));
        }

        public bool CheckPermissions(EmployeePermissionType commandId)
        {
            // Finds the supervisor whose password, as text, equals the typed one; if two
            // supervisors share a password, the first match wins.
            var superVisor = InMemoryDataRepository.SuperVisors.FirstOrDefault(s => s.Password.ToString() == Password);
            // A command is granted when a supervisor matched and either the percentage is within
            // that supervisor's ceiling for one of the four discount/addition ids, or
            // IsHasPermission allows the id. Example: MaxTicketDiscount 10 with EnteredPercentage
            // 8 grants ChangeTicketDiscount. With 15 the ceiling clause fails and the result rests
            // on IsHasPermission alone. Ceilings are inclusive, so 10 against 10 passes.
            return superVisor != null && ((commandId == EmployeePermissionType.ChangeTicketItemDiscount && superVisor.MaxTicketItemDiscount >= EnteredPercentage) ||
                                          (commandId == EmployeePermissionType.ChangeTicketItemAddition && superVisor.MaxTicketItemAddition >= EnteredPercentage) ||
                                          (commandId == EmployeePermissionType.ChangeTicketDiscount && superVisor.MaxTicketDiscount >= EnteredPercentage) ||
                                          (commandId == EmployeePermissionType.ChangeTicketAddition && superVisor.MaxTicketAddition >= EnteredPercentage) ||
                                          superVisor.IsHasPermission(commandId));
        }

        /// <summary>
        /// Order matters: the map must be filled before it is saved and before handlers read it.
        /// </summary>
        void OnSuperVisorApproval()
        {
            GetPermissions();
            SavePermissions(CommandPermissions);
            OnSupervisorApprovalDone(CommandPermissions);
        }

        void SavePermission(EmployeePermissionType commandId)
        {
            // Records who asked (the current user), who approved (the matched supervisor) and for
            // which record. SuperVisor repeats the password lookup; it is non-null here because
            // this runs only for ids that CheckPermissions granted, and a grant needs a matched
            // supervisor.
            var permission = new OperationPermission()
            {
                GUID = Guid.NewGuid(),
                RecordGUID = RecordGuid,
                EmployeeGUID = CurrentUser.Guid,
                SupervisorGUID = SuperVisor.Guid,
                OperationType = (int?)GetOperationType(commandId),
                PermissionName = commandId.ToString(),
            };

            // Inserts only when no matching entry exists, so repeating a save adds no duplicate
            // row.
            if (!OperationPermissionsService.IsExist(permission))
                OperationPermissionsService.Insert(permission);
        }

        void SavePermissions(Dictionary<EmployeePermissionType, bool> commandPermissions)
        {
            foreach (var commandPermissionPair in commandPermissions)
            {
                // Denied ids are skipped, which leaves any earlier stored permission for them
                // untouched.
                if (commandPermissionPair.Value)
                {
                    // Deleting before inserting keeps a single current approval per record and
                    // permission instead of piling them up.
                    DeletePreviousPermissions(commandPermissionPair.Key);
                    SavePermission(commandPermissionPair.Key);
                }
            }
        }

        void GetPermissions()
        {
            if (CommandPermissions != null)
                CommandPermissions.Clear();

            // Dictionary.Add throws ArgumentException if the same id appears twice in
            // CommandIdList, so callers must pass distinct ids.
            foreach (var commandId in CommandIdList)
                CommandPermissions.Add(commandId, CheckPermissions(commandId));
        }

        public void DeletePreviousPermissions(EmployeePermissionType commandId)
        {
            // Price-change ids go to DeleteChangePricePermissions, which takes only the record
            // guid, rather than being deleted by this id's own name.
            if (IsChangePricePermission(commandId))
            {
                OperationPermissionsService.DeleteChangePricePermissions(RecordGuid);
                return;
            }

            // Other ids are removed by record and enum name, the same text SavePermission stores
            // in PermissionName.
            OperationPermissionsService.Delete(RecordGuid, commandId.ToString());
        }

        /// <summary>
        /// When the typed password matches no supervisor, counts the miss. From the second miss
        /// onward it closes the top popup and, if one is set, pushes the ticket-item operations
        /// popup in its place.
        /// </summary>
        async void RecognizeSuperVisor()
        {
            if (SuperVisor is null)
            {
                RecognitionSuperVisorCount++;
                if (RecognitionSuperVisorCount > 1)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                    if (_ticketItemOperations != null)
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(_ticketItemOperations, true);
                }
            }
        }

        /// <summary>
        /// Maps an id to the OperationType stored on the permission. Ids not listed, such as
        /// ClosingShift, fall through to Ticket.
        /// </summary>
        OperationType GetOperationType(EmployeePermissionType commandId)
        {
            switch (commandId)
            {
                case EmployeePermissionType.ChangeTicketAddition:
                case EmployeePermissionType.ChangeTicketDiscount:
                    return OperationType.Ticket;

                case EmployeePermissionType.ChangeTicketItemAddition:
                case EmployeePermissionType.ChangeTicketItemDiscount:
                case EmployeePermissionType.ChagneUnit:
                case EmployeePermissionType.ChangeWholePrice:
                case EmployeePermissionType.ChangeExportPrice:
                case EmployeePermissionType.ChangeEndUserPrice:
                case EmployeePermissionType.ChangeHalfPrice:
                case EmployeePermissionType.ChangeRetailPrice:
                case EmployeePermissionType.ChangeManualPrice:
                case EmployeePermissionType.ChangeVendorPrice:
                    return OperationType.TicketItem;

                case EmployeePermissionType.AddDeliveryValue:
                case EmployeePermissionType.CancelDeliveryOrder:
                case EmployeePermissionType.CancelOrderFromOrderTab:
                case EmployeePermissionType.CancelOrderFromSearchCustPage:
                case EmployeePermissionType.AddCreditDeliveryOrder:
                    return OperationType.Order;

                case EmployeePermissionType.PayExpense:
                case EmployeePermissionType.PayIncome:
                case EmployeePermissionType.PayToClient:
                case EmployeePermissionType.PayToVendor:
                case EmployeePermissionType.RecieveExpense:
                case EmployeePermissionType.RecieveIncome:
                case EmployeePermissionType.RecieveFromClient:
                case EmployeePermissionType.RecieveFromVendor:
                case EmployeePermissionType.ChangeExternalOperationsCurrVal:
                case EmployeePermissionType.UseCurrInOutTrns:
                    return OperationType.ExternalOperation;
            }

            return OperationType.Ticket;
        }

        string GetSuperVisorApprovalText()
        {
            // With no requested ids the header is empty.
            if (CommandIdList == null || CommandIdList.Count() == 0)
                return string.Empty;

            // Only the first requested id picks the message, and the checks run in this order.
            // Other requested ids appear only through GetCommandText in the formatted branches.
            if (IsChangePricePermission(CommandIdList.First()) || IsChangeUnitPermission(CommandIdList.First()))
                return string.Format(AppResources.SuperVisorApprovalPriceUnitText, GetCommandText(), AppResources.EnterSupervisorPinCode);

            if (IsChangeOrderDeliveryFeeValuePermission(CommandIdList.First()) || IsAddCreditDeliveryOrderPermission(CommandIdList.First()))
                return string.Format(AppResources.SuperVisorApprovalPriceUnitText, GetCommandText(), AppResources.EnterSupervisorPinCode);

            // Cancel-order ids get a fixed message with neither the command list nor the PIN
            // prompt.
            if (IsCancelOrderPermission(CommandIdList.First()))
                return AppResources.NoAuthorityToCancelOrder;

            // Synchronization, employee-closing and forced-close ids share one message, which says
            // there is no supervisor to approve.
            if (IsSynchronizationPermission(CommandIdList.First()) || IsEmployeeClosingPermission(CommandIdList.First()) || IsForcedCloseShiftPermission(CommandIdList.First()))
                return AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor;

            if (IsBlockUserPermission(CommandIdList.First()))
                return AppResources.SectionPermission;

            // These shift and closed-transaction branches append the PIN prompt by concatenation
            // instead of formatting it in.
            if (IsCloseShiftPermission(CommandIdList.First()))
                return AppResources.ClosingShiftMissingAuthority + AppResources.EnterSupervisorPinCode;

            if (IsUnCloseShiftPermission(CommandIdList.First()))
                return AppResources.UnClosingShiftMissingAuthority + AppResources.EnterSupervisorPinCode;

            if (IsPreviewClosedTransactionsPermission(CommandIdList.First()))
                return AppResources.PreviewClosedTransactionsMissingAuthority + AppResources.EnterSupervisorPinCode;

            if (IsReprintClosedTransactionsPermission(CommandIdList.First()))
                return AppResources.ReprintClosedTransactionsMissingAuthority + AppResources.EnterSupervisorPinCode;

            if (IsReturnOrExchangePermission(CommandIdList.First()))
                return AppResources.MaterialTransactionOfferPermissionMsgTitle;

            if (IsExternalTransactioPermission(CommandIdList.First()))
                return string.Format(AppResources.SuperVisorApprovalPriceUnitText, GetCommandText(), AppResources.EnterSupervisorPinCode);

            // Any id not matched above, including the four discount/addition ids, falls to the
            // generic format with the command list.
            return string.Format(AppResources.SuperVisorApprovalPriceUnitText, GetCommandText(), AppResources.EnterSupervisorPinCode);
        }

        /// <summary>
        /// Percentage being approved; it is compared with the supervisor's ceilings and shown
        /// rounded in the command text.
        /// </summary>
        public double EnteredPercentage { get; set; }

        public bool HasPermission { get; internal set; }

        /// <summary>
        /// True as soon as any password is typed, even one that matches nobody; SuperVisorFound is
        /// the flag for a real match.
        /// </summary>
        public bool IsSuperVisorKnown => !string.IsNullOrEmpty(Password);

        /// <summary>
        /// Red only for the unknown-supervisor text; an empty name, when nothing is typed, keeps
        /// the normal colour.
        /// </summary>
        public Color SuperVisorNameTextColor => SuperVisorName == AppResources.SuperVisorUnknown ? Color.Red : ApplicationResourceDictionary.DarkBlue;

        public string SupervisorHeaderText => GetSuperVisorApprovalText();

        public PosEmployee SuperVisor => InMemoryDataRepository.SuperVisors.FirstOrDefault(sV => sV.Password.ToString() == Password);

        /// <summary>
        /// The active image needs a name that is neither empty nor the unknown text, which happens
        /// only when a supervisor matched.
        /// </summary>
        public ImageSource SuperVisorImageSource => !string.IsNullOrEmpty(SuperVisorName) && SuperVisorName != AppResources.SuperVisorUnknown ? ImageResourceExtension.GetImageSource("Supervisor.png") : ImageResourceExtension.GetImageSource("DisabledSuperVisor.png");

        public bool SuperVisorFound => SuperVisor != null;

        public string SuperVisorName
        {
            get
            {
                // Returns empty instead of throwing when the repository or its supervisor list is
                // not loaded.
                if (InMemoryDataRepository == null || InMemoryDataRepository.SuperVisors == null)
                    return string.Empty;

                var superVisor = InMemoryDataRepository.SuperVisors.FirstOrDefault(sV => sV.Password.ToString() == Password);
                if (superVisor != null)
                    return superVisor.ToString();

                // Something was typed but matched nobody, so the unknown text is shown; the final
                // empty return covers an empty password.
                if (superVisor == null && !string.IsNullOrEmpty(Password))
                    return AppResources.SuperVisorUnknown;

                return string.Empty;
            }
        }

        string password;
        public string Password
        {
            get => password;
            set
            {
                // Each derived property below repeats the supervisor lookup when read, so each
                // needs its own change notification whenever the password changes.
                SetProperty(ref password, value);
                OnPropertyChanged(nameof(SuperVisor));
                OnPropertyChanged(nameof(IsSuperVisorKnown));
                OnPropertyChanged(nameof(SuperVisorFound));
                OnPropertyChanged(nameof(SuperVisorName));
                OnPropertyChanged(nameof(SuperVisorNameTextColor));
                OnPropertyChanged(nameof(SuperVisorImageSource));
            }
        }

        string password0;
        public string Password0
        {
            get => password0;
            set
            {
                // Password0 through Password3 only store and notify; no property in this class is
                // derived from them.
                SetProperty(ref password0, value);
            }
        }

        string password1;
        public string Password1
        {
            get => password1;
            set
            {
                SetProperty(ref password1, value);
            }
        }

        string password2;
        public string Password2
        {
            get => password2;
            set
            {
                SetProperty(ref password2, value);
            }
        }

        string password3;
        public string Password3
        {
            get => password3;
            set
            {
                SetProperty(ref password3, value);
            }
        }

        /// <summary>
        /// Count of failed lookups raised by RecognizeSuperVisor; Reinitialize does not reset it.
        /// </summary>
        int recognitionSuperVisorCount = 0;

        public int RecognitionSuperVisorCount
        {
            get => recognitionSuperVisorCount;
            set => SetProperty(ref recognitionSuperVisorCount, value);
        }

        /// <summary>
        /// Joins the display name of each requested id with " ,". Example: ChangeTicketItemDiscount
        /// at 7.456 followed by ChagneUnit gives the discount text showing 7.46, then " ,", then
        /// the change-unit text. An empty name adds nothing, and when it comes first the next name
        /// gets no leading separator.
        /// </summary>
        public string GetCommandText()
        {
            string text = string.Empty;

            foreach (var commandId in CommandIdList)
                text += (text == string.Empty ? string.Empty : " ,") + GetCommandNameText(commandId);

            return text;
        }

        private string GetCommandNameText(EmployeePermissionType commandId)
        {
            switch (commandId)
            {
                // Discount and addition names embed the percentage rounded to two decimals, so
                // 7.456 becomes 7.46; the item and ticket variants share the same text.
                case EmployeePermissionType.ChangeTicketItemDiscount: return string.Format(AppResources.SuperVisorDiscountText, Math.Round(EnteredPercentage, 2));
                case EmployeePermissionType.ChangeTicketItemAddition: return string.Format(AppResources.SuperVisorAdditionText, Math.Round(EnteredPercentage, 2));
                case EmployeePermissionType.ChangeTicketAddition: return string.Format(AppResources.SuperVisorAdditionText, Math.Round(EnteredPercentage, 2));
                case EmployeePermissionType.ChangeTicketDiscount: return string.Format(AppResources.SuperVisorDiscountText, Math.Round(EnteredPercentage, 2));
                case EmployeePermissionType.ChangeWholePrice:
                case EmployeePermissionType.ChangeVendorPrice:
                case EmployeePermissionType.ChangeExportPrice:
                case EmployeePermissionType.ChangeEndUserPrice:
                case EmployeePermissionType.ChangeHalfPrice:
                case EmployeePermissionType.ChangeRetailPrice:
                case EmployeePermissionType.ChangeManualPrice: return AppResources.ChangePrice;
                case EmployeePermissionType.ChagneUnit: return AppResources.ChangeUnit;
                case EmployeePermissionType.AddDeliveryValue: return AppResources.PermissionAreaDeliveryFees;
                case EmployeePermissionType.AddCreditDeliveryOrder: return AppResources.PermissionAddCreditDeliveryOrder;
                case EmployeePermissionType.PayExpense: return AppResources.PayExpenseExternalOperation;
                case EmployeePermissionType.PayIncome: return AppResources.PayIncomeExternalOperation;
                case EmployeePermissionType.PayToClient: return AppResources.PayToClientExternalOperation;
                case EmployeePermissionType.PayToVendor: return AppResources.PayToVendorExternalOperation;
                case EmployeePermissionType.RecieveExpense: return AppResources.RecieveExpenseExternalOperation;
                case EmployeePermissionType.RecieveIncome: return AppResources.RecieveIncomeExternalOperation;
                case EmployeePermissionType.RecieveFromClient: return AppResources.RecieveFromClientExternalOperation;
                case EmployeePermissionType.RecieveFromVendor: return AppResources.RecieveFromVendorExternalOperation;
                case EmployeePermissionType.ChangeExternalOperationsCurrVal: return AppResources.ExternalOperationsCurrencyValue;
                case EmployeePermissionType.UseCurrInOutTrns: return AppResources.ExternalOperationsCurrency;
            }
            // Ids without a display name, such as ClosingShift, give an empty string.
            return string.Empty;
        }

        /// <summary>
        /// The seven price ids; they drive both the header choice and the shared delete path in
        /// DeletePreviousPermissions.
        /// </summary>
        bool IsChangePricePermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.ChangeWholePrice ||
                   commandId == EmployeePermissionType.ChangeVendorPrice ||
                   commandId == EmployeePermissionType.ChangeExportPrice ||
                   commandId == EmployeePermissionType.ChangeEndUserPrice ||
                   commandId == EmployeePermissionType.ChangeHalfPrice ||
                   commandId == EmployeePermissionType.ChangeRetailPrice ||
                   commandId == EmployeePermissionType.ChangeManualPrice;
        }

        bool IsChangeUnitPermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.ChagneUnit;
        }

        bool IsChangeOrderDeliveryFeeValuePermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.AddDeliveryValue;
        }

        bool IsCancelOrderPermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.CancelOrderFromSearchCustPage ||
                   commandId == EmployeePermissionType.CancelOrderFromOrderTab ||
                   commandId == EmployeePermissionType.CancelDeliveryOrder;
        }

        bool IsSynchronizationPermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.UpdateMatsAndPrices ||
                   commandId == EmployeePermissionType.UpdateClients ||
                   commandId == EmployeePermissionType.UpdateAccounts ||
                   commandId == EmployeePermissionType.UpdateExchangePrices ||
                   commandId == EmployeePermissionType.UpdateOffers ||
                   commandId == EmployeePermissionType.UpdatePrintSettings ||
                   commandId == EmployeePermissionType.BackToConnectionSettings;
        }

        /// <summary>
        /// Syncronization and EditPrintersSettings map to the section-permission message in the
        /// header.
        /// </summary>
        bool IsBlockUserPermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.Syncronization ||
                   commandId == EmployeePermissionType.EditPrintersSettings;
        }

        bool IsCloseShiftPermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.ClosingShift;
        }

        bool IsUnCloseShiftPermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.UnClosingShift;
        }

        /// <summary>
        /// The shift-money transfer and receipt-number ids share the no-supervisor message with the
        /// synchronization and forced-close ids.
        /// </summary>
        bool IsEmployeeClosingPermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.TransferShiftMoney ||
                   commandId == EmployeePermissionType.ShowRecieptNoWindow ||
                   commandId == EmployeePermissionType.EnterRecieptNo;
        }

        bool IsReprintClosedTransactionsPermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.PrintClosedTransactions;
        }

        bool IsPreviewClosedTransactionsPermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.ReviewClosedTransactions;
        }

        bool IsForcedCloseShiftPermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.ForcedCloseShift;
        }

        bool IsReturnOrExchangePermission(EmployeePermissionType commandId)
        {
            // Exchange and sales-return ids get the material-transaction offer title as their
            // header.
            return commandId == EmployeePermissionType.Change || commandId == EmployeePermissionType.SalesReturn;
        }

        bool IsAddCreditDeliveryOrderPermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.AddCreditDeliveryOrder;
        }

        /// <summary>
        /// The same ten ids that GetOperationType classes as ExternalOperation.
        /// </summary>
        bool IsExternalTransactioPermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.PayExpense ||
                   commandId == EmployeePermissionType.PayIncome ||
                   commandId == EmployeePermissionType.PayToClient ||
                   commandId == EmployeePermissionType.PayToVendor ||
                   commandId == EmployeePermissionType.RecieveExpense ||
                   commandId == EmployeePermissionType.RecieveIncome ||
                   commandId == EmployeePermissionType.RecieveFromClient ||
                   commandId == EmployeePermissionType.RecieveFromVendor ||
                   commandId == EmployeePermissionType.ChangeExternalOperationsCurrVal ||
                   commandId == EmployeePermissionType.UseCurrInOutTrns;
        }
    }
}
