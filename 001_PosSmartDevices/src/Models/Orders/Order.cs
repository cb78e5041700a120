/*
 * Carries the core fields of an order. Each property is a plain pass-through to its private
 * backing field, with no checks or side effects.
 */
namespace PosSmartDevices.Models.Orders
{
  using PosSmartDevices.Enum;
  using System;

  public class Order
  {
    private Guid _guid;
    private int _number;
    private Guid _customerGuid;
    private OrderType _type;
    private DateTime _createDate;
    private DateTime _edd;
    private DateTime _etd;
    /// <summary>
    /// The UTC fields are stored apart from EDD and ETD, and setting one never updates the other,
    /// so both pairs must be assigned separately.
    /// </summary>
    private DateTime _eddUTC;
    private DateTime _etdUTC;

    public Guid Guid
    {
      get { return _guid; }
      set { _guid = value; }
    }

    public int Number
    {
      get { return _number; }
      set { _number = value; }
    }

    public Guid CustomerGuid
    {
      get { return _customerGuid; }
      set { _customerGuid = value; }
    }

    public OrderType Type
    {
      get { return _type; }
      set { _type = value; }
    }

    public DateTime CreateDate
    {
      get { return _createDate; }
      set { _createDate = value; }
    }

    public DateTime EDD
    {
      get { return _edd; }
      set { _edd = value; }
    }

    public DateTime ETD
    {
      get { return _etd; }
      set {_etd = value; }
    }

    public DateTime EDDUTC
    {
      get { return _eddUTC; }
      set { _eddUTC = value; }
    }

    public DateTime ETDUTC
    {
      get { return _etdUTC; }
      set { _etdUTC = value; }
    }

  }
}
