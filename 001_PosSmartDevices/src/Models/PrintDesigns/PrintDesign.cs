using SQLite;
using System;
using System.Collections.Generic;
using BitmapAssist = Plugin.BxlMpXamarinSDK.Bitmap;

using PosSmartDevices.Enum;

namespace PosSmartDevices.Models.PrintDesigns
{
    /// <summary>
    /// A receipt layout made of sections, with optional copy header text.
    /// </summary>
    [Table("PrintDesign")]
    public class PrintDesign
    {
        /// <summary>
        /// The property is GUID but the column name is Guid.
        /// </summary>
        [PrimaryKey, Column("Guid")]
        public Guid GUID { get; set; }
        public int? Number { get; set; }
        public string Name { get; set; }
        public string LatinName { get; set; }
        public PrintDesignType Type { get; set; }
        public LanguageType LanguageType { get; set; }
        /// <summary>
        /// Specific Copy Option 
        /// </summary>
        public bool SpecificCopy { get; set; }
        /// <summary>
        /// Copy Header as a free text
        /// </summary>
        public string CopyHeader { get; set; }
        /// <summary>
        /// True as a one solid block  / False as row for each item
        /// </summary>
        public bool MaterialSectionAsOneBlock { get; set; }
        /// <summary>
        /// True as a table 
        /// </summary>
        public bool MaterialSectionAsTable { get; set; }

        public List<PrintSection> Sections;

        /// <summary>
        /// A new design prints no specific copy header and starts with an empty section list.
        /// </summary>
        public PrintDesign()
        {
            SpecificCopy = false;
            CopyHeader = "";
            Sections = new List<PrintSection>();
        }
    }
}
