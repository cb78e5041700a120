/*
 * Describes one material in a top-profit sales analysis, keeping raw numbers and adding JsonIgnore
 * strings formatted through ToPrice and ToPercent.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Extenstions;
using System;
using Newtonsoft.Json;

namespace PosSmartDevices.Models.Reports
{
    public class SalesAnalysisTopProfitMaterial
    {
        public Guid Guid { get; set; }
        public String Name { get; set; }
        public String LatinName { get; set; }
        public double Qty { get; set; }
        public double Price { get; set; }
        public double CostPrice { get; set; }
        /// <summary>
        /// Profit and ProfitPercentage are stored values, not derived from Price and CostPrice
        /// here.
        /// </summary>
        public double Profit { get; set; }
        public double ProfitPercentage { get; set; }

        [JsonIgnore]
        public String LocalizedPrice => Price.ToPrice();
        [JsonIgnore]
        public String LocalizedCostPrice => CostPrice.ToPrice();
        [JsonIgnore]
        public String LocalizedProfit => Profit.ToPrice();
        [JsonIgnore]
        public String LocalizedProfitPercentage => ProfitPercentage.ToPercent();
        /// <summary>
        /// Right-to-left layouts always show Name; otherwise LatinName when it is not blank, else
        /// Name.
        /// </summary>
        [JsonIgnore]
        public String LocalizedName => Configuration.IsRtl() ? Name : (string.IsNullOrWhiteSpace(LatinName) ? Name : LatinName);
    }
}
