/*
 * Compares a local ticket with the copy fetched from the server and reports the first difference
 * found. CompareWithServerVersion stores both versions in fields and then runs the private checks
 * in a fixed order; each check reads those fields, so the checks only make sense after that call
 * has set them. GetCompareWithServerVersionResulMsg turns a result into a short text.
 */
namespace PosSmartDevices.Models.Orders
{
  using static PosSmartDevices.Data.DataRepository;
  using PosSmartDevices.PageModels;
  using System;
  using System.Threading.Tasks;

  public class OrderHelper
  {
    private TicketViewModel _localVersion;
    private TicketViewModel _serverVersion;

    public async Task<OrderCompareWithServerVersionResult> CompareWithServerVersion(TicketViewModel order)
    {
      _localVersion = order;
      // The server copy is fetched through TicketsService before any check runs.
      _serverVersion = await GetOrder(order.Guid);

      if (_localVersion == null)
        return OrderCompareWithServerVersionResult.None;
      // Only the first failing check is reported, so an order whose item count and state both
      // changed returns ItemsIsChanged.
      if (!CheckExistServerVersion())
        return OrderCompareWithServerVersionResult.NotExistOnServer;
      if (!CheckOrderItem())
        return OrderCompareWithServerVersionResult.ItemsIsChanged;
      if (!CheckState())
        return OrderCompareWithServerVersionResult.StateIsChanged;
      if (!CheckDriver())
        return OrderCompareWithServerVersionResult.DriverIsChanged;
      if (!CheckCustomer())
        return OrderCompareWithServerVersionResult.CustomerIsChanged;

      return OrderCompareWithServerVersionResult.TheSame;
    }

    public string GetCompareWithServerVersionResulMsg(OrderCompareWithServerVersionResult compareResult)
    {
      switch (compareResult)
      {
        case OrderCompareWithServerVersionResult.ItemsIsChanged:
          return "ItemsIsChanged";
        case OrderCompareWithServerVersionResult.StateIsChanged:
          return "StateIsChanged";
        case OrderCompareWithServerVersionResult.DriverIsChanged:
          return "DriverIsChanged";
        case OrderCompareWithServerVersionResult.CustomerIsChanged:
          return "CustomerIsChanged";
        case OrderCompareWithServerVersionResult.NotExistOnServer:
          return "NotExistOnServer";
        // TheSame, None and any other value give an empty string.
        default:
          return string.Empty;
      }
    }

    private async Task<TicketViewModel> GetOrder(Guid orderGuid)
    {
      return await TicketsService.GetOrderAsync(orderGuid);
    }

    private bool CheckExistServerVersion()
    {
      if (_serverVersion == null)
        return false;

      return true;
    }

    /// <summary>
    /// Compares item counts only, not contents. Three local and three server items pass even if the
    /// items differ, while a null list on either side counts as changed.
    /// </summary>
    private bool CheckOrderItem()
    {
      if (_localVersion.TicketItems == null)
        return false;
      if (_serverVersion.TicketItems == null)
        return false;

      if (_localVersion.TicketItems.Count != _serverVersion.TicketItems.Count)
        return false;

      return true;
    }

    private bool CheckState()
    {
      if (_localVersion.State != _serverVersion.State)
        return false;

      return true;
    }

    private bool CheckDriver()
    {
      // A missing OrderInfo on either side is reported as a driver change, even when both are
      // missing.
      if (_localVersion.OrderInfo == null)
        return false;
      if (_serverVersion.OrderInfo == null)
        return false;

      if (_localVersion.OrderInfo.DriverGUID != _serverVersion.OrderInfo.DriverGUID)
        return false;

      return true;
    }

    private bool CheckCustomer()
    {
      if (_localVersion.CustomerGuid != _serverVersion.CustomerGuid)
        return false;

      return true;
    }
  }
}
