/*
 * Loads the permission sets of a station: one call gets employee permissions and another gets
 * supervisor permissions. Both send a GET with posGuid in the query and return the whole
 * station-level object, and nothing is cached.
 */
using PosSmartDevices.Data;
using RestClient.Client;
using System;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.EmployeePermissionService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class EmployeePermissionService : DataService<Models.EmployeePermission>
    {
        public async Task<Models.StationEmployeesPermissions> GetEmployeePermissionsAsync(Guid posGuid)
        {
            ApiClient<Guid, Models.StationEmployeesPermissions> _apiClient = new ApiClient<Guid, Models.StationEmployeesPermissions>();
            return await _apiClient.GetAsync($"api/EmployeePermissions/GetEmployeePermissions/?posGuid={posGuid}", true, false);
        }

        /// <summary>
        /// Works like the employee call but deserializes into StationSuperVisorsPermissions from a
        /// separate endpoint.
        /// </summary>
        public async Task<Models.StationSuperVisorsPermissions> GetSuperVisorPermissionAsync(Guid posGuid)
        {
            ApiClient<Guid, Models.StationSuperVisorsPermissions> _apiClient = new ApiClient<Guid, Models.StationSuperVisorsPermissions>();
            return await _apiClient.GetAsync($"api/EmployeePermissions/GetSuperVisorPermissions/?posGuid={posGuid}", true, false);
        }
    }
}
