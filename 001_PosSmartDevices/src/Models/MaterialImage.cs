/*
 * SQLite row pairing a material Guid with its image text. The parameterless constructor lets a row
 * be created empty and then filled through its setters.
 */
using System;
using SQLite;

namespace PosSmartDevices.Models
{
    public class MaterialImage
    {
        #region Constructor
        public MaterialImage()
        {
        }

        public MaterialImage(Guid guid, string backgoudImage)
        {
            GUID = guid;
            BackgroundImage = backgoudImage;
        }
        #endregion

        [PrimaryKey]
        public Guid GUID { get; set; }
        public string BackgroundImage { get; set; }
    }
}
