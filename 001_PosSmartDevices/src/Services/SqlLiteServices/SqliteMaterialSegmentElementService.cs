/*
 * Exposes the MaterialSegmentElement table through the SqlLiteDataService base, adds no members,
 * and registers the class with the Xamarin.Forms DependencyService.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models.MatSegmentation;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteMaterialSegmentElementService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqliteMaterialSegmentElementService : SqlLiteDataService<MaterialSegmentElement>
    {

    }
}
