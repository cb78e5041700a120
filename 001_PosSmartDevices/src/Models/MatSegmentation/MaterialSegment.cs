/*
 * Links a material to a segment. Id is the SQLite primary key, so each row needs a distinct Id.
 */
namespace PosSmartDevices.Models.MatSegmentation
{
  using SQLite;
  using System;

  public class MaterialSegment
  {
    [PrimaryKey]
    public Guid Id { get; set; }

    public Guid MaterialId { get; set; }

    public Guid SegmentId { get; set; }

    public int Number { get; set; }
  }
}
