/*
 * Ties a print design to a station and a bill type, stored in the RelatedPrintDesign table.
 */
namespace PosSmartDevices.Models.PrintDesigns
{
  using SQLite;
  using System;
  using System.Collections.Generic;

  [Table("RelatedPrintDesign")]
  public class RelatedPrintDesign
  {
    /// <summary>
    /// The GUID property maps to the column named Guid and serves as the primary key.
    /// </summary>
    [Column("Guid"), PrimaryKey]
    public Guid GUID { get; set; }

    public int? Number { get; set; }

    public Guid? StationGUID { get; set; }

    public Guid? PrintDesignGUID { get; set; }

    public Guid BillTypeGUID { get; set; }

    public bool AskBeforePrinting { get; set; }

    public List<PrintDesign> PrintDesigns;

    public RelatedPrintDesign()
    {
      // Starts as an empty list, so designs can be added to a new instance without creating the
      // list first.
      PrintDesigns = new List<PrintDesign>();
    }
  }
}
