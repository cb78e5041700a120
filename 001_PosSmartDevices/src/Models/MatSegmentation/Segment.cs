/*
 * Describes a segment with a Name, a LatinName and an optional Number, keyed by Id in SQLite.
 */
namespace PosSmartDevices.Models.MatSegmentation
{
  using Newtonsoft.Json;
  using PosSmartDevices.Common;
  using SQLite;
  using System;

  public  class Segment
  {
    [PrimaryKey]
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string LatinName { get; set; }

    public int? Number { get; set; }

    #region To support save and cach mechanism we make NameLocale not to save in database
    /// <summary>
    /// Computed on every read and left out of JSON. Right-to-left gives Name; otherwise LatinName
    /// is used unless it is blank.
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
  }
}
