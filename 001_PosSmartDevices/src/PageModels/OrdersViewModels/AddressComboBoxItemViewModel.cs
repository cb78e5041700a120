/*
 * Holds one address entry for a combo-box list: an identifier, its area, a localized name and
 * short address text. The constructor sets the display colours to black name text, dark blue
 * address text and a transparent background.
 */
using PosSmartDevices.Controls;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.Utilities;
using System;

using Xamarin.Forms;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
	public class AddressComboBoxItemViewModel : ViewCellViewModel
	{
        public Guid Guid { get; set; }
        public AreaModel Area { get; set; }
        public string LocalizedName { get; set; }
        public string ShortAddressText { get; set; }


        public Color AddressNameTextColor { get; set; }
        public Color ShortAddressTextColor { get; set; }
        public Color ItemBackgroundColor { get; set; }

        /// <summary>
        /// These colour setters raise no change notification themselves, so only the values present
        /// when the cell binds are certain to show.
        /// </summary>
        public AddressComboBoxItemViewModel()
		{
			AddressNameTextColor = Color.Black;
			ShortAddressTextColor = ApplicationResourceDictionary.DarkBlue;
			ItemBackgroundColor = Color.Transparent;
		}
	}
}
