/*
 * Holds a bill type's tax settings. The parameterless constructor gives no-tax defaults with an
 * empty Guid. The Guid constructor loads the stored record through the SQLite repository and
 * copies each field across. GCCTaxDefCustomerNameLocale picks which customer name text to show for
 * the current layout direction.
 */
using Newtonsoft.Json;
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using System;

namespace PosSmartDevices.Models
{
    public class BillType
	{
		public BillType()
		{
			GUID = Guid.Empty;
			TaxType = TaxType.None;
			IsTaxCalculationBeforeDiscount = false;
			IsTaxCalculationBeforeAddition = false;
		}
		public Guid GUID { get; set; }
		public TaxType TaxType { get; set; }
		public bool IsTaxCalculationBeforeDiscount { get; set; }
		public bool IsTaxCalculationBeforeAddition { get; set; }
		public Guid? GCCLocationGUID { get; set; }
		public int? TaxCode { get; set; }
		public string TaxNumber { get; set; }
		/// <summary>
		/// Newtonsoft.Json skips this property in both directions, so it is only filled by code
		/// such as the Guid constructor.
		/// </summary>
		[JsonIgnore]
		public string TaxCodeCode { get; set; }
		public string GCCTaxDefCustomerName { get; set; }
		public string GCCTaxDefCustomerLatinName { get; set; }
		public bool GCCIsPriceIncludeTax { get; set; }
		/// <summary>
		/// Right-to-left layouts always show GCCTaxDefCustomerName. Otherwise the Latin name is
		/// used, unless it is null or whitespace, in which case the local name is shown instead.
		/// </summary>
		public string GCCTaxDefCustomerNameLocale => Configuration.IsRtl() ? GCCTaxDefCustomerName : (string.IsNullOrWhiteSpace(GCCTaxDefCustomerLatinName) ? GCCTaxDefCustomerName : GCCTaxDefCustomerLatinName);

		public BillType(Guid billTypeGuid)
		{
            // The fields of entity are read without a null check, so this constructor needs
            // GetByGuid to return a record for billTypeGuid.
            var entity = PosSmartDevices.Data.SqlLiteDataRepository.BillTypeService.GetByGuid(billTypeGuid);
			GUID = entity.GUID;
			TaxType = entity.TaxType;
			IsTaxCalculationBeforeDiscount = entity.IsTaxCalculationBeforeDiscount;
			IsTaxCalculationBeforeAddition = entity.IsTaxCalculationBeforeAddition;
			GCCLocationGUID = entity.GCCLocationGUID;
			TaxCode = entity.TaxCode;
			TaxNumber = entity.TaxNumber;
			TaxCodeCode = entity.TaxCodeCode;
			GCCTaxDefCustomerName = entity.GCCTaxDefCustomerName;
			GCCTaxDefCustomerLatinName = entity.GCCTaxDefCustomerLatinName;
			GCCIsPriceIncludeTax = entity.GCCIsPriceIncludeTax;
		}
	}
}
