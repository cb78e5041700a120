/*
 * Looks up the elements a given material uses for one segment by joining the material-segment
 * link, the material-segment-element link and the element table. Rows come back ordered by the
 * link's Number. If the query throws, the method returns null instead of a list.
 */
using System;
using System.Collections.Generic;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Models.MatSegmentation;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteSegmentElementService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    /// <summary>
    /// Segment Element Service
    /// </summary>
    public class SqliteSegmentElementService : SqlLiteDataService<SegmentElement>
    {
        /// <summary>
        /// Get Segment  Elements
        /// </summary>
        /// <param name="matGuid">MAT GUID</param>
        /// <param name="segmentGuid">SEGMENT GUID</param>
        /// <returns>Segment Element List</returns>
        public List<SegmentElement> GetSegmentElementByMatSegGuid(Guid matGuid, Guid segmentGuid)
        {
            List<SegmentElement> elements = null;
            try
            {
                // Both ids are written into the SQL as the text Guid.ToString() produces, and only
                // the six listed columns are selected, so other SegmentElement properties keep
                // their default values.
                var query = $"SELECT se.Id, se.Code,se.Name,se.LatinName,se.SegmentId,se.Number FROM MaterialSegment AS ms" +
                            $" INNER JOIN MaterialSegmentElement AS mse ON(mse.MaterialSegmentId = ms.Id) INNER JOIN SegmentElement AS se ON(mse.ElementId = se.Id)" +
                            $" WHERE MaterialId = '{matGuid}' AND ms.SegmentId = '{segmentGuid}' ORDER BY mse.Number";
                elements = Connection.Query<SegmentElement>(query);
            }
            catch (Exception)
            {
            }

            return elements;
        }
    }
}
