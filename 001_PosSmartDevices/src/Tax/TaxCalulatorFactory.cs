/*
 * Chooses the tax calculator for a bill type. The current POS card's GCC flag takes precedence
 * over the bill's TaxType, and GCCIsPriceIncludeTax then picks the TTC-based or VAT-based GCC
 * calculator.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;

namespace PosSmartDevices.Tax
{
    public static class TaxCalulatorFactory
    {
        public static ITaxCalculator Create(BillType billType)
        {
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.IsGCCTaxSystemEnable)
            {
                return billType.GCCIsPriceIncludeTax ? (ITaxCalculator)new GccTtcTaxCalculator() : new GccVatTaxCalculator();
            }
            // Any TaxType other than VAT or TTC, including None, yields NullTaxCalculator.
            switch (billType.TaxType)
            {
                case TaxType.VAT:
                    return new VatTaxCalculator();
                case TaxType.TTC:
                    return new TtcTaxCalculator();
                case TaxType.None:
                    return new NullTaxCalculator();
            }
            return new NullTaxCalculator();
        }
    }
}
