/*
 * A money operation recorded against a shift between a debit and a credit account, stored in the
 * ExternalOperation table. The constructor gives each new instance a fresh Guid, expense type,
 * added state, no generation, the debit side selected and no related record. It also reads the
 * default currency from the SQLite repository. Edit-tracking and UI fields are ignored by both
 * SQLite and JSON, and ResetEditMode resets the edit-tracking ones. Two getters pick account names
 * by layout direction, and Copy clones the record together with its edit state.
 */
using Newtonsoft.Json;
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.Resources;
using SQLite;
using System;

namespace PosSmartDevices.Models
{
    [Table("ExternalOperation")]
    public class ExternalOperationModel
    {
        /// <summary>
        /// Because it calls SetDefaultCurrency, every construction, including the one inside Copy,
        /// reads the default currency from the local database.
        /// </summary>
        public ExternalOperationModel()
        {
            GUID = Guid.NewGuid();
            Type = (int)ExternalOperationType.Expense;
            State = (int)ExternalOperationState.Added;
            GenerateState = (int)ExternalOperationGenerateState.None;
            // Takes the localized resource text current at construction time; it is not refreshed
            // if the language changes later.
            AccountNameText = AppResources.AddAccount;
            IsDebit = true;
            IsPayment = false;
            this.RelatedToGUID = Guid.Empty;
            this.RelatedToType = (int)ExternalOperationsRelatedToType.None;
            this.IsSupervisorApprovalUsed = false;
            ResetEditMode();
            SetDefaultCurrency();
        }

        /// <summary>
        /// If no default currency is found, CurrencyGUID stays Guid.Empty and CurrencyValue stays
        /// 0.
        /// </summary>
        private void SetDefaultCurrency()
        {
            CurrencyItem currencyItem = PosSmartDevices.Data.SqlLiteDataRepository.CurrenciesService.GetDefaultCurrency();
            if (currencyItem != null)
            {
                CurrencyGUID = currencyItem.CurGUID;
                CurrencyValue = currencyItem.CurrencyVal;
            }            
        }

        /// <summary>
        /// Clears the edit-tracking fields. The constructor calls this, so a new model starts with
        /// IsEdit and WasItPayment false and PrevAmount at double.MaxValue rather than 0.
        /// </summary>
        public void ResetEditMode()
        {
            this.IsEdit = false;
            this.PrevAmount = double.MaxValue;
            this.WasItPayment = false;
        }

        [PrimaryKey]
        public Guid GUID { get; set; }
        public int Number { get; set; }
        public Guid ShiftGUID { get; set; }
        public Guid DebitAccountGUID { get; set; }
        public Guid CreditAccountGUID { get; set; }
        public double Amount { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
        public int State { get; set; }
        public bool IsPayment { get; set; }
        public int Type { get; set; }
        public int GenerateState { get; set; }
        public Guid CurrencyGUID { get; set; }
        public double CurrencyValue { get; set; }
        public Guid CustomerGUID { get; set; }
        public string DeviceID { get; set; }

        #region Adjust Kind: Purchase/ExchangeRate
        public Guid RelatedToGUID { get; set; }
        public int RelatedToType {get;set;}
        #endregion
        public string CreditAccountName { get; set; }
        public string DebitAccountName { get; set; }
        public string CreditAccountLatinName { get; set; }
        public string DebitAccountLatinName { get; set; }
        /// <summary>
        /// This and the fields below carry both Ignore and JsonIgnore, so they live only in memory
        /// and are lost when the row is stored or serialized.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public string AccountNameText { get; set; }
        [JsonIgnore]
        [Ignore]
        public bool IsDebit { get; set; }
        [JsonIgnore]
        [Ignore]
        public bool IsEdit { get; set; }
        [JsonIgnore]
        [Ignore]
        public double PrevAmount { get; set; }
        [JsonIgnore]
        [Ignore]
        public bool WasItPayment { get; set; }
        [JsonIgnore]
        [Ignore]
        public bool IsSupervisorApprovalUsed { get; set; }
        

        public string GetDebitAccountName()
        {
            // Returns the Latin name only when the layout is left-to-right and
            // DebitAccountLatinName has non-whitespace text. Otherwise it returns
            // DebitAccountName, which may itself be null.
            return !Configuration.IsRtl() && !string.IsNullOrWhiteSpace(this.DebitAccountLatinName) ? this.DebitAccountLatinName : this.DebitAccountName;
        }

        public string GetCreditAccountName()
        {
            // Same rule as GetDebitAccountName, applied to the credit account.
            return !Configuration.IsRtl() && !string.IsNullOrWhiteSpace(this.CreditAccountLatinName) ? this.CreditAccountLatinName : this.CreditAccountName;
        }
        /// <summary>
        /// The object initializer runs after the constructor, so its values replace the new Guid
        /// and the default currency the constructor set. DeviceID is not copied and comes back
        /// null.
        /// </summary>
        public ExternalOperationModel Copy()
        {
            return new ExternalOperationModel()
            {
                GUID = this.GUID,
                Number = this.Number,
                ShiftGUID = this.ShiftGUID,
                DebitAccountGUID = this.DebitAccountGUID,
                CreditAccountGUID = this.CreditAccountGUID,
                Amount = this.Amount,
                Date = this.Date,
                Note = this.Note,
                State = this.State,
                IsPayment = this.IsPayment,
                Type = this.Type,
                GenerateState = this.GenerateState,
                CurrencyGUID = this.CurrencyGUID,
                CurrencyValue = this.CurrencyValue,
                CreditAccountName = this.CreditAccountName,
                DebitAccountName = this.DebitAccountName,
                CreditAccountLatinName = this.CreditAccountLatinName,
                DebitAccountLatinName = this.DebitAccountLatinName,
                AccountNameText = this.AccountNameText,
                IsDebit = this.IsDebit,
                IsEdit = this.IsEdit,
                PrevAmount = this.PrevAmount,
                WasItPayment = this.WasItPayment,
                CustomerGUID = this.CustomerGUID,
                RelatedToGUID = this.RelatedToGUID,
                RelatedToType = this.RelatedToType,
                IsSupervisorApprovalUsed = this.IsSupervisorApprovalUsed,                
            };
        }
    }
}
