/*
 * Builds a grid of segment names for a set of compound materials that belong to one parent. The
 * constructor loads each material's segment elements and the parent's header segments from the
 * SQLite segment service. It then groups the elements by material, sorts the groups by their
 * joined names and writes one grid row per material below a header row. When no compound materials
 * are passed, IsAllCompoundMaterial is set and nothing is loaded, so HederSegments and
 * CompoundMatSegmentElements stay null and CompundMatGrid stays empty. The element list and
 * HederSegments must both be set before IntializeCompundMatGrid runs, because it reads both.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Utilities;
using System;
using Xamarin.Forms.Xaml;
using PosSmartDevices.Models.SpecialOffers;
using Xamarin.Forms;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.GridViewModels;
using PosSmartDevices.Services;
using System.Linq;
using PosSmartDevices.Resources;
using PosSmartDevices.Models.MatSegmentation;
using System.Collections.Generic;
using Rg.Plugins.Popup.Extensions;

namespace PosSmartDevices.PageModels.SpecialOfferViewModels

{
    public class MaterialCompoundPageViewModel : ViewModelBase
    {
        public List<Segment> HederSegments;
        public List<SegmentElement> CompoundMatSegmentElements;
        public CellViewModel ParentCompoundMaterial;
        public bool IsSomeCompoundMaterial => !IsAllCompoundMaterial;
           /// <summary>
           /// Row 0 holds the header segment names; each later row holds one material's element
           /// names.
           /// </summary>
           public  List<List<string>> CompundMatGrid = new List<List<string>>();
       /// <summary>
       /// Scratch list that SortCompundMaterial fills and IntializeCompundMatGrid empties again.
       /// </summary>
       public List<CompundMaterial> SortedCompundMaterial = new List<CompundMaterial>();
    public bool IsAllCompoundMaterial = false;


        public MaterialCompoundPageViewModel(Guid parentGuid, List<CellViewModel> compoundMaterials = null, CellViewModel parentCompoundMaterial = null)
        {
            // A null list and an empty list are treated the same: both mean all compound
            // materials, and no data is loaded.
            IsAllCompoundMaterial =  compoundMaterials == null || compoundMaterials.Count == 0;
            ParentCompoundMaterial = parentCompoundMaterial;
            if (IsSomeCompoundMaterial)
            {
                SetMaterialRowSegmentElements(compoundMaterials);

                SetHederSegments(parentGuid);
                IntializeCompundMatGrid();
            }
        }
        public void SetHederSegments(Guid parentGuid)
        {
            // The GUID is wrapped in single quotes before it is handed to the service as its table
            // name argument.
            var tableName = "'" + parentGuid.ToString() + "'";
            HederSegments = SqlLiteDataRepository.SegmentService.GetMaterialsSegments(tableName);
        }
        public void SetMaterialRowSegmentElements(List<CellViewModel> compoundMaterials)
        {
            var guids = "";
            foreach (var compoundMaterial in compoundMaterials)
            {
                // Builds a comma-separated list of quoted GUIDs; for two items it is "'a','b',"
                // before the last step.
                guids += "'" + compoundMaterial.GUID.ToString() + "',";
            }
            // Drops the trailing comma. The constructor calls this only with a non-empty list, so
            // that comma is always present.
            guids = guids.Remove(guids.Length - 1);
            CompoundMatSegmentElements = SqlLiteDataRepository.SegmentService.GetCompundMaterialSegmentElements(guids);
        }

        public void SortCompundMaterial()
        {
            var MatSegmentElementList = new List<SegmentElement>(CompoundMatSegmentElements);
            // Takes the first remaining element and collects the names of all elements of the same
            // material, then removes that material's elements, so each material yields one entry
            // whatever order its elements arrive in.
            while (MatSegmentElementList.Count > 0)
            {
                var MatSegmentElement = MatSegmentElementList[0];
                var matSegmentElements = MatSegmentElementList.Where(se => se.CompoundMaterialGuid == MatSegmentElement.CompoundMaterialGuid).Select(H => H.NameLocale).ToList();
                CompundMaterial compMat = default(CompundMaterial);
                for (int i = 0; i < matSegmentElements.Count; i++)
                    compMat.ConcatedMatCompoundsNames += matSegmentElements[i] + "-";
                // Names are joined with "-": the elements "Red" and "Large" give "Red-Large-", and
                // the trailing dash is dropped to leave "Red-Large".
                compMat.ConcatedMatCompoundsNames = compMat.ConcatedMatCompoundsNames.Remove(compMat.ConcatedMatCompoundsNames.Length - 1);
                compMat.MatGuid = MatSegmentElement.CompoundMaterialGuid; 
                SortedCompundMaterial.Add(compMat);
                MatSegmentElementList.RemoveAll(c => c.CompoundMaterialGuid == MatSegmentElement.CompoundMaterialGuid);
            }
            // Drops entries whose MatGuid is null or empty, then sorts the rest by their joined
            // names, which fixes the order of the grid rows.
            SortedCompundMaterial = SortedCompundMaterial.Where(s=>!s.MatGuid.IsNullOrEmpty()).OrderBy(m=>m.ConcatedMatCompoundsNames).ToList();
        }

        public void IntializeCompundMatGrid()
        {
            SortCompundMaterial();
            CompundMatGrid.Add(HederSegments.Select(H => H.NameLocale).ToList());
            // Rows follow the sorted order. Each pass removes the material it just wrote, so the
            // loop ends with SortedCompundMaterial empty.
            while (SortedCompundMaterial.Count > 0)
            {
                var MatSegmentElement = SortedCompundMaterial[0];
                CompundMatGrid.Add(CompoundMatSegmentElements.Where(se => se.CompoundMaterialGuid == MatSegmentElement.MatGuid).Select(H => H.NameLocale).ToList());
                SortedCompundMaterial.RemoveAll(c => c.MatGuid == MatSegmentElement.MatGuid);
            }
        }
    }
}
