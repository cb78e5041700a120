/*
 * Sends the device's operation permissions to the server in one batch through
 * ApiClient.SaveAllAsync and returns no result.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using RestClient.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.OperationPermissionService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class OperationPermissionService : DataService<OperationPermission>
    {
        public async Task SetOperationPermissions(List<OperationPermission> operationPermissions)
        {
            // A null list sends nothing, but an empty list is still passed to SaveAllAsync.
            if (operationPermissions != null)
            {
                var restClient = new ApiClient<OperationPermission, OperationPermission>();
                await restClient.SaveAllAsync(operationPermissions, "api/OperationPermission/SetOperationPermissions", false);
            }
        }
    }
}
