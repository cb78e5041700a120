/*
 * Keeps one on/off switch per customer address field, each paired with a read-only Hidden property
 * that is its negation, so views can bind to either form. The constructor decides which fields
 * start visible.
 */
namespace PosSmartDevices.Models.AddressModels
{
  using PosSmartDevices.Common;

  public class CustomerAddressCustomizeModel
  {
    public bool StateIsToggled { get; set; }
    public bool CityIsToggled { get; set; }
    public bool AreaIsToggled { get; set; }
    public bool StreetIsToggled { get; set; }
    public bool ZipCodeIsToggled { get; set; }
    public bool POBoxIsToggled { get; set; }
    public bool BulidingNumberIsToggled { get; set; }
    public bool FloorNumberIsToggled { get; set; }
    public bool MoreDetailsIsToggled { get; set; }
    public bool LatitudeIsToggled { get; set; }
    public bool LongitudeIsToggled { get; set; }


    /// <summary>
    /// Each Hidden value is computed on every read, so changing a Toggled property changes its
    /// Hidden partner at once; there is no second stored flag to keep in sync.
    /// </summary>
    public bool StateIsHidden => !StateIsToggled;
    public bool CityIsHidden => !CityIsToggled;
    public bool AreaIsHidden => !AreaIsToggled;
    public bool StreetIsHidden => !StreetIsToggled;
    public bool ZipCodeIsHidden => !ZipCodeIsToggled;
    public bool POBoxIsHidden => !POBoxIsToggled;
    public bool BulidingNumberIsHidden => !BulidingNumberIsToggled;
    public bool FloorNumberIsHidden => !FloorNumberIsToggled;
    public bool MoreDetailsIsHidden => !MoreDetailsIsToggled;
    public bool LatitudeIsHidden => !LatitudeIsToggled;
    public bool LongitudeIsHidden => !LongitudeIsToggled;


    public CustomerAddressCustomizeModel()
    {
      // Five fields start shown (City, Area, Street, BulidingNumber, FloorNumber) and six start
      // hidden; for example, StateIsHidden is true on a new instance.
      StateIsToggled = false;
      CityIsToggled = true;
      AreaIsToggled = true;
      StreetIsToggled = true;
      ZipCodeIsToggled = false;
      POBoxIsToggled = false;
      BulidingNumberIsToggled = true;
      FloorNumberIsToggled = true;
      MoreDetailsIsToggled = false;
      LatitudeIsToggled = false;
      LongitudeIsToggled = false;
    }
  }
}
