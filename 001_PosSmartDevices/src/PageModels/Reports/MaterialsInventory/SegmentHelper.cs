/*
 * Fills each inventory material's Segments dictionary with one entry per segment tied to the
 * materials' parent categories. SetRelatedSegments gathers the distinct parents into a quoted,
 * comma-separated string and asks SegmentService for their segments. GetSegmentsRelatedElements
 * then loads each segment's elements into the caller's list, and GetSegmentElement finds each
 * material's element per segment. The caller's list is cleared and refilled, so it also serves as
 * an output.
 */
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.MatSegmentation;
using PosSmartDevices.Models.Reports;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PosSmartDevices.PageModels.Reports.MaterialsInventory
{
    class SegmentHelper
    {

        #region Fields

        #endregion

        #region Constructor
        public SegmentHelper() { }
        #endregion

        #region Methods

        public void SetRelatedSegments(ObservableCollection<MaterialsInventoryModel> materials, List<SegmentElements> segmentElemnetsList)
        {
            // The set keeps each parent out of the string more than once: parents A, B, A give
            // "'A','B'" once the trailing comma is removed.
            HashSet<Guid> materialsParentsList = new HashSet<Guid>();

            // get the related materials categories 
            string parentsStr = "";
            foreach (MaterialsInventoryModel material in materials)
            {
                if (!material.MatParent.IsNullOrEmpty() && !materialsParentsList.Contains(material.MatParent))
                {
                    materialsParentsList.Add(material.MatParent);
                    parentsStr += "'" + material.MatParent.ToString() + "',";
                }
            }

            // With no parents at all, this returns before the list is cleared or any Segments is
            // reset, so earlier results stay as they were.
            if (string.IsNullOrEmpty(parentsStr)) return;
            parentsStr = parentsStr.Remove(parentsStr.Length - 1);

            // get the related segments list 
            var materialsSegmentsList = SegmentService.GetMaterialsSegments(parentsStr);
            // get the related segment elements list
            segmentElemnetsList.Clear();
            GetSegmentsRelatedElements(materialsSegmentsList, segmentElemnetsList);

            //// assign the related segments    
            foreach (MaterialsInventoryModel material in materials)
            {
                // Every material gets a fresh dictionary with one key per segment, holding an
                // empty string when there is no parent or no element found. Keys are segment
                // NameLocale values, so two segments with the same name share one entry and the
                // later one wins.
                material.Segments = new Dictionary<string, object>();
                foreach (SegmentElements segment in segmentElemnetsList)
                {
                    if (!material.MatParent.IsNullOrEmpty())
                    {
                        var element = GetSegmentElement(material, segment);
                        if (element != null)
                        {
                            material.Segments[segment.Segment.NameLocale] = element.NameLocale;
                        }
                        else material.Segments[segment.Segment.NameLocale] = string.Empty;
                    }
                    else
                    {
                        material.Segments[segment.Segment.NameLocale] = string.Empty;
                    }
                }
            }
        }

        private void GetSegmentsRelatedElements(List<Segment> segmentModelList, List<SegmentElements> segmentElemnetsList)
        {
            foreach (Segment segment in segmentModelList)
            {
                SegmentElements model = default(SegmentElements);
                model.Segment = segment;
                model.SegmentMappingColumn = segment.NameLocale;
                var elementsList = SegmentService.GetSegmentElements(segment.Id);
                model.Elements = new HashSet<SegmentElement>(elementsList);
                segmentElemnetsList.Add(model);
            }
        }

        /// <summary>
        /// Walks the segment's elements in set order, making one service call per element until a
        /// call returns any row, then returns that row's first element, or null if no call does.
        /// </summary>
        private SegmentElement GetSegmentElement(MaterialsInventoryModel mat, SegmentElements segment)
        {
            List<SegmentElement> elementModelList = new List<SegmentElement>();


            foreach (var element in segment.Elements)
            {
                elementModelList = SegmentService.GetMaterialSegmentElements(mat.MatGUID, element.Id);
                if (elementModelList.Count >= 1) break;
            }
            // After the loop the list holds the last call's result, or stays empty when the
            // segment has no elements.
            if (elementModelList.Count == 0) return null;
            return elementModelList[0];


        }
        #endregion
    }
}
