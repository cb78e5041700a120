/*
 * Ties an element to a MaterialSegment row through MaterialSegmentId, with a Number for each
 * pairing.
 */
namespace PosSmartDevices.Models.MatSegmentation
{
  using System;

  public class MaterialSegmentElement
  {
    public Guid MaterialSegmentId { get; set; }

    public Guid ElementId { get; set; }

    public int Number { get; set; }
  }
}
