/*
 * Fetches report data from api/Reports: a station's most profitable materials of the last month,
 * top-selling products, POS sales analysis for a shift and period, and a driver's orders for a
 * day. Dates are written with the invariant culture and the yyyy-MM-dd HH:mm:ss pattern, so the
 * query does not depend on the device's regional settings. The three reports that take dates catch
 * every exception and return null, so callers see null for a failed report. The profit-materials
 * call lets errors propagate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PosSmartDevices.Data;
using System.Threading.Tasks;
using PosSmartDevices.Models.Reports;
using RestClient.Client;
using PosSmartDevices.Common;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.ReportService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class ReportService : DataService<SalesAnalysisTopProfitMaterial>
    {
        /// <summary>
        /// Uses the inherited RestClient rather than a typed ApiClient.
        /// </summary>
        public async Task<List<SalesAnalysisTopProfitMaterial>> GetLastMonthBestProfitMaterials(Guid stationGuid)
        {
            var uri = $"api/Reports/GetLastMonthBestProfitMaterials/?stationGuid={stationGuid}";
            var res= await RestClient.GetAllAsync(uri, true, true);
            return res;
        }

        public async Task<List<TopProductSaleModel>> GetRepTopProductSale(Guid posGuid, DateTime startDate, DateTime endDate, string SaleBy)
        {
            ApiClient<Guid, List<TopProductSaleModel>> restClient = new ApiClient<Guid, List<TopProductSaleModel>>();
            try
            {
                var dateTimeFormat = "yyyy-MM-dd HH:mm:ss";
                // Here the formatted dates pass through Uri.EscapeDataString, which turns the
                // space into %20 and each colon into %3A. SaleBy is appended as given.
                var uri = $"api/Reports/GetRepTopProductSale?POSStationGuid={posGuid}&startDate={Uri.EscapeDataString(startDate.ToString(dateTimeFormat, CultureInfo.InvariantCulture))}&endDate={Uri.EscapeDataString(endDate.ToString(dateTimeFormat, CultureInfo.InvariantCulture))}&saleBy={SaleBy}";
                return await restClient.GetAsync(uri, true, true);
            }
            catch (Exception)
            {
            }
            return null;
        }
        public async Task<List<POSSalesAnalysisModel>> GetRepPOSSalesAnalysis(Guid posGuid,Guid currentShiftGuid, DateTime startDate, DateTime endDate)
        {
            ApiClient<Guid, List<POSSalesAnalysisModel>> restClient = new ApiClient<Guid, List<POSSalesAnalysisModel>>();
            try
            {
                var dateTimeFormat = "yyyy-MM-dd HH:mm:ss";
                // In this query the dates are inserted without Uri.EscapeDataString, so the space
                // between date and time stays in the string.
                var uri = $"api/Reports/RepPOSSalesAnalysis?POSStationGuid={posGuid}&currentShiftGuid={currentShiftGuid}&startDate={startDate.ToString(dateTimeFormat, CultureInfo.InvariantCulture)}&endDate={endDate.ToString(dateTimeFormat, CultureInfo.InvariantCulture)}";
                return await restClient.GetAsync(uri, true, true);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public async Task<DriverOrdersReportModel> GetDriverOrdersReportAsync(Guid driverGUID, DateTime date)
        {
            try
            {
                var dateTimeFormat = "yyyy-MM-dd HH:mm:ss";
                // isRtl is the value of Configuration.IsRtl(), rendered as True or False.
                var url = $"api/Reports/GetDriverOrdersReport?driverGUID={driverGUID}&date={date.ToString(dateTimeFormat, CultureInfo.InvariantCulture)}&isRtl={Configuration.IsRtl()}";
                var restClient = new ApiClient<Guid, DriverOrdersReportModel>();
                var ticket = await restClient.GetAsync(url, true, true);
                return ticket;
            }
            catch (Exception)
            {
               
            }
            return null;
        }
    }
}
