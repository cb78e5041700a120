/*
 * SQLite row for one tax code, keyed by GUID. It holds its number, code text, names, integer tax
 * code and type, and TaxRatio.
 */
using SQLite;
using System;
namespace PosSmartDevices.Models
{
    public class GCCTaxCode
    {
        [PrimaryKey]
        public Guid GUID { get; set; }
        public int Number { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string LatinName { get; set; }
        public int TaxCode { get; set; }
        public int TaxType { get; set; }
        public double TaxRatio { get; set; }
        
        public GCCTaxCode()
        {
        }
    }
}
