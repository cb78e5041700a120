/*
 * Identifies a product plan by numeric id, code and name.
 */
namespace PosSmartDevices.Common
{
    public class ProductPlan
    {
        public long ProductPlanId { get; set; }
        public string ProductPlanCode { get; set; }
        public string ProductPlanName { get; set; }
    }
}
