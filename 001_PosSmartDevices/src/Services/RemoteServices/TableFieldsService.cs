/*
 * Fetches the table field names in one GET, sending the current right-to-left setting as
 * isRTL=True or isRTL=False.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Common;
using Newtonsoft.Json;
using RestClient.Client;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.TableFieldsService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class TableFieldsService : DataService<TableField>
    {
        public async Task<List<Models.TableField>> GetTableFldsName()
        {
            bool isRTL = Configuration.IsRtl();
            // There is no error handling here, so a failed request surfaces to the caller as an
            // exception.
            var x = await RestClient.GetAllAsync($"api/TableFields/GetTableFldsName?isRTL={isRTL}", true, false);
            return x;
        }
    }
}
