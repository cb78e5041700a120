/*
 * Holds one country record with no parent link, and chooses its display name by text direction.
 */
namespace PosSmartDevices.Models.AddressModels
{
  using PosSmartDevices.Common;
  using System;

  public class CountryModel
  {
    public Guid Guid { get; set; }

    public int Number { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string LatinName { get; set; }

    public string LocalizedName => ToString();


    public CountryModel()
    {
      Guid = Guid.Empty;
      Number = 0;
      Code = string.Empty;
      Name = string.Empty;
      LatinName = string.Empty;
    }

    public override string ToString()
    {
      bool isRtl = Configuration.IsRtl();

      // LocalizedName goes through this method, so both always return the same text.
      return isRtl ? Name : string.IsNullOrWhiteSpace(LatinName) ? Name : LatinName;
    }
  }
}
