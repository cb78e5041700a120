/*
 * Registers a MaterialSegment data service with the Xamarin.Forms DependencyService; all of its
 * behaviour comes from the SqlLiteDataService base.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models.MatSegmentation;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteMaterialSegmentService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqliteMaterialSegmentService : SqlLiteDataService<MaterialSegment>
    {
    }
}
