/*
 * Holds a selected account paired with its customer, each as a Guid and a name.
 */
using System;

namespace PosSmartDevices.Utilities
{
	public class AccountSelectionHelper
	{
		public Guid AccountGuid { get; set; }
		public string AccountName { get; set; }
		public Guid CustomerGuid { get; set; }
		public string CustomerName { get; set; }
	}
}
