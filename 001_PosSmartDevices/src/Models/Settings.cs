/*
 * A bindable settings entry with a name and an option image, whose Details list of the same type
 * forms a tree.
 */
using System.Collections.Generic;
using PosSmartDevices.Common;

namespace PosSmartDevices.Models
{
   internal class Settings : BindableBase
    {
        public string Name { get; set; }

        public string OptionImage { get; set; }

        public List<Settings> Details { get; set; }
    }
}
