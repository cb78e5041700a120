/*
 * Builds the data for a shift summary screen. LoadInfo fetches summary rows and merges them into
 * one group per transaction type, or one group per card for bank card rows, each holding
 * per-currency amounts. It then attaches a header row and detail rows to each group and appends
 * computed total groups. Finally it sorts the groups and publishes a display copy. The full data
 * and each group's expanded state live in _allGroups. ExpandedGroups is rebuilt from it on every
 * header tap and carries detail rows only for expanded groups. Details must be added before the
 * totals, because the counts are taken from non-header detail rows.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PosSmartDevices.PageModels
{
    public class ShiftDigestPageViewModel : ViewModelBase
    {

        #region Properties
        /// <summary>
        /// Master list built by LoadInfo. It holds every group with its header and detail rows,
        /// then the appended total groups. Its order matches ExpandedGroups one to one, which
        /// NewGroup_OnHeaderTapped relies on when it maps a tapped group back to its source by
        /// index.
        /// </summary>
        ObservableCollection<ShiftDiegstGroup> _allGroups;
        ObservableCollection<ShiftDiegstGroup> _expandedGroups;
        /// <summary>
        /// Display list bound by the page. UpdateListContent replaces it with a new collection
        /// rather than editing it in place.
        /// </summary>
        public ObservableCollection<ShiftDiegstGroup> ExpandedGroups
        {
            get { return _expandedGroups; }
            set => SetProperty(ref _expandedGroups, value);
        }
        #endregion
        #region Constructor
        public ShiftDigestPageViewModel()
        {
        }
        #endregion
        #region API Methods
        /// <summary>
        /// The three data calls are virtual, so a subclass can supply the summary, detail and rate
        /// lists without the shift service.
        /// </summary>
        public virtual async Task<List<ShiftDiegstGroupTemp>> GetShiftDigestInfo()
        {
            return await DataRepository.ShiftService.GetShiftDigestInfo();           
        }
        public virtual async Task<List<ShiftDiegstDetailItem>> GetShiftDigestDetaislInfo()
        {
            return await DataRepository.ShiftService.GetShiftDigestDetaislInfo();
        }
        public virtual async Task<List<CurrencyItemViewModel>> GetCurrenciesExchangRate()
        {
            return await DataRepository.ShiftService.GetCurrenciesExchangRate();
        }
        #endregion
        /// <summary>
        /// Returns false and leaves both lists as they were when the summary is null or empty.
        /// Otherwise it rebuilds everything in this order: groups, details, totals, sort, display
        /// list. Then it returns true.
        /// </summary>
        public async Task<bool> LoadInfo()
        {
            var sumarizationList = await GetShiftDigestInfo();
            if (sumarizationList == null || sumarizationList.Count == 0)
                return false;

            // A fresh collection on each call, so reloading does not mix in groups from an earlier
            // load.
            this._allGroups = new ObservableCollection<ShiftDiegstGroup>();
            foreach (var item in sumarizationList)
            {
                // The constructor argument is the expanded flag, the same one UpdateListContent
                // passes as item.Expanded, so every group starts collapsed.
                ShiftDiegstGroup group = new ShiftDiegstGroup(false)
                {
                    TransactionGuid = item.TransactionGUID,
                    TransactionsCount = item.TransactionsCount,
                    TransactionType = item.TransactionType,
                    SumTransactionTotal = item.SumTransactionTotal,
                    ExternalTransactionType = (ExternalOperationType)System.Enum.ToObject(typeof(ExternalOperationType), item.ExternalTransactionType),
                    IsPayment = item.IsPayment
                };

                // Bank card rows are grouped by TransactionGuid so each card gets its own group.
                // All other rows are grouped by TransactionType alone.
                if (group.TransactionType != ShiftDigestTransactionType.BankCard)
                {
                    // The note is set on the new group before the lookup, so it is only kept when
                    // this group is the first of its type.
                    group.SetTransactionGroupNote();
                    var foundedGroupType = this._allGroups.FirstOrDefault(g => g.TransactionType == group.TransactionType);
                    if (foundedGroupType == null)
                    {
                        // Only the currency entry matching the row's CurrencyGUID is set. Example:
                        // rows (Sale, A, 100) and (Sale, B, 40) give one Sale group with A=100 and
                        // B=40. A second row for the same type keeps the first row's count and
                        // total.
                        var currencyAmount = group.ListOfCurrency.FirstOrDefault(c => c.CurrencyGUID == item.CurrencyGUID);
                        // This is an assignment, not an addition, so a later row with the same
                        // type and currency replaces the earlier amount.
                        currencyAmount.AmountValue = item.AmountValue;
                        this._allGroups.Add(group);
                    }
                    else
                    {
                        var currencyAmount = foundedGroupType.ListOfCurrency.FirstOrDefault(g => g.CurrencyGUID == item.CurrencyGUID);
                        currencyAmount.AmountValue = item.AmountValue;
                    }

                }
                else
                {
                    // Card groups are matched by TransactionGuid. The note joins the card-receive
                    // text and the card name looked up by that guid.
                    var foundedBankCardGroupType = this._allGroups.FirstOrDefault(g => g.TransactionGuid == group.TransactionGuid);
                    if (foundedBankCardGroupType == null)
                    {
                        var currencyAmount = group.ListOfCurrency.FirstOrDefault(c => c.CurrencyGUID == item.CurrencyGUID);
                        currencyAmount.AmountValue = item.AmountValue;
                        group.Note = AppResources.BanKcardRecieve + " " + SqlLiteDataRepository.BankCardsService.GetCardName(group.TransactionGuid);
                        this._allGroups.Add(group);
                    }
                    else
                    {
                        var currencyAmount = foundedBankCardGroupType.ListOfCurrency.FirstOrDefault(g => g.CurrencyGUID == item.CurrencyGUID);
                        currencyAmount.AmountValue = item.AmountValue;
                    }
                }



            }

            // Details must come before the totals, because CalculateSumarization counts the
            // non-header rows inside each group.
            await this.AddDetailsToGroups();

            await this.CalculateSumarization();

            // The sort runs after the total groups are appended, so they take their places by
            // their own TransactionType values. OrderBy is stable, so several bank card groups
            // keep their insertion order.
            this._allGroups = new ObservableCollection<ShiftDiegstGroup>(this._allGroups.OrderBy(a => a.TransactionType));
            this.UpdateListContent();

            return true;
        }
        /// <summary>
        /// Gives each group a header row followed by its detail rows. When the detail list is null
        /// or empty it returns at once, and no group gets a header.
        /// </summary>
        public async Task AddDetailsToGroups()
        {
            var detailsList = await this.GetShiftDigestDetaislInfo();
            if (detailsList == null || detailsList.Count == 0)
                return;

            foreach (var item in this._allGroups)
            {

                // External-operation groups get a header with the external columns. Its last
                // column reads Paid or Received according to the group's IsPayment.
                if (this.IsExternalTransaction(item))
                {
                    var headerHeader = new ShiftDiegstExternalOperationsDetailItem()
                    {
                        IsHeader = true,
                        TransactionType = item.TransactionType,
                        ExternalTransactionTypeText = AppResources.TypeOfExternalTransaction,
                        NumberText = AppResources.Number,
                        OpenDateText = AppResources.ExternalTransactionDate,
                        CurrencyName = AppResources.Currency,
                        CurrencyValueText = AppResources.CurrencyValue,
                        PartialAmountText = item.IsPayment ? AppResources.Paid : AppResources.Received
                    };

                    item.Add(headerHeader);
                }
                else
                {
                    // Header for all other groups. The code column reads CouponCode for the two
                    // coupon-return types and CardCode otherwise. The partial-amount column shows
                    // the card name for bank cards and Credit for the two debit types. It shows
                    // Amount for card-delivery returns, and the group's own
                    // PartialAmountHeaderText for everything else.
                    var headerHeader = new ShiftDiegstDetailItem()
                    {

                        IsHeader = true,
                        TransactionType = item.TransactionType,
                        NumberText = AppResources.Number,
                        OpenDateText = AppResources.OpenTransactionTime,
                        CloseDateText = AppResources.PaymentDate,
                        AmountText = AppResources.Amount,
                        CustomerName = AppResources.Customer,
                        CouponCodeText = (item.TransactionType == ShiftDigestTransactionType.ReturnCouponReceipt ||
                                              item.TransactionType == ShiftDigestTransactionType.ReturnCouponDelivery)
                                              ? AppResources.CouponCode
                                              : AppResources.CardCode,
                        CouponExpireDateText = AppResources.ExpireDate,
                        PartialAmountText = (item.TransactionType == ShiftDigestTransactionType.BankCard) ? SqlLiteDataRepository.BankCardsService.GetCardName(item.TransactionGuid) :
                                            (item.TransactionType == ShiftDigestTransactionType.GrantingDebit ||
                                             item.TransactionType == ShiftDigestTransactionType.ReduceDebit)
                                             ? AppResources.Credit :
                                               (item.TransactionType == ShiftDigestTransactionType.ReturnCardDelivery ||
                                                item.TransactionType == ShiftDigestTransactionType.ReturnCardDelivery ||
                                                item.TransactionType == ShiftDigestTransactionType.ReturnCardDelivery ||
                                                item.TransactionType == ShiftDigestTransactionType.ReturnCardDelivery)
                                             ? AppResources.Amount : item.PartialAmountHeaderText
                    };
                    item.Add(headerHeader);
                }


                // Non-card groups take every detail with a matching TransactionType. Card groups
                // below also require the same TransactionGuid, so each card only sees its own
                // rows.
                if (item.TransactionType != ShiftDigestTransactionType.BankCard)
                {

                    foreach (var detail in detailsList.Where(d => d.TransactionType == item.TransactionType))
                    {
                        if (IsExternalTransaction(item))
                        {
                            // External detail rows are converted to the external item type. Each
                            // one is labelled through GetExternalOperationTypeName and given the
                            // currency code looked up from its CurrencyGUID.
                            var type = (ExternalOperationType)System.Enum.ToObject(typeof(ExternalOperationType), detail.ExternalTransactionType);
                            var transactionName = GetExternalOperationTypeName(type, detail.IsPayment);
                            var itemToAdd = detail.ConvertToExternalOperationType(transactionName, detail.ExternalTransactionType);
                            itemToAdd.CurrencyName= SqlLiteDataRepository.CurrenciesService.GetCurrencyCode(itemToAdd.CurrencyGUID);
                            itemToAdd.IsHeader = false;
                            item.Add(itemToAdd);
                        }
                        else
                        {
                            // Other details are merged per transaction: the first row for a
                            // TransactionGuid is added, and later rows only add to its currency
                            // amounts. Example: rows (T1, A, 10) and (T1, A, 5) leave one T1 row
                            // with A=15.
                            var foundedDetail = item.Where(d => d.TransactionGuid == detail.TransactionGuid).FirstOrDefault();
                            if (foundedDetail == null)
                            {
                                // The detail object from detailsList is added itself, not a copy,
                                // so the customer name and amount are written onto that instance.
                                var itemToAdd = detail;
                                itemToAdd.CustomerName = SqlLiteDataRepository.CustomersService.GetCustomerName(detail.CustomerGuid);

                                var currencyAmount = itemToAdd.ListOfCurrency.FirstOrDefault(c => c.CurrencyGUID == detail.CurrencyGUID);
                                currencyAmount.AmountValue = detail.PartialAmount;
                                item.Add(itemToAdd);
                            }
                            else
                            {
                                var currencyAmount = foundedDetail.ListOfCurrency.FirstOrDefault(g => g.CurrencyGUID == detail.CurrencyGUID);
                                currencyAmount.AmountValue += detail.PartialAmount;
                            }
                        }


                    }
                }
                else
                {
                    // Card details are added as they come, with no merging or per-currency
                    // assignment. The group's partial-amount caption becomes the card name.
                    item.PartialAmountHeaderText = SqlLiteDataRepository.BankCardsService.GetCardName(item.TransactionGuid);

                    foreach (var detail in detailsList.Where(d => d.TransactionType == item.TransactionType && d.TransactionGuid == item.TransactionGuid))
                    {
                        detail.IsHeader = false;
                        item.Add(detail);
                    }
                }
                item.OrderBy(i => i.Number);
            }



        }
        /// <summary>
        /// Appends six total groups in this order: tickets, deferred non-cash, cash from tickets,
        /// external operations cash, average exchange rates and current cash balance. Counts are
        /// computed first. If the rate list is null it returns before appending any group.
        /// </summary>
        public async Task CalculateSumarization()
        {
            //1)ticket total => tickets sale, tickets return sale
            double ticketsTotal = this._allGroups
                        .Where(c => c.TransactionType == ShiftDigestTransactionType.SaleTransaction ||
                                   c.TransactionType == ShiftDigestTransactionType.RSalseTransaction)
                                    .Sum(t => t.SumTransactionTotal);
            // Counts non-header rows in the sale and return-sale groups. Since those rows were
            // merged per TransactionGuid, each transaction counts once.
            int ticketsCount = 0;

            IEnumerable<ShiftDiegstGroup> tickets = this._allGroups.Where(c => c.TransactionType == ShiftDigestTransactionType.SaleTransaction ||
                                                     c.TransactionType == ShiftDigestTransactionType.RSalseTransaction);

            foreach (var ticket in tickets)
                ticketsCount += ticket.Where(detail => detail.IsHeader == false).Count();


            //2)external operations cash
            int externalOperationsCount = 0;
            IEnumerable<ShiftDiegstGroup> externalOperations = this._allGroups.Where(e => e.IsExternalOperation());
            foreach (var transaction in externalOperations)
                externalOperationsCount += transaction.Where(detail => detail.IsHeader == false).Count();

            //3)non cash transaction deffered
            int defferedTicketsCount = 0;
            IEnumerable<ShiftDiegstGroup> defferedTickets = this._allGroups.Where(e => e.IsDefferedTicket());
            foreach (var defferedTicket in defferedTickets)
                defferedTicketsCount += defferedTicket.Where(detail => detail.IsHeader == false).Count();


            // Fetched after the counts but before any group is built, so a null result leaves
            // _allGroups without any totals.
            var currenciesExchangRate = await GetCurrenciesExchangRate();
            if (currenciesExchangRate == null)
                return;

            // The lookups below assume that a new group's ListOfCurrency already holds an entry
            // for every CurrencyGUID found in the source groups.
            var ticketTotalGroup = new ShiftDiegstGroup()
            {
                IsSumGroup = true,
                TransactionType = ShiftDigestTransactionType.TicketTotal,
                Note = AppResources.TicketsTotal,
                SumTransactionTotal = ticketsTotal,
                TransactionsCount = ticketsCount,
            };

            // Adds each ticket group's amount per currency into the total. Example: ticket groups
            // with A=100 and A=30 give a total of A=130.
            foreach (var item in this._allGroups)
            {
                if (item.IsTicket())
                {
                    foreach (var currency in item.ListOfCurrency)
                    {
                        ticketTotalGroup.ListOfCurrency.FirstOrDefault(c => c.CurrencyGUID == currency.CurrencyGUID).AmountValue +=
                        item.ListOfCurrency.Where(c => c.CurrencyGUID == currency.CurrencyGUID).Sum(x => x.AmountValue);
                    }
                }

            }

            // Each total is appended to _allGroups before the next loop runs. The later type
            // filters must therefore skip total groups, and the list at the cash-from-tickets step
            // names none of them.
            this._allGroups.Add(ticketTotalGroup);


            var nonCashTransaction_Deffered = this._allGroups
                                    .Where(c => c.IsNonCashTransactionDeffered())
                                    .Sum(t => t.SumTransactionTotal);
            var nonCashTransaction_DefferedGroup = new ShiftDiegstGroup()
            {
                IsSumGroup = true,
                TransactionType = ShiftDigestTransactionType.NonCashTransactionTotal,
                Note = AppResources.TicketsnoncashactivitiesTotal,
                SumTransactionTotal = nonCashTransaction_Deffered,
                TransactionsCount = defferedTicketsCount,
                IsCurrentCashBalance = true
            };

            foreach (var item in this._allGroups)
            {
                if (item.IsNonCashTransactionDeffered())
                {
                    foreach (var currency in item.ListOfCurrency)
                    {
                        nonCashTransaction_DefferedGroup.ListOfCurrency.FirstOrDefault(c => c.CurrencyGUID == currency.CurrencyGUID).AmountValue +=
                        item.ListOfCurrency.Where(c => c.CurrencyGUID == currency.CurrencyGUID).Sum(y => y.AmountValue);
                    }

                }

            }

            this._allGroups.Add(nonCashTransaction_DefferedGroup);

            // Example: tickets total 500 and deferred -700 give -200. With at least one ticket
            // that selects the "cash used" note, while a non-negative sum or zero tickets selects
            // the "cash received" note.
            double collectiveCashFromTicket = ticketsTotal + nonCashTransaction_Deffered;
            var collectiveCashFromTicketGroup = new ShiftDiegstGroup()
            {
                IsSumGroup = true,
                TransactionType = ShiftDigestTransactionType.CashUsedInTransactions,
                Note = collectiveCashFromTicket >= 0 || ticketsCount==0 ? AppResources.CashRecievedFromTickets : AppResources.CashUsedInTickets,
                SumTransactionTotal = collectiveCashFromTicket,
                TransactionsCount = 0,
                IsCurrentCashBalance = true,
            };

            // The per-currency cash from tickets covers a wider set of types than the scalar sum
            // above. It adds debit, bank card, coupon, down payment and card-return groups to
            // sales and return sales.
            foreach (var item in this._allGroups)
            {
                if (item.TransactionType == ShiftDigestTransactionType.SaleTransaction ||
                    item.TransactionType == ShiftDigestTransactionType.RSalseTransaction ||
                    item.TransactionType == ShiftDigestTransactionType.GrantingDebit ||
                    item.TransactionType == ShiftDigestTransactionType.ReduceDebit ||
                    item.TransactionType == ShiftDigestTransactionType.BankCard ||
                    item.TransactionType == ShiftDigestTransactionType.ReturnCouponReceipt ||
                    item.TransactionType == ShiftDigestTransactionType.OrderDownPayment ||
                    item.TransactionType == ShiftDigestTransactionType.ReturnCouponDelivery ||
                    item.TransactionType == ShiftDigestTransactionType.ReturnCardDelivery ||
                    item.TransactionType == ShiftDigestTransactionType.ReturnCardReceipt)
                {
                    foreach (var currency in item.ListOfCurrency)
                    {
                        collectiveCashFromTicketGroup.ListOfCurrency.FirstOrDefault(c => c.CurrencyGUID == currency.CurrencyGUID).AmountValue +=
                        item.ListOfCurrency.Where(c => c.CurrencyGUID == currency.CurrencyGUID).Sum(s => s.AmountValue);
                    }
                }

            }

            this._allGroups.Add(collectiveCashFromTicketGroup);


            // The scalar external total filters with IsExternalOperation, while the per-currency
            // loop below uses IsExternalTransaction.
            var externalOperationsCash = this._allGroups
                                    .Where(c => c.IsExternalOperation())
                                    .Sum(t => t.SumTransactionTotal);

            var externalOperationsCashGroup = new ShiftDiegstGroup()
            {
                IsSumGroup = true,
                TransactionType = ShiftDigestTransactionType.CashUsedInExternalTransaction,
                Note = externalOperationsCash >= 0 || externalOperationsCount == 0 ?  AppResources.CashRecievedFromExternalOperations : AppResources.CashUsedInExternalOperations,
                SumTransactionTotal = externalOperationsCash,
                TransactionsCount = externalOperationsCount,
            };

            foreach (var item in this._allGroups)
            {
                if (this.IsExternalTransaction(item))
                {
                    foreach (var currency in item.ListOfCurrency)
                    {
                        externalOperationsCashGroup.ListOfCurrency.FirstOrDefault(c => c.CurrencyGUID == currency.CurrencyGUID).AmountValue +=
                        item.ListOfCurrency.Where(c => c.CurrencyGUID == currency.CurrencyGUID).Sum(c => c.AmountValue);
                    }

                }

            }


            this._allGroups.Add(externalOperationsCashGroup);

            // Its currency entries carry average exchange rates instead of amounts, marked by
            // IsExchangeAverage.
            var avarageRateGroup = new ShiftDiegstGroup()
            {
                IsSumGroup = true,
                TransactionType = ShiftDigestTransactionType.ExchangeAverage,
                Note = AppResources.ShiftDigestExchangeAverage,
                SumTransactionTotal = 0,
                TransactionsCount = 0,
                IsExchangeAverage = true
            };
            foreach (var curr in currenciesExchangRate)
            {
                // Sets each currency's rate from the service by CurrGUID.
                avarageRateGroup.ListOfCurrency.FirstOrDefault(c => c.CurrencyGUID == curr.CurrGUID).AmountValue = curr.ExchangeAverage;
            }

            for (int i = 0; i < avarageRateGroup.ListOfCurrency.Count(); i++)
            {
                var currAverage = avarageRateGroup.ListOfCurrency[i];
                // A currency left at zero, with no average or an average of zero, falls back to
                // the stored currency value. Example: currency B with no average gets
                // GetCurrencyValue(B).
                if (currAverage.AmountValue == 0)
                {
                    currAverage.AmountValue = SqlLiteDataRepository.CurrenciesService.GetCurrencyValue(currAverage.CurrencyGUID);
                }
            }

            this._allGroups.Add(avarageRateGroup);

            // The current balance is cash from tickets plus external operations cash. Per
            // currency, it is the sum of those two groups' entries, walking the external group's
            // currency list.
            double currentCash = collectiveCashFromTicket + externalOperationsCash;
            var currentCashGroup = new ShiftDiegstGroup()
            {
                IsSumGroup = true,
                TransactionType = ShiftDigestTransactionType.CashBalance,
                Note = AppResources.CurrentCashBalance,
                SumTransactionTotal = currentCash,
                TransactionsCount = 0,
                IsCurrentCashBalance = true
            };
            foreach (var currency in externalOperationsCashGroup.ListOfCurrency)
            {
                currentCashGroup.ListOfCurrency.FirstOrDefault(c => c.CurrencyGUID == currency.CurrencyGUID).AmountValue =
                externalOperationsCashGroup.ListOfCurrency.FirstOrDefault(c => c.CurrencyGUID == currency.CurrencyGUID).AmountValue +
                collectiveCashFromTicketGroup.ListOfCurrency.FirstOrDefault(c => c.CurrencyGUID == currency.CurrencyGUID).AmountValue;
            }

            this._allGroups.Add(currentCashGroup);

        }
        /// <summary>
        /// Rebuilds ExpandedGroups from _allGroups in the same order. Each new group shares
        /// ListOfCurrency with its source. TransactionType is not copied, so type checks here use
        /// the source item.
        /// </summary>
        void UpdateListContent()
        {
            this.ExpandedGroups = new ObservableCollection<ShiftDiegstGroup>();
            foreach (var item in this._allGroups)
            {
                var newGroup = new ShiftDiegstGroup(item.Expanded)
                {
                    Note = item.Note,
                    TransactionsCount = item.TransactionsCount,
                    ExternalTransactionType = item.ExternalTransactionType,
                    SumTransactionTotal = item.SumTransactionTotal,
                    ListOfCurrency = item.ListOfCurrency,
                    IsSumGroup = item.IsSumGroup,
                    IsExchangeAverage=item.IsExchangeAverage,
                    IsCurrentCashBalance=item.IsCurrentCashBalance
                };

                // Regular groups show their row count minus the header. Example: a header plus
                // three transactions shows 3. Total groups keep the count computed for them.
                newGroup.TransactionsCount = item.IsSumGroup ? item.TransactionsCount : item.Count - 1;

                // Each rebuilt group gets the tap handler. The previous groups are dropped
                // together with the old collection.
                newGroup.OnHeaderTapped += NewGroup_OnHeaderTapped;
                // Collapsed groups are shown as headers only. Expanded ones get every row, header
                // included.
                if (item.Expanded)
                {
                    foreach (ShiftDiegstDetailItem it in item)
                    {
                        ShiftDiegstDetailItem toAdd;
                        // External rows are passed through ConvertToExternalOperationType again on
                        // every rebuild. Other rows are the same instances held in _allGroups.
                        if (this.IsExternalTransaction(item))
                        {
                            var type = (ExternalOperationType)System.Enum.ToObject(typeof(ExternalOperationType), it.ExternalTransactionType);
                            var transactionName = GetExternalOperationTypeName(type, it.IsPayment);

                            toAdd= it.ConvertToExternalOperationType(transactionName, it.ExternalTransactionType);
                        }
                        else
                        {
                            toAdd = it;
                        }


                        newGroup.Add(toAdd);
                        newGroup.OrderBy(i => i.Number);
                    }
                }

                this.ExpandedGroups.Add(newGroup);
            }

        }

        /// <summary>
        /// Maps the tapped display group back to its source by position, then flips the source's
        /// Expanded flag. It then rebuilds the whole display list, because the flag is only read
        /// when UpdateListContent constructs each group.
        /// </summary>
        void NewGroup_OnHeaderTapped(ExpandableGroupHeaderBase<ShiftDiegstDetailItem> obj)
        {
            int gropupIndex = this.ExpandedGroups.IndexOf(obj as ShiftDiegstGroup);
            this._allGroups[gropupIndex].Expanded = !this._allGroups[gropupIndex].Expanded;
            this.UpdateListContent();
        }

        /// <summary>
        /// These seven types count as external operations. The check chooses the header type,
        /// whether detail rows are converted, and which groups feed the external cash per currency.
        /// </summary>
        public bool IsExternalTransaction(ShiftDiegstGroup item)
        {
            return (item.TransactionType == ShiftDigestTransactionType.OpeningCash ||
                     item.TransactionType == ShiftDigestTransactionType.ExternalPayment ||
                     item.TransactionType == ShiftDigestTransactionType.ExternalRecieve ||
                     item.TransactionType == ShiftDigestTransactionType.CentralCashPayment ||
                     item.TransactionType == ShiftDigestTransactionType.CashDifference ||
                     item.TransactionType == ShiftDigestTransactionType.CentralCashRecieve ||
                      item.TransactionType == ShiftDigestTransactionType.FloatCash);
        }
        /// <summary>
        /// Maps an external operation type and its direction to a display label.
        /// SettlementDriverPayment, DriverCommission and CloseShiftDifferences ignore isPayment. A
        /// received Downpayment and any unlisted type return an empty string.
        /// </summary>
        private string GetExternalOperationTypeName(ExternalOperationType externalOpType, bool isPayment)
        {
            switch (externalOpType)
            {
                case ExternalOperationType.Balance:
                    return isPayment ? AppResources.TRANSFERED_BALANCE : AppResources.OPENING_BALANCE;

                case ExternalOperationType.Debit:
                    return isPayment ? AppResources.PAY_TO_CUSTOMER : AppResources.RECEIVE_FROM_CUSTOMER;

                case ExternalOperationType.Credit:
                    return isPayment ? AppResources.PAY_TO_SUPPLIER : AppResources.RECEIVE_FROM_SUPPLIER;

                case ExternalOperationType.CentralCash:
                    return isPayment ? AppResources.PAY_TO_CENTRAL : AppResources.RECEIVE_FROM_CENTRAL;

                case ExternalOperationType.Expense:
                    return isPayment ? AppResources.PAY_EXPENSE : AppResources.RECEIVE_EXPENSE;

                case ExternalOperationType.Income:
                    return isPayment ? AppResources.PAY_REVENUE : AppResources.RECEIVE_REVENUE;

                case ExternalOperationType.Cash:
                    return isPayment ? AppResources.DECREASE_CASH : AppResources.INCREASE_CASH;

                case ExternalOperationType.OrderDownpayment:
                    return isPayment ? AppResources.ReturnDownPayment : AppResources.ReceiveDownPayment;

                case ExternalOperationType.DriverPayment:
                    return isPayment ? AppResources.ReturnOrderValueToDriver : AppResources.ReceiveOrderValueFromDriver;

                case ExternalOperationType.RemainingDriverPayment:
                    return isPayment ? AppResources.OrderDeficientDriverPayment : AppResources.OrderSurplusDriverPayment;

                case ExternalOperationType.SettlementDriverPayment:
                    return AppResources.OrderSettlementDriverPayment;
                case ExternalOperationType.Downpayment:
                    return isPayment ? AppResources.DownpaymentClosingOut : "";


                case ExternalOperationType.DriverCommission:
                    return AppResources.TransientDriverCommission;
                case ExternalOperationType.CloseShiftDifferences:
                    return AppResources.ClosingDifference;


                default:
                    return "";
            }

        }
    }
}
