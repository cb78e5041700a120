/*
 * Fetches one station's segmentation data from the server: segments, segment elements, material
 * segments, material segment elements and material elements. Each method builds its own typed
 * ApiClient and puts the station Guid into the stationGuid query parameter of a GET under
 * api/MatSegmentation. It returns the deserialized list. The five calls share no state, so callers
 * may issue them in any order, and a failure inside a call is rethrown to the caller.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models.MatSegmentation;
using RestClient.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.MatSegmentationService))]
namespace PosSmartDevices.Services.RemoteServices
{
    /// <summary>
    /// The Xamarin.Forms Dependency attribute above registers this class so DependencyService can
    /// resolve it. None of its methods use the inherited DataService client.
    /// </summary>
    public class MatSegmentationService : DataService<Segment>
    {
        public async Task<List<Segment>> GetSegmentList(Guid posGuid)
        {
            try
            {
                var restClient = new ApiClient<Guid, List<Segment>>();
                // A Guid is formatted in its hyphenated 36-character form, which needs no escaping
                // in a query string.
                var uri = string.Format("api/MatSegmentation/GetSegments?stationGuid={0}", posGuid);
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        public async Task<List<SegmentElement>> GetSegmentElementsList(Guid posGuid)
        {
            var restClient = new ApiClient<Guid, List<SegmentElement>>();
            try
            {
                var uri = string.Format("api/MatSegmentation/GetSegmentElements?stationGuid={0}", posGuid);
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public async Task<List<MaterialSegment>> GetMaterialSegmentsList(Guid posGuid)
        {
            var restClient = new ApiClient<Guid, List<MaterialSegment>>();
            try
            {
                var uri = string.Format("api/MatSegmentation/GetMaterialSegments?stationGuid={0}", posGuid);
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public async Task<List<MaterialSegmentElement>> GetMaterialSegmentElementsList(Guid posGuid)
        {
            var restClient = new ApiClient<Guid, List<MaterialSegmentElement>>();
            try
            {
                var uri = string.Format("api/MatSegmentation/GetMaterialSegmentElements?stationGuid={0}", posGuid);
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public async Task<List<MaterialElement>> GetMaterialElementsList(Guid posGuid)
        {
            var restClient = new ApiClient<Guid, List<MaterialElement>>();
            try
            {
                var uri = string.Format("api/MatSegmentation/GetMaterialElements?stationGuid={0}", posGuid);
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
