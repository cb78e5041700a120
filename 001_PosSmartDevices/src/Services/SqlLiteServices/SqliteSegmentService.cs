/*
 * Reads segment data for materials with hand-built SQL over the Segment, MaterialSegment,
 * SegmentElement and MaterialElement tables. Two methods take a single material or segment id, two
 * take a ready-made list of material ids for an IN clause, and one takes a material id and an
 * element id. Each method returns null instead of a list when its query throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Models.MatSegmentation;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteSegmentService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    /// <summary>
    /// Segment Service
    /// </summary>
    public class SqliteSegmentService : SqlLiteDataService<Segment>
    {
        /// <summary>
        /// Get Segment By Mat Guid
        /// </summary>
        /// <param name="matGuid"> Mat Guid</param>
        /// <returns>Segment List</returns>
        public List<Segment> GetSegmentByMatGuid(Guid matGuid)
        {
            List<Segment> segList = null;
            try
            {
                // Segments come back in the order of the material link's Number, not the segment's
                // own Number.
                var query = $"select s.Id, s.Name, s.LatinName, s.Number from Segment as s inner join MaterialSegment as ms on s.Id = ms.SegmentId where ms.MaterialId ='{matGuid}' order by ms.Number";
                segList = Connection.Query<Segment>(query);
            }
            catch (Exception)
            {
            }

            return segList;
        }

        /// <summary>
        /// get Materials Segments
        /// </summary>
        /// <param name="MaterialsGuid">Materials Guids string</param>
        /// <returns>List of Segment</returns>
        public List<Segment> GetMaterialsSegments(string MaterialsGuid)
        {
            // MaterialsGuid is inserted verbatim between the parentheses, so the caller must pass
            // ids that are already quoted and comma-separated; for example "'id1','id2'" becomes
            // IN ('id1','id2').
            string materials = "IN (" + MaterialsGuid + ")";
            List<Segment> segList = null;
            try
            {
                // Grouping on all selected columns collapses a segment linked to several of the
                // listed materials into a single row.
                var query = $"SELECT s.Id, s.Name, s.LatinName, s.Number FROM Segment AS s INNER JOIN MaterialSegment AS ms ON s.Id = ms.SegmentId WHERE ms.MaterialId " + materials +" GROUP BY s.Id, s.Name, s.LatinName, s.Number";
                segList = Connection.Query<Segment>(query);
            }
            catch (Exception)
            {
            }

            return segList;
        }

        /// <summary>
        /// Get Segment  Elements
        /// </summary>
        /// <param name="segmentGuid">SEGMENT GUID</param>
        /// <returns>Segment Element List</returns>
        public List<SegmentElement> GetSegmentElements(Guid segmentGuid)
        {
            List<SegmentElement> elements = null;
            try
            {
                // Returns every element of the segment, sorted by the element's Number.
                var query = $"SELECT se.* FROM SegmentElement AS se WHERE se.SegmentId = '" + segmentGuid + "' Order By se.Number";
                elements = Connection.Query<SegmentElement>(query);
            }
            catch (Exception)
            {
            }
            return elements;
        }


        /// <summary>
        /// Get Material Segment Elements
        /// </summary>
        /// <param name="matGuid">MAt GUID</param>
        /// <param name="segElement">SEGMENT ELEMENT GUID</param>
        /// <returns>Segment Element List</returns>
        public List<SegmentElement> GetMaterialSegmentElements(Guid matGuid,Guid segElement)
        {
            List<SegmentElement> elements = null;
            try
            {
            // The second argument is compared with ElementId, so the result holds the given
            // element only when the material is linked to it in MaterialElement, rather than all
            // elements of a segment.
            var query = $"SELECT se.* FROM MaterialElement AS mes INNER JOIN SegmentElement AS se ON (se.Id = mes.ElementId)" + "WHERE mes.MaterialId = '" + matGuid + "' AND mes.ElementId = '" + segElement + "'";

                elements = Connection.Query<SegmentElement>(query);
            }
            catch (Exception)
            {
            }
            return elements;
        }


        /// <summary>
        /// Get Compund Material Segment List
        /// </summary>
        /// <param name="MaterialsGuid">Materials Guids string</param>
        /// <returns>List SegmentElement</returns>
        public List<SegmentElement> GetCompundMaterialSegmentElements(string MaterialsGuid)
        {
            List<SegmentElement> elements = null;
            try
            {
                string materials = "IN (" + MaterialsGuid + ")";

                // The subquery keeps the MaterialElement rows for the listed materials, and its
                // MaterialId is aliased CompoundMaterialGuid so each element row carries its
                // material; an element shared by two materials appears twice. Order is bracketed
                // because it is an SQL keyword.
                var query = $"SELECT se.*,me.MaterialId AS CompoundMaterialGuid FROM SegmentElement As se INNER JOIN(SElECT * FROM MaterialElement mt where mt.MaterialId " + materials + ") me on me.ElementId = se.Id Order By me.[Order]";

                elements = Connection.Query<SegmentElement>(query);
            }
            catch (Exception)
            {
            }
            return elements;
        }
    }
}
