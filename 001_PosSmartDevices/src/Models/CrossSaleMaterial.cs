/*
 * SQLite row linking a material Guid to a parent Guid with a number. Both Guids are indexed, and
 * the table takes the class name.
 */
using SQLite;
using System;
namespace PosSmartDevices.Models
{
    public class CrossSaleMaterial
    {
        #region Properties
        [PrimaryKey]
        public Guid Guid { get; set; }
        public int Number { get; set; }
        [Indexed]
        public Guid ParentGuid { get; set; }
        [Indexed]
        public Guid MaterialGuid { get; set; }
        #endregion

        #region Construction
        public CrossSaleMaterial()
        {
        }
        #endregion
    }
}
