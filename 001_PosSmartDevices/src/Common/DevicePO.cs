using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PosSmartDevices.Common
{
    /// <summary>
    /// One report row per currency and transaction type, flattened with the POS, shift and employee
    /// context for sending.
    /// </summary>
    public class DeviceData
    {
        public string POSGuid { get; set; }          // POS station Guid
        public string POSCode { get; set; }
        public string POSName { get; set; }          // POS station name - LatinName available
        public string POSLatinName { get; set; }          // POS station name - LatinName available
        public string ShiftGuid { get; set; }                  // Gets or sets the Shift Guid
        public string ShiftCode { get; set; }                  // Gets or sets the Code of the shift
        public DateTime ShiftOpenDate { get; set; }              // Gets or sets the open date of the shift
        public DateTime ShiftCloseDate { get; set; }              // Gets or sets the close date of the shift
        public string ShiftOpenNote { get; set; }                  // Gets or sets any note entered by the user when opening the shift
        public string ShiftCloseNote { get; set; }                  // Gets or sets any note entered by the user when closing the shift
        public string EmployeeGuid { get; set; }           // Gets or sets the Guid unique row id in the Employee table
        public string EmployeeName { get; set; }               // Gets or sets the employee name
        public string EmployeeLatinName { get; set; }               // Gets or sets the employee name
        public string CurrencyGuid { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyPartName { get; set; }
        public string CurrencyLatinName { get; set; }
        public string CurrencyLatinPartName { get; set; }
        public short TXType { get; set; }                    // Gets or sets An Enum of transaction type.
        public decimal TXAmount { get; set; }                    // Gets or sets the value.
        public decimal FNAmount { get; set; }                    // Calculate the value after exchange to the fiscal currency value.
        public int TXCount { get; set; }                    // Gets or sets the count of transactions

        public DeviceData() { }

        /// <summary>
        /// Both arguments may be null, and so may any part of the repository. Fields without a
        /// source keep their defaults.
        /// </summary>
        public DeviceData(InMemoryDataRepository data, PosSmartDevices.PageModels.ShiftDiegstGroupTemp summaryData)
        {
            PosCard posCard = null;
            Shift shift = null;
            PosEmployee pOSEmployee = null;
            List<CurrencyItem> currencies = null;
            if (data != null)
            {
                if (data.CurrentPosCard != null)
                {
                    posCard = data.CurrentPosCard;
                    POSGuid = Convert.ToString(posCard.Guid);
                    POSCode = posCard.Code;
                    POSName = posCard.Name;
                    POSLatinName = posCard.LatinName;
                }
                if (data.CurrentShift != null)
                {
                    shift = data.CurrentShift;
                    ShiftGuid = Convert.ToString(shift.GUID);
                    ShiftCode = shift.Code;
                    ShiftOpenDate = shift.OpenDate;
                    ShiftOpenNote = shift.OpenShiftNote;
                    // The close date is stamped with the current UTC time at build time, not read
                    // from the shift.
                    ShiftCloseDate = DateTime.UtcNow;
                    ShiftCloseNote = shift.CloseShiftNote;
                }
                if (data.CurrentUser != null)
                {
                    pOSEmployee = data.CurrentUser;
                    EmployeeGuid = Convert.ToString(pOSEmployee.Guid);
                    EmployeeName = pOSEmployee.Name;
                    EmployeeLatinName = pOSEmployee.LatinName;
                }
                if (data.Currencies != null)
                    currencies = data.Currencies;
            }
            if (summaryData != null)
            {
                TXType = (short)summaryData.TransactionType;
                // AmountValue and SumTransactionTotal are converted to decimal. FNAmount is the
                // total in the fiscal currency.
                TXAmount = Convert.ToDecimal(summaryData.AmountValue);
                FNAmount = Convert.ToDecimal(summaryData.SumTransactionTotal);
                TXCount = summaryData.TransactionsCount;
                CurrencyGuid = Convert.ToString(summaryData.CurrencyGUID);
                if (currencies != null)
                {
                    // Currency names are looked up by GUID. If there is no match, only
                    // CurrencyGuid is set.
                    var curr = currencies.Where(model => model.CurGUID == summaryData.CurrencyGUID).FirstOrDefault();
                    if (curr != null)
                    {
                        CurrencyCode = curr.Code;
                        CurrencyPartName = curr.PartName;
                        CurrencyName = curr.Name;
                        CurrencyLatinName = curr.LatinName;
                        CurrencyLatinPartName = curr.LatinPartName;
                    }
                }
            }
        }
    }

    public class DevicePOS
    {
        public DeviceInfo DeviceInfo { get; set; }
        public List<DeviceData> DeviceData { get; set; }
        /// <summary>
        /// Only these four transaction types are reported; rows of any other type are filtered out.
        /// </summary>
        private Enum.ShiftDigestTransactionType[] TxTypes = { Enum.ShiftDigestTransactionType.SaleTransaction, Enum.ShiftDigestTransactionType.RSalseTransaction,
            Enum.ShiftDigestTransactionType.ExternalPayment, Enum.ShiftDigestTransactionType.ExternalRecieve };
        public DevicePOS()
        {
            DeviceData = new List<DeviceData>();
        }
        /// <summary>
        /// When data is null, DeviceInfo and DeviceData both stay null. A null or empty summary
        /// list gives an empty DeviceData list.
        /// </summary>
        public DevicePOS(string VariableCode, InMemoryDataRepository data, List<ShiftDiegstGroupTemp> summaryData = null)
        {

            if (data != null)
            {
                // Device info is initialised before it is read, so CurrentDeviceInfo is filled in
                // before VariableCode is written to it.
                data.InitDeviceInfo();
                DeviceInfo = data.CurrentDeviceInfo;
                DeviceInfo.VariableCode = VariableCode;
                DeviceData = new List<DeviceData>();
                if (summaryData != null && summaryData.Count > 0)
                {
                    // Groups rows by currency and type. The count is the number of rows, and the
                    // amounts come from the first row of each group rather than a sum. For
                    // example, three rows of 10, 20 and 30 report a count of 3 and an amount of
                    // 10.
                    var resulteCurDashboard = summaryData
                        .Where(model => TxTypes.Contains(model.TransactionType))
                    .GroupBy(c => new { c.CurrencyGUID, c.TransactionType })
                        .Select(gcs => new ShiftDiegstGroupTemp
                        {
                            CurrencyGUID = gcs.Key.CurrencyGUID,
                            TransactionType = gcs.Key.TransactionType,
                            TransactionsCount = gcs.Count(),
                            AmountValue = gcs.First().AmountValue,
                            SumTransactionTotal = gcs.First().SumTransactionTotal
                        }
                        );
                    foreach (ShiftDiegstGroupTemp x in resulteCurDashboard)
                    {
                        DeviceData d = new DeviceData(data, x);
                        DeviceData.Add(d);
                    }
                }
            }

        }
    }
}
