/*
 * Describes one element of a segment, found through SegmentId, with a code, names and a number.
 */
namespace PosSmartDevices.Models.MatSegmentation
{
  using Newtonsoft.Json;
  using PosSmartDevices.Common;
  using SQLite;
  using System;

  public  class SegmentElement
  {
    [PrimaryKey]
    public Guid Id { get; set; }

    public Guid SegmentId { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string LatinName { get; set; }

    public int Number { get; set; }

    #region To support save and cach mechanism we make NameLocale not to save in database
    /// <summary>
    /// With IsRtl false and LatinName null, this returns Name; with IsRtl true, it returns Name
    /// even when LatinName is filled.
    /// </summary>
    [JsonIgnore]
    public string NameLocale
    {
      get
      {
        bool isRtl = Configuration.IsRtl();

        return isRtl ? Name : string.IsNullOrWhiteSpace(LatinName) ? Name : LatinName;
      }
    }

    #endregion

    /// <summary>
    /// Excluded from JSON, so this value lives only on the in-memory object and is lost after a
    /// serialize and deserialize round trip.
    /// </summary>
    [JsonIgnore]
    public Guid CompoundMaterialGuid { get; set; }
  }
}
