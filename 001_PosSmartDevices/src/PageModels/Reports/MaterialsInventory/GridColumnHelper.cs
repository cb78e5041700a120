/*
 * Builds the columns of a Syncfusion SfDataGrid for the materials inventory report, together with
 * a matching list of MaterialInventoryGroupping entries that say which columns can be grouped.
 * PreparGridColumns adds 19 fixed columns, named by the integer constants, and then one column for
 * each segment element. Every column binds through the indexer path Values[key]. For fixed columns
 * the key is a MaterialsInventoryModel property name, and for dynamic columns it is the segment's
 * NameLocale. The switch methods turn an ID into a key, header text, default visibility and
 * groupability. HiddenColumn is the only shared state and is read while columns are built, so it
 * must be filled before PreparGridColumns runs.
 */
using PosSmartDevices.Models.Reports;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.Reports.MaterialsInventory
{
    public class GridColumnHelper
    {
        /// <summary>
        /// These column IDs are the switch keys used throughout the class, and each of the 19
        /// values is distinct. Any other integer falls to the default branches, which give an empty
        /// mapping and header, a hidden column and no grouping.
        /// </summary>
        private const int ID_GROUP = 1;
        private const int ID_MATERIAL = 2;
        /// <summary>
        /// Only this ID is public, so it is the one that code outside the class can name, for
        /// example when adding it to HiddenColumn.
        /// </summary>
        public const int ID_STORE = 3;
        private const int ID_DEFUNIT = 4;
        private const int ID_DEFUNIT_QTY = 5;
        private const int ID_UNIT1 = 6;
        private const int ID_UNIT1_QTY = 7;
        private const int ID_UNIT2 = 8;
        private const int ID_UNIT2_QTY = 9;
        private const int ID_UNIT3 = 10;
        private const int ID_UNIT3_QTY = 11;
        private const int ID_DEFUNIT_WAITINGQTY = 12;
        private const int ID_UNIT1_WAITINGQTY = 13;
        private const int ID_UNIT2_WAITINGQTY = 14;
        private const int ID_UNIT3_WAITINGQTY = 15;
        private const int ID_DEFUNIT_DELIVERYQTY = 16;
        private const int ID_UNIT1_DELIVERYQTY = 17;
        private const int ID_UNIT2_DELIVERYQTY = 18;
        private const int ID_UNIT3_DELIVERYQTY = 19;

        /// <summary>
        /// Holds IDs of fixed columns to force hidden. A listed ID is both hidden in the grid and
        /// given CanGroup false, which overrides IsHiddenColumn and ShowInGroupComboBox, but a
        /// listing can never make a column visible. Duplicates have no extra effect because only
        /// Contains is used, and dynamic segment columns are not affected.
        /// </summary>
        public List<int> HiddenColumn = new List<int> { };

        /// <summary>
        /// Returns the MaterialsInventoryModel property name for a column; the same name is used as the key
        /// into the row's Values dictionary, so it must match the keys the rows are filled with.
        /// </summary>
        public string GetColumnMappingName(int columnID)
        {
            switch (columnID)
            {
                case ID_GROUP:
                    return nameof(MaterialsInventoryModel.GroupNameLocale);
                case ID_MATERIAL:
                    return nameof(MaterialsInventoryModel.MatNameLocale);
                case ID_STORE:
                    return nameof(MaterialsInventoryModel.StoreNameLocale);
                case ID_DEFUNIT:
                    return nameof(MaterialsInventoryModel.DefUnit);
                case ID_DEFUNIT_QTY:
                    return nameof(MaterialsInventoryModel.DefQty);
                case ID_UNIT1:
                    return nameof(MaterialsInventoryModel.Unit1);
                case ID_UNIT1_QTY:
                    return nameof(MaterialsInventoryModel.QtyUnit1);
                case ID_UNIT2:
                    return nameof(MaterialsInventoryModel.Unit2);
                case ID_UNIT2_QTY:
                    return nameof(MaterialsInventoryModel.QtyUnit2);
                case ID_UNIT3:
                    return nameof(MaterialsInventoryModel.Unit3);
                case ID_UNIT3_QTY:
                    return nameof(MaterialsInventoryModel.QtyUnit3);
                case ID_DEFUNIT_WAITINGQTY:
                    return nameof(MaterialsInventoryModel.InWaitingQtyDef);
                case ID_UNIT1_WAITINGQTY:
                    return nameof(MaterialsInventoryModel.InWaitingQtyUnit1);
                case ID_UNIT2_WAITINGQTY:
                    return nameof(MaterialsInventoryModel.InWaitingQtyUnit2);
                case ID_UNIT3_WAITINGQTY:
                    return nameof(MaterialsInventoryModel.InWaitingQtyUnit3);
                case ID_DEFUNIT_DELIVERYQTY:
                    return nameof(MaterialsInventoryModel.InDeliveryQtyDef);
                case ID_UNIT1_DELIVERYQTY:
                    return nameof(MaterialsInventoryModel.InDeliveryQtyUnit1);
                case ID_UNIT2_DELIVERYQTY:
                    return nameof(MaterialsInventoryModel.InDeliveryQtyUnit2);
                case ID_UNIT3_DELIVERYQTY:
                    return nameof(MaterialsInventoryModel.InDeliveryQtyUnit3);
                default:
                    return string.Empty;

            }
        }
        /// <summary>
        /// Gives the localized header for a fixed column. The default unit and units 1 to 3 all
        /// share one text per quantity kind (Qty, InWaitingQty or InDeliveryQty), so these headers
        /// alone do not tell the units apart. Unknown IDs give an empty string.
        /// </summary>
        public string GetColumnHeaderText(int columnID)
        {
            switch (columnID)
            {
                case ID_GROUP:
                    return Resources.AppResources.Group;
                case ID_MATERIAL:
                    return Resources.AppResources.Material;
                case ID_STORE:
                    return Resources.AppResources.Store;
                case ID_DEFUNIT:
                    return Resources.AppResources.DefaultUnit;
                case ID_UNIT1:
                    return Resources.AppResources.Unit1;
                case ID_UNIT2:
                    return Resources.AppResources.Unit2;
                case ID_UNIT3:
                    return Resources.AppResources.Unit3;
                case ID_DEFUNIT_QTY:
                    return Resources.AppResources.Qty;
                case ID_UNIT1_QTY:
                    return Resources.AppResources.Qty;
                case ID_UNIT2_QTY:
                    return Resources.AppResources.Qty;
                case ID_UNIT3_QTY:
                    return Resources.AppResources.Qty;
                case ID_DEFUNIT_WAITINGQTY:
                    return Resources.AppResources.InWaitingQty;
                case ID_UNIT1_WAITINGQTY:
                    return Resources.AppResources.InWaitingQty;
                case ID_UNIT2_WAITINGQTY:
                    return Resources.AppResources.InWaitingQty;
                case ID_UNIT3_WAITINGQTY:
                    return Resources.AppResources.InWaitingQty;
                case ID_DEFUNIT_DELIVERYQTY:
                    return Resources.AppResources.InDeliveryQty;
                case ID_UNIT1_DELIVERYQTY:
                    return Resources.AppResources.InDeliveryQty;
                case ID_UNIT2_DELIVERYQTY:
                    return Resources.AppResources.InDeliveryQty;
                case ID_UNIT3_DELIVERYQTY:
                    return Resources.AppResources.InDeliveryQty;
                default:
                    return string.Empty;

            }
        }
        /// <summary>
        /// Returns the same text as GetColumnHeaderText for every ID. It feeds the ColumnName of
        /// grouping entries, so changing it alters only the grouping list and not the grid headers.
        /// </summary>
        public string GetGroupColumnHeaderText(int columnID)
        {
            switch (columnID)
            {
                case ID_GROUP:
                    return Resources.AppResources.Group;
                case ID_MATERIAL:
                    return Resources.AppResources.Material;
                case ID_STORE:
                    return Resources.AppResources.Store;
                case ID_DEFUNIT:
                    return Resources.AppResources.DefaultUnit;
                case ID_UNIT1:
                    return Resources.AppResources.Unit1;
                case ID_UNIT2:
                    return Resources.AppResources.Unit2;
                case ID_UNIT3:
                    return Resources.AppResources.Unit3;
                case ID_DEFUNIT_QTY:
                    return Resources.AppResources.Qty;
                case ID_UNIT1_QTY:
                    return Resources.AppResources.Qty;
                case ID_UNIT2_QTY:
                    return Resources.AppResources.Qty;
                case ID_UNIT3_QTY:
                    return Resources.AppResources.Qty;
                case ID_DEFUNIT_WAITINGQTY:
                    return Resources.AppResources.InWaitingQty;
                case ID_UNIT1_WAITINGQTY:
                    return Resources.AppResources.InWaitingQty;
                case ID_UNIT2_WAITINGQTY:
                    return Resources.AppResources.InWaitingQty;
                case ID_UNIT3_WAITINGQTY:
                    return Resources.AppResources.InWaitingQty;
                case ID_DEFUNIT_DELIVERYQTY:
                    return Resources.AppResources.InDeliveryQty;
                case ID_UNIT1_DELIVERYQTY:
                    return Resources.AppResources.InDeliveryQty;
                case ID_UNIT2_DELIVERYQTY:
                    return Resources.AppResources.InDeliveryQty;
                case ID_UNIT3_DELIVERYQTY:
                    return Resources.AppResources.InDeliveryQty;
                default:
                    return string.Empty;

            }
        }
        /// <summary>
        /// Decides the default CanGroup value. Only group, material, store, default unit and
        /// default quantity give true, and every other ID, unknown ones included, gives false.
        /// HiddenColumn can still turn a true into false in PrepareStaticColumn.
        /// </summary>
        bool ShowInGroupComboBox(int columnID)
        {
            switch (columnID)
            {
                case ID_GROUP:
                    return true;
                case ID_MATERIAL:
                    return true;
                case ID_STORE:
                    return true;
                case ID_DEFUNIT:
                    return true;
                case ID_DEFUNIT_QTY:
                    return true;

                case ID_UNIT1:
                    return false;
                case ID_UNIT2:
                    return false;
                case ID_UNIT3:
                    return false;
                case ID_UNIT1_QTY:
                    return false;
                case ID_UNIT2_QTY:
                    return false;
                case ID_UNIT3_QTY:
                    return false;
                case ID_DEFUNIT_WAITINGQTY:
                    return false;
                case ID_UNIT1_WAITINGQTY:
                    return false;
                case ID_UNIT2_WAITINGQTY:
                    return false;
                case ID_UNIT3_WAITINGQTY:
                    return false;
                case ID_DEFUNIT_DELIVERYQTY:
                    return false;
                case ID_UNIT1_DELIVERYQTY:
                    return false;
                case ID_UNIT2_DELIVERYQTY:
                    return false;
                case ID_UNIT3_DELIVERYQTY:
                    return false;
                default:
                    return false;

            }
        }



        /// <summary>
        /// Sets default visibility as the mirror image of ShowInGroupComboBox: the same five IDs
        /// are shown, and all other IDs, unknown ones included, are hidden. So by default every
        /// visible fixed column is groupable and every hidden one is not.
        /// </summary>
        bool IsHiddenColumn(int columnID)
        {
            switch (columnID)
            {
                case ID_GROUP:
                    return false;
                case ID_MATERIAL:
                    return false;
                case ID_STORE:
                    return false;
                case ID_DEFUNIT:
                    return false;
                case ID_DEFUNIT_QTY:
                    return false;


                case ID_UNIT1:
                    return true;
                case ID_UNIT2:
                    return true;
                case ID_UNIT3:
                    return true;
                case ID_UNIT1_QTY:
                    return true;
                case ID_UNIT2_QTY:
                    return true;
                case ID_UNIT3_QTY:

                    return true;
                case ID_DEFUNIT_WAITINGQTY:
                    return true;
                case ID_UNIT1_WAITINGQTY:
                    return true;
                case ID_UNIT2_WAITINGQTY:
                    return true;
                case ID_UNIT3_WAITINGQTY:
                    return true;
                case ID_DEFUNIT_DELIVERYQTY:
                    return true;
                case ID_UNIT1_DELIVERYQTY:
                    return true;
                case ID_UNIT2_DELIVERYQTY:
                    return true;
                case ID_UNIT3_DELIVERYQTY:
                    return true;
                default:
                    return true;

            }
        }







        /// <summary>
        /// Fills both collections by appending only and never clearing, so the caller must pass
        /// them empty or get duplicate entries. Fixed columns come first, then segments. For
        /// example, with 2 segment elements both collections gain 21 entries, and each grid column
        /// sits at the same position as its grouping entry.
        /// </summary>
        public void PreparGridColumns(ObservableCollection<GridTextColumn> gridColumns,List<SegmentElements> segmentElemnets, List<MaterialInventoryGroupping> GrouppingColumns)
        {
            FillStaticColumns(gridColumns, GrouppingColumns);



            PrepareDynamicColumn(gridColumns, segmentElemnets, GrouppingColumns);

        }

        



        /// <summary>
        /// This call order is the on-screen column order, which differs from the numeric order of
        /// the IDs. It runs group, material, default unit, units 1 to 3, store, the four waiting
        /// quantities, the four delivery quantities and finally the four plain quantities. Each of
        /// the 19 IDs is added exactly once.
        /// </summary>
        void FillStaticColumns(ObservableCollection<GridTextColumn> gridColumns, List<MaterialInventoryGroupping> grouppingColumns)
        {


            PrepareStaticColumn(ID_GROUP, gridColumns,grouppingColumns);
            PrepareStaticColumn(ID_MATERIAL, gridColumns,grouppingColumns );
            PrepareStaticColumn(ID_DEFUNIT, gridColumns,grouppingColumns );
            PrepareStaticColumn(ID_UNIT1, gridColumns,grouppingColumns );
            PrepareStaticColumn(ID_UNIT2, gridColumns ,grouppingColumns);
            PrepareStaticColumn(ID_UNIT3, gridColumns,grouppingColumns );
            PrepareStaticColumn(ID_STORE, gridColumns ,grouppingColumns);
            PrepareStaticColumn(ID_DEFUNIT_WAITINGQTY, gridColumns,grouppingColumns );
            PrepareStaticColumn(ID_UNIT1_WAITINGQTY, gridColumns,grouppingColumns );
            PrepareStaticColumn(ID_UNIT2_WAITINGQTY, gridColumns,grouppingColumns );
            PrepareStaticColumn(ID_UNIT3_WAITINGQTY, gridColumns,grouppingColumns );
            PrepareStaticColumn(ID_DEFUNIT_DELIVERYQTY, gridColumns,grouppingColumns );
            PrepareStaticColumn(ID_UNIT1_DELIVERYQTY, gridColumns,grouppingColumns );
            PrepareStaticColumn(ID_UNIT2_DELIVERYQTY, gridColumns ,grouppingColumns);
            PrepareStaticColumn(ID_UNIT3_DELIVERYQTY, gridColumns,grouppingColumns );
            PrepareStaticColumn(ID_DEFUNIT_QTY, gridColumns ,grouppingColumns);
            PrepareStaticColumn(ID_UNIT1_QTY, gridColumns,grouppingColumns );
            PrepareStaticColumn(ID_UNIT2_QTY, gridColumns ,grouppingColumns);
            PrepareStaticColumn(ID_UNIT3_QTY, gridColumns,grouppingColumns );

        }
        /// <summary>
        /// Adds the grid column and the grouping entry for one ID together, which keeps the two
        /// lists aligned by position. For example, with ID_STORE in HiddenColumn,
        /// ShowInGroupComboBox gives true but the check below turns it to false, and
        /// CreateStaticColumn also hides the column.
        /// </summary>
        void PrepareStaticColumn(int columnID, ObservableCollection<GridTextColumn> gridColumns, List<MaterialInventoryGroupping> grouppingColumns)
        {
            var tmp = CreateStaticColumn(columnID);
            gridColumns.Add(tmp);
            var showAsGroup = ShowInGroupComboBox(columnID);
            if (HiddenColumn.Contains(columnID))
                showAsGroup = false;
            // ColumnMapping holds the bare property name, without the Values[...] wrapper that the
            // grid column's MappingName uses.
            grouppingColumns.Add(new MaterialInventoryGroupping { ColumnName = GetGroupColumnHeaderText(columnID), ColumnMapping = GetColumnMappingName(columnID), CanGroup = showAsGroup });

        }

        /// <summary>
        /// Adds one grid column and one grouping entry per segment element, using the segment's
        /// NameLocale as header, mapping key and grouping name alike. These columns are always
        /// groupable and visible, and HiddenColumn does not apply to them. Two segments with the
        /// same NameLocale give two columns bound to the same key. A null list makes the foreach
        /// throw NullReferenceException.
        /// </summary>
        void PrepareDynamicColumn(ObservableCollection<GridTextColumn> gridColumns, List<SegmentElements> segmentElemnets, List<MaterialInventoryGroupping> GrouppingColumns)
        {

            foreach (var item in segmentElemnets)
            {
                GrouppingColumns.Add(new MaterialInventoryGroupping { ColumnName = item.Segment.NameLocale, ColumnMapping = item.Segment.NameLocale, CanGroup = true });
                gridColumns.Add(CreateDynamicColumn(item.Segment.NameLocale));
            }


        }





        /// <summary>
        /// Builds a visible column bound by name to the row's Values indexer; a segment named
        /// Color, for instance, maps to Values[Color]. Row data must therefore hold an entry under
        /// exactly that NameLocale text.
        /// </summary>
        GridTextColumn CreateDynamicColumn(string columnName)
        {
            GridTextColumn column = new GridTextColumn();
            column.HeaderText = columnName;
            column.MappingName = $"Values[{columnName}]";
            column.HeaderFontAttribute = FontAttributes.Bold;
            column.HeaderTextAlignment = TextAlignment.Center;
            return column;
        }

        /// <summary>
        /// Builds a fixed column that is hidden if IsHiddenColumn says so or HiddenColumn lists the
        /// ID. For ID_MATERIAL this gives the header AppResources.Material, the MappingName
        /// Values[MatNameLocale], and a visible column unless the ID is listed.
        /// </summary>
        GridTextColumn CreateStaticColumn(int columnID)
        {
            var ishidden = IsHiddenColumn(columnID);
            if (HiddenColumn.Contains(columnID))
                ishidden = true;
            var column = new GridTextColumn();
            column.HeaderText = GetColumnHeaderText(columnID);
            // An unknown ID gives the mapping Values[] because GetColumnMappingName returns an
            // empty string.
            column.MappingName = $"Values[{GetColumnMappingName(columnID)}]";
            column.HeaderFontAttribute = FontAttributes.Bold;
            column.HeaderTextAlignment = TextAlignment.Center;
            column.IsHidden = ishidden;

            return column;
        }

    }
}
