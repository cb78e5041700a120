/*
 * Registers a data service for CollectiveGroupItemModel that adds no members to its generic
 * SqlLiteDataService base.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteCollectiveGroupItemService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    using PosSmartDevices.Data;
    using PosSmartDevices.Models;

    public class SqlLiteCollectiveGroupItemService : SqlLiteDataService<CollectiveGroupItemModel>
    {
    }
}
