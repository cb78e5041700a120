using PosSmartDevices.Data;
using PosSmartDevices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteDeliveryAreaService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqliteDeliveryAreaService : SqlLiteDataService<DeliveryArea>
    {
        public async Task<bool> AddDeliveryAreas(List<DeliveryArea> areas)
        {
            return await AddAll(areas);
        }

        /// <summary>
        /// A row with an empty AreaGUID acts as a catch-all, so any area counts as defined once
        /// such a row exists.
        /// </summary>
        public bool IsAreaDefined(Guid areaGuid)
        {
            DeliveryArea area = Connection.Table<DeliveryArea>().Where(a => a.AreaGUID == areaGuid || a.AreaGUID == Guid.Empty).FirstOrDefault();
            return (area != null);
        }

        public double GetDeliveryFee(Guid areaGuid)
        {
            // The exact area is preferred; the catch-all row is used only when the area has no
            // row of its own. With no match the fee is 0.
            DeliveryArea area = Connection.Table<DeliveryArea>().Where(a => a.AreaGUID == areaGuid).FirstOrDefault()
                ?? Connection.Table<DeliveryArea>().Where(a => a.AreaGUID == Guid.Empty).FirstOrDefault();
            return (area != null) ? area.DeliveryFee : 0;
        }
    }
}
