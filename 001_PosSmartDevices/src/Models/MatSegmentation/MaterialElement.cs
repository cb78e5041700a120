/*
 * Links a material to an element by their Guids, with Order giving the element's position.
 */
namespace PosSmartDevices.Models.MatSegmentation
{
  using System;

  public class MaterialElement
  {
    public Guid Id { get; set; }

    public Guid MaterialId { get; set; }

    public Guid ElementId { get; set; }

    public int Order { get; set; }
  }
}
