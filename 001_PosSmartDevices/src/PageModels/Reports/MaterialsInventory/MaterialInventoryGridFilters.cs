/*
 * Builds the filter panel and summary rows for a materials inventory grid and holds the filter
 * state the grid reads back. CreateOptions builds store checkboxes and one checkbox group per
 * segment, and each click updates StoreOptions or SegmentsOptions and then raises CheckAction.
 * FilterCollection hands those dictionaries, plus the single text search entry, to
 * DynamicModel.Filtering for each row. ShowUnitColumns records which unit's columns are current,
 * and the summary builders and in-waiting and in-delivery lookups follow that choice.
 * MaterialInventoryTotalSummary sums a Values entry per group or table, and QueryableViewExt
 * supplies property access where the base view returns no expression.
 */
using PosSmartDevices.Utilities;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using PosSmartDevices.Models.Reports;
using PosSmartDevices.Resources;

namespace PosSmartDevices.PageModels.Reports.MaterialsInventory
{
    public class MaterialInventoryGridFilters
    {
        /// <summary>
        /// Column ids passed to GridColumnHelper.GetColumnMappingName to get grid mapping names;
        /// each of the default unit and units 1 to 3 has a quantity id plus paid, waiting and
        /// delivery ids.
        /// </summary>
        const int ID_GROUP = 1, ID_MATERIAL = 2, ID_STORE = 3;
        const int ID_DEFUNIT = 4, ID_DEFUNIT_PAIDQTY = 5;
        const int ID_UNIT1 = 6, ID_UNIT1_PAIDQTY = 7;
        const int ID_UNIT2 = 8, ID_UNIT2_PAIDQTY = 9;
        const int ID_UNIT3 = 10, ID_UNIT3_PAIDQTY = 11;
        const int ID_DEFUNIT_WAITINGQTY = 12, ID_UNIT1_WAITINGQTY = 13, ID_UNIT2_WAITINGQTY = 14, ID_UNIT3_WAITINGQTY = 15;
        const int ID_DEFUNIT_DELIVERYQTY = 16, ID_UNIT1_DELIVERYQTY = 17, ID_UNIT2_DELIVERYQTY = 18, ID_UNIT3_DELIVERYQTY = 19;

        /// <summary>
        /// Keyed by the localized unit label; each entry holds the unit's quantity column at index
        /// 0 and its paid quantity column at index 1, plus the Visability flag ShowUnitColumns
        /// toggles.
        /// </summary>
        public Dictionary<string, RadioButtonOptions> Units;
        /// <summary>
        /// Keyed by segment mapping column; each value's FilterCheckbox set holds the texts of the
        /// currently checked boxes for that segment.
        /// </summary>
        public Dictionary<string, SegmentOption> SegmentsOptions;
        /// <summary>
        /// Keyed by StoreNameLocale, which is also the ClassId of each store checkbox, so the click
        /// handler can find its entry.
        /// </summary>
        Dictionary<string, StoreOptions> StoreOptions;
        /// <summary>
        /// Holds at most one column-to-text pair, because AddTextFilter clears it before adding.
        /// </summary>
        Dictionary<string, string> TextSearchOptions;

        /// <summary>
        /// Emptied by ClearOptions when the panel is reset.
        /// </summary>
        public ObservableCollection<Object> selectedGroupingDescriptionColumn;


        GridColumnHelper GridColumnHelper;
        
        /// <summary>
        /// Current unit's paid quantity and quantity mapping names, set by ShowUnitColumns;
        /// newUnitColumn stays null until then, which makes the in-waiting and in-delivery lookups
        /// fall back to the default unit.
        /// </summary>
        public string newPaidUnitQtyColumn;
        public string newUnitColumn;
        /// <summary>
        /// ClassId values given to the static (stores) and dynamic (segments) option layouts.
        /// </summary>
        public string staticOptionsId = "StaticOptions"; public string dynamicOptionsId = "dynamicOptions";

        /// <summary>
        /// Read only when store checkboxes are built, so changing it affects the next
        /// CreateStoreOptions call and not existing boxes.
        /// </summary>
        bool storesFiltersIsEnabled;

        /// <summary>
        /// Raised after every segment or store checkbox change so the subscriber can refresh the
        /// grid; it is invoked without a null check.
        /// </summary>
        public event Action CheckAction;

        public MaterialInventoryGridFilters()
        {
            SegmentsOptions = new Dictionary<string, SegmentOption>();
            StoreOptions = new Dictionary<string, StoreOptions>();
            TextSearchOptions = new Dictionary<string, string>();

            GridColumnHelper = new GridColumnHelper();

            // Only the default unit starts with the flag false, matching the state ShowUnitColumns
            // leaves when the default unit is selected.
            Units = new Dictionary<string, RadioButtonOptions>
            {
                { AppResources.DefaultUnit, new RadioButtonOptions(new List<string>{ GridColumnHelper.GetColumnMappingName(ID_DEFUNIT), GridColumnHelper.GetColumnMappingName(ID_DEFUNIT_PAIDQTY) }, false) },
                { AppResources.Unit1, new RadioButtonOptions(new List<string>{ GridColumnHelper.GetColumnMappingName(ID_UNIT1), GridColumnHelper.GetColumnMappingName(ID_UNIT1_PAIDQTY) }, true) },
                { AppResources.Unit2, new RadioButtonOptions(new List<string>{ GridColumnHelper.GetColumnMappingName(ID_UNIT2), GridColumnHelper.GetColumnMappingName(ID_UNIT2_PAIDQTY) }, true) },
                { AppResources.Unit3, new RadioButtonOptions(new List<string>{ GridColumnHelper.GetColumnMappingName(ID_UNIT3), GridColumnHelper.GetColumnMappingName(ID_UNIT3_PAIDQTY) }, true) },
            };

            // Starts on the default unit's paid quantity column so it has a value before any unit
            // is chosen.
            newPaidUnitQtyColumn = GridColumnHelper.GetColumnMappingName(ID_DEFUNIT_PAIDQTY);

            storesFiltersIsEnabled = true;
        } //end constructor

        /// <summary>
        /// Only the store column has a title; any other id gets an empty string.
        /// </summary>
        public string GetFilterTitleText(int columnID)
        {
            switch (columnID)
            {
                case int n when (n == ID_STORE):
                    return AppResources.Stores;
                default:
                    return string.Empty;
            }
        } //end GetFilterTitleText

        /// <summary>
        /// Collects the distinct string forms of one property across all materials; order follows
        /// HashSet enumeration, not input order.
        /// </summary>
        public List<string> GetListPropertyValue(ObservableCollection<Models.Reports.MaterialsInventoryModel> materials, string property_Name)
        {
            var PropertyValues = new HashSet<string>();
            foreach (var Material in materials)
            {
                // A property name the model lacks makes GetProperty return null, and a null
                // property value fails at ToString; either way the call throws.
                PropertyValues.Add(Material.GetType().GetProperty(property_Name).GetValue(Material, null).ToString());
            }

            return PropertyValues.ToList();
        } //end GetListPropertyValue

        /// <summary>
        /// Removes every child after the marker layout, working from the end so the remaining
        /// indexes stay valid; the marker itself is kept.
        /// </summary>
        void RemoveRegneratedFilters(StackLayout Options, StackLayout preStartStacklayoutFilter)
        {
            var lastindex = Options.Children.IndexOf(preStartStacklayoutFilter) + 1;
            for (int i = Options.Children.Count - 1; i >= lastindex; i--)
                Options.Children.RemoveAt(i);
        } //end RemoveRegneratedFilters

        public void ClearOptions(StackLayout Options)
        {
            // Only removes generated filters when a child with ClassId OrdersQuantityFilter exists
            // and is a StackLayout; otherwise the layout is left as is, and the grouping selection
            // is still cleared.
            var preStartStacklayoutFilter = Options.Children.Where(x => x.ClassId == "OrdersQuantityFilter").FirstOrDefault() as StackLayout;
            if (preStartStacklayoutFilter != null)
                RemoveRegneratedFilters(Options, preStartStacklayoutFilter);
            

            if(selectedGroupingDescriptionColumn != null)
                selectedGroupingDescriptionColumn.Clear();
        } //end ClearOptions


        /// <summary>
        /// Drops all store filter state; the dictionary is rebuilt on the next CreateStoreOptions
        /// call.
        /// </summary>
        public void ResetStoreOptinons()
        {
            StoreOptions.Clear();
        }

        public void SetStoresFiltersIsEnabled(bool IsEnabled)
        {
            storesFiltersIsEnabled = IsEnabled;
        }
        /// <summary>
        /// Returns a wrapper with the stores section first and the segment sections second.
        /// </summary>
        public StackLayout CreateOptions(ObservableCollection<MaterialsInventoryModel> materials,
                                         List<SegmentElements> segmentElemnetsList,
                                         List<MaterialsInventoryStoreModel> stores)
        {
            var stacklayout = new StackLayout();
            stacklayout.Children.Add(CreateStaticOptions(materials, stores));
            stacklayout.Children.Add(CreateDynamicOptions(segmentElemnetsList));
            return stacklayout;
        }

        public StackLayout CreateStaticOptions(ObservableCollection<MaterialsInventoryModel> materials,
                                               List<MaterialsInventoryStoreModel> stores)
        {
            var staticstacklayout = new StackLayout() { ClassId = staticOptionsId, Spacing = 7 };
            staticstacklayout.Children.Add(CreateStoreOptions(GetFilterTitleText(ID_STORE), GridColumnHelper.GetColumnMappingName(ID_STORE), stores));
            return staticstacklayout;
        }

        /// <summary>
        /// Builds one checkbox group per segment, named by the segment's NameLocale and keyed by
        /// its SegmentMappingColumn, each with an extra without-segment box.
        /// </summary>
        public StackLayout CreateDynamicOptions(List<SegmentElements> segmentElemnetsList)
        {
            var dynamicstacklayout = new StackLayout() { ClassId = dynamicOptionsId, Spacing = 7 };
            foreach (var seg in segmentElemnetsList)
            {
                var elementsNames = seg.Elements.Select(elment => elment.NameLocale).ToList();
                dynamicstacklayout.Children.Add(CreateCheckOptions(seg.Segment.NameLocale, seg.SegmentMappingColumn, elementsNames, true));
            }
            return dynamicstacklayout;
        }
        /// <summary>
        /// Every box starts checked, so the set stored for Mapping starts with all option texts and
        /// later clicks remove or re-add them.
        /// </summary>
        public StackLayout CreateCheckOptions(string Header,string Mapping, List<string> OptionElements, bool hasSegments = false)
        {
            var stakclayout = new StackLayout()
            {
                BackgroundColor = Color.White,

            };

            var groupHeader = new Label
            {
                Text = Header,
                FontAttributes = FontAttributes.Bold,
                TextColor = ApplicationResourceDictionary.DarkBlue,
                Margin = new Thickness(5, 0, 0, 0),
            };
            stakclayout.Children.Add(groupHeader);
            // Replaced at the end of the method by the filled segOption; a second call with the
            // same Mapping overwrites the previous group's state.
            SegmentsOptions[Mapping] = new SegmentOption();
            var segOption = new SegmentOption()
            {
                FilterCheckbox = new HashSet<string>()
            };
            foreach (var opt in OptionElements)
            {
                var outletProcessingCheckBox = new SfCheckBox()
                {
                    IsChecked = true,
                    ClassId = Mapping,
                    Text = opt,
                    Style = ApplicationResourceDictionary.syncFusionCheckboxTextStyle,
                    FontSize = 12,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(11, 0, 0, 0),
                };
                outletProcessingCheckBox.StateChanged += CheckBox_StateChanged;
                stakclayout.Children.Add(outletProcessingCheckBox);
                // Because FilterCheckbox is a set, two options with the same text share one entry,
                // and unchecking either removes it.
                segOption.FilterCheckbox.Add(opt);
            }

            // Segment groups get an extra checked box for rows without a segment, and its
            // localized text is added to the set like any other option.
            if (hasSegments)
            {
                var outletProcessingCheckBox = new SfCheckBox()
                {
                    IsChecked = true,
                    ClassId = Mapping,
                    Text = AppResources.WithoutSegment,
                    Style = ApplicationResourceDictionary.syncFusionCheckboxTextStyle,
                    FontSize = 12,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(11, 0, 0, 0),
                };
                outletProcessingCheckBox.StateChanged += CheckBox_StateChanged;
                stakclayout.Children.Add(outletProcessingCheckBox);
                segOption.FilterCheckbox.Add(AppResources.WithoutSegment);
            }

            SegmentsOptions[Mapping] = segOption;


            return stakclayout;
        }

        /// <summary>
        /// The box's ClassId is its segment mapping, so the lookup finds that segment's set; the
        /// box's text is added when checked and removed otherwise.
        /// </summary>
        public void CheckBox_StateChanged(object sender, StateChangedEventArgs e)
        {
            var checkBox = sender as SfCheckBox;
            var segOption = SegmentsOptions[checkBox.ClassId];
            if (!SegmentsOptions.ContainsKey(checkBox.ClassId))
                segOption.FilterCheckbox = new HashSet<string>();
            // An indeterminate state (no value) is treated the same as unchecked.
            if (e.IsChecked.HasValue && e.IsChecked.Value)
                segOption.FilterCheckbox.Add(checkBox.Text);
            else
                segOption.FilterCheckbox.Remove(checkBox.Text);

            SegmentsOptions[checkBox.ClassId] = segOption;

            CheckAction();
        }

        /// <summary>
        /// Every store gets a checked entry in a fresh StoreOptions dictionary, but only stores
        /// with InPOSSInvStores get a checkbox; the others can only change through the main-store
        /// cascade in StoresCheckBox_StateChanged.
        /// </summary>
        public StackLayout CreateStoreOptions(string Header, string Mapping, List<MaterialsInventoryStoreModel> OptionElements)
        {
            var stakclayout = new StackLayout()
            {
                BackgroundColor = Color.White,

            };

            var groupHeader = new Label
            {
                Text = Header,
                FontAttributes = FontAttributes.Bold,
                TextColor = ApplicationResourceDictionary.DarkBlue,
                Margin = new Thickness(5, 0, 0, 0),
            };
            stakclayout.Children.Add(groupHeader);

            // Replacing the dictionary discards earlier store state; two stores with the same
            // StoreNameLocale leave only the later one.
            StoreOptions = new Dictionary<string, StoreOptions>();
            foreach (var opt in OptionElements)
            {
                StoreOptions[opt.StoreNameLocale] = new StoreOptions(opt, Mapping, true);

                if (!opt.InPOSSInvStores)
                    continue;

                // IsEnabled uses storesFiltersIsEnabled as it is when this box is built.
                var outletProcessingCheckBox = new SfCheckBox()
                {
                    IsChecked = true,
                    Text = opt.StoreNameLocale,
                    ClassId = opt.StoreNameLocale,
                    Style = ApplicationResourceDictionary.syncFusionCheckboxTextStyle,
                    FontSize = 12,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(11, 0, 0, 0),

                    IsEnabled = storesFiltersIsEnabled

                };

                outletProcessingCheckBox.StateChanged += StoresCheckBox_StateChanged;
                stakclayout.Children.Add(outletProcessingCheckBox);
            }

            return stakclayout;
        }

        /// <summary>
        /// Stores the clicked box's state, then copies it to every store whose MainStoreGUID equals
        /// the clicked store's StoreGUID. Example: unchecking a main store unchecks each store that
        /// names it as main, including ones without a checkbox. Only direct children follow; stores
        /// under those children are not visited.
        /// </summary>
        public void StoresCheckBox_StateChanged(object sender, StateChangedEventArgs e)
        {
            var checkBox = sender as SfCheckBox;
            var storeOption = this.StoreOptions[checkBox.ClassId];
            bool IsChecked = false;
            if (e.IsChecked.HasValue && e.IsChecked.Value)
                IsChecked = true;
            else
                IsChecked = false;
            storeOption.IsChecked = IsChecked;
            this.StoreOptions[checkBox.ClassId] = storeOption;

            // The loop removes and re-adds entries, which would throw if it enumerated the live
            // dictionary, so it walks a snapshot.
            var StoreOptions = new List<KeyValuePair<string, StoreOptions>>(this.StoreOptions);
            foreach (var o in StoreOptions)
            {
                // Re-reading from the live dictionary keeps the clicked store's just-written state
                // instead of the snapshot's old value.
                var store = this.StoreOptions[o.Key];
                if (o.Value.Store.MainStoreGUID == storeOption.Store.StoreGUID)
                    store.IsChecked = IsChecked;  
                // Each entry is removed and re-added with its current value, whether or not it
                // matched.
                this.StoreOptions.Remove(o.Key);
                this.StoreOptions.Add(o.Key, store);
            }


            CheckAction();
        }

        /// <summary>
        /// Replaces any earlier search: the text applies to the material column when isMaterial is
        /// true, otherwise to the group column.
        /// </summary>
        public void AddTextFilter(string SearchText, bool isMaterial)
        {
            var column = isMaterial ? GridColumnHelper.GetColumnMappingName(ID_MATERIAL) : GridColumnHelper.GetColumnMappingName(ID_GROUP);
            TextSearchOptions.Clear();
            TextSearchOptions.Add(column, SearchText);
        }

        /// <summary>
        /// Filter predicate for the grid view; an object that is not a DynamicModel is filtered
        /// out.
        /// </summary>
        public bool FilterCollection(object obj)
        {
            var Material = obj as DynamicModel;
            if (Material != null)
            {
                return Material.Filtering(SegmentsOptions, StoreOptions, TextSearchOptions);
            }
            return false;
        }

        /// <summary>
        /// radioButton must equal a Units key (a localized label). The matching unit's columns
        /// become current and its flag is set false, while every other unit's flag is set true;
        /// with no match, the current columns stay unchanged.
        /// </summary>
        public void ShowUnitColumns(string radioButton)
        {
            var keys = new List<string>(Units.Keys);
            RadioButtonOptions radioOption = new RadioButtonOptions();
            foreach(var key in keys)
            {
                radioOption = Units[key];
                if (key == radioButton)
                {
                    // Relies on RelatedColumns listing the quantity column first and the paid
                    // column second, as built in the constructor.
                    newPaidUnitQtyColumn = radioOption.RelatedColumns[1];
                    newUnitColumn = radioOption.RelatedColumns[0];
                    radioOption.Visability = false;
                }
                else
                    radioOption.Visability = true;

                Units[key] = radioOption;
            }

        }

        /// <summary>
        /// Sets CanGroup false on each grouping entry whose ColumnMapping is in RelatedColumns;
        /// FindIndex returns -1 for names with no entry, and those are skipped.
        /// </summary>
        void ClearGrouppingColumns(List<string> RelatedColumns, List<MaterialInventoryGroupping> GrouppingColumns)
        {
            foreach (var column in RelatedColumns)
            {
                var GrouppingColumnsIndex = GrouppingColumns.FindIndex(x => x.ColumnMapping == column);
                if(GrouppingColumnsIndex >= 0)
                GrouppingColumns[GrouppingColumnsIndex].CanGroup = false;
            }
        }

        /// <summary>
        /// The total uses unitColumnMappinig, while the optional waiting and delivery totals follow
        /// newUnitColumn, so they reflect the last ShowUnitColumns call rather than this argument.
        /// </summary>
        public GridGroupSummaryRow GetGridGroupSummary(string unitColumnMappinig = "DefQty", bool inWaiting = false, bool inDelivery = false)
        {
            var gridGroupSummaryRow = new GridGroupSummaryRow();
            SetGroupSummaryRow(gridGroupSummaryRow, "GroupTotalSummary", unitColumnMappinig);
            GetInWaitingInDeliveryGroupSummary(gridGroupSummaryRow, inWaiting, inDelivery);
            return gridGroupSummaryRow;
        }

        /// <summary>
        /// Adds one custom-aggregate column bound to Values[unitColumnMappinig]; the format's
        /// {DynmaicValue} is filled from the aggregate's DynmaicValue property.
        /// </summary>
        void SetGroupSummaryRow(GridGroupSummaryRow summaryRow, string name, string unitColumnMappinig)
        {
            summaryRow.SummaryColumns.Add(new GridSummaryColumn
            {
                Name = name,
                CustomAggregate = new MaterialInventoryTotalSummary(unitColumnMappinig),
                MappingName = GetDynamicFromat(unitColumnMappinig),
                Format = AppResources.QuantityTotal + " : " + "{DynmaicValue}",
                SummaryType = Syncfusion.Data.SummaryType.CustomAggregate,
            });
        }

        /// <summary>
        /// Adds a waiting total, a delivery total, both, or neither, after the quantity total.
        /// </summary>
        void GetInWaitingInDeliveryGroupSummary(GridGroupSummaryRow summaryRow, bool inWaiting, bool inDelivery)
        {
            if(inWaiting)
                SetGroupSummaryRow(summaryRow, "GroupInWatingSummary", GetInWaitingColumnName());

            if (inDelivery)
                SetGroupSummaryRow(summaryRow, "GroupInDeliverySummary", GetInDeliveryColumnName());
        }

        /// <summary>
        /// Builds the top table summary: an item count over MatNameLocale, then the quantity total,
        /// then the optional waiting and delivery totals.
        /// </summary>
        public GridTableSummaryRow GetGridSummary(string unitColumnMappinig = "DefQty", bool inWaiting = false, bool inDelivery = false)
        {
            var SummaryRow = new GridTableSummaryRow();
            // ShowSummaryInRow false lets each summary column show its own formatted text instead
            // of one combined row title.
            SummaryRow.ShowSummaryInRow = false;
            SummaryRow.Position = Position.Top;

            SummaryRow.SummaryColumns.Add(new GridSummaryColumn
            {
                Name = "TableCountSummary",
                CustomAggregate = new MaterialInventoryCountSummary("MatNameLocale"),
                MappingName = GetDynamicFromat("MatNameLocale"),
                Format = AppResources.ItemsCount + " : " + "{DynmaicValue}",
                SummaryType = Syncfusion.Data.SummaryType.CustomAggregate,
            });

            SetTableSummaryRow(SummaryRow, "TableTotalSummary", unitColumnMappinig);

            GetInWaitingInDeliveryTableSummary(SummaryRow, inWaiting, inDelivery);

            return SummaryRow;
        }

        /// <summary>
        /// Same column shape as SetGroupSummaryRow, but added to a table summary row.
        /// </summary>
        void SetTableSummaryRow(GridTableSummaryRow summaryRow, string name, string unitColumnMappinig)
        {
            summaryRow.SummaryColumns.Add(new GridSummaryColumn
            {
                Name = name,
                CustomAggregate = new MaterialInventoryTotalSummary(unitColumnMappinig),
                MappingName = GetDynamicFromat(unitColumnMappinig),
                Format = AppResources.QuantityTotal + " : " + "{DynmaicValue}",
                SummaryType = Syncfusion.Data.SummaryType.CustomAggregate,
            });
        }

        void GetInWaitingInDeliveryTableSummary(GridTableSummaryRow summaryRow, bool inWaiting, bool inDelivery)
        {
            if (inWaiting)
                SetTableSummaryRow(summaryRow, "TableInWatingTotalSummary", GetInWaitingColumnName());

            if (inDelivery)
                SetTableSummaryRow(summaryRow, "TableInDeliveryTotalSummary", GetInDeliveryColumnName());
        }

        /// <summary>
        /// Wraps a column name in the indexer path the grid uses to reach DynamicModel.Values, for
        /// example DefQty becomes Values[DefQty].
        /// </summary>
        public string GetDynamicFromat(string MappingColumn)
        {
            return "Values[" + MappingColumn + "]";
        }
        /// <summary>
        /// An empty unitKey means use newUnitColumn. Units 1 to 3 map to their own waiting column;
        /// anything else, including a null newUnitColumn before any unit is chosen, maps to the
        /// default unit's waiting column.
        /// </summary>
        public string GetInWaitingColumnName(string unitKey = "")
        {
            if (unitKey == "")
                unitKey = this.newUnitColumn;

            if (unitKey == GridColumnHelper.GetColumnMappingName(ID_UNIT1))
                return GridColumnHelper.GetColumnMappingName(ID_UNIT1_WAITINGQTY);
            else if (unitKey == GridColumnHelper.GetColumnMappingName(ID_UNIT2))
                return GridColumnHelper.GetColumnMappingName(ID_UNIT2_WAITINGQTY);
            else if(unitKey == GridColumnHelper.GetColumnMappingName(ID_UNIT3))
                return GridColumnHelper.GetColumnMappingName(ID_UNIT3_WAITINGQTY);
            else
                return GridColumnHelper.GetColumnMappingName(ID_DEFUNIT_WAITINGQTY);
        }

        /// <summary>
        /// Indexer path for the current unit's waiting column, the same form GetDynamicFromat
        /// builds.
        /// </summary>
        public string GetInWaitingColumn()
        {
            return "Values[" + GetInWaitingColumnName() + "]";
        }

        /// <summary>
        /// Same selection as GetInWaitingColumnName, returning the matching delivery column, with
        /// the default unit as the fallback.
        /// </summary>
        public string GetInDeliveryColumnName(string unitKey = "")
        {
            if (unitKey == "")
                unitKey = this.newUnitColumn;

            if (unitKey == GridColumnHelper.GetColumnMappingName(ID_UNIT1))
                return GridColumnHelper.GetColumnMappingName(ID_UNIT1_DELIVERYQTY);
            else if (unitKey == GridColumnHelper.GetColumnMappingName(ID_UNIT2))
                return GridColumnHelper.GetColumnMappingName(ID_UNIT2_DELIVERYQTY);
            else if (unitKey == GridColumnHelper.GetColumnMappingName(ID_UNIT3))
                return GridColumnHelper.GetColumnMappingName(ID_UNIT3_DELIVERYQTY);
            else
                return GridColumnHelper.GetColumnMappingName(ID_DEFUNIT_DELIVERYQTY);
        }

        public string GetInDeliveryColumn()
        {
            return "Values[" + GetInDeliveryColumnName() + "]";
        }
    }

    /// <summary>
    /// Plain holder pairing a column label with its mapping name and whether grouping by it is
    /// allowed; ClearGrouppingColumns matches on ColumnMapping.
    /// </summary>
    public class MaterialInventoryGroupping
    {
        private string _columnName;
        private string _columnMapping;
        private bool _canGroup;

        #region Public Properties
        public string ColumnName
        {
            get { return _columnName; }
            set
            {
                _columnName = value;
            }
        }

        public string ColumnMapping
        {
            get { return _columnMapping; }
            set
            {
                _columnMapping = value;
            }
        }

        public bool CanGroup
        {
            get { return _canGroup; }
            set
            {
                _canGroup = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Custom grid aggregate that sums one Values entry over the rows of a group or table into
    /// DynmaicValue, the name the summary formats reference.
    /// </summary>
    public class MaterialInventoryTotalSummary : Syncfusion.Data.ISummaryAggregate
    {
        string ColumnMapping;
        public MaterialInventoryTotalSummary(string _columnMapping )
        {
                ColumnMapping = _columnMapping;
        }

        public double DynmaicValue { get; set; }

        /// <summary>
        /// The total is reset to zero when the delegate is handed out, and each run of the delegate
        /// adds to it.
        /// </summary>
        public Action<System.Collections.IEnumerable, string, System.Reflection.PropertyInfo> CalculateAggregateFunc()
        {
            DynmaicValue = 0;
            return (System.Collections.IEnumerable items, string property, System.Reflection.PropertyInfo pd) =>
            {
                // Items that are not DynamicModel make the cast yield null, and the foreach then
                // throws.
                var dynamicItems = items as IEnumerable<DynamicModel>;

                foreach (var item in dynamicItems)
                {
                    // The delegate is called per aggregate property; only DynmaicValue triggers
                    // summing.
                    if (pd.Name == "DynmaicValue")
                    {
                        // Each value goes through ToString and double.Parse under the current
                        // culture, so a null or non-numeric entry throws.
                        DynmaicValue += (double.Parse(item.Values[ColumnMapping].ToString()));
                    }
                }
            };
        }

        /// <summary>
        /// Same summing as the public method, but taking a PropertyDescriptor; this explicit form
        /// satisfies the ISummaryAggregate member with that signature.
        /// </summary>
        Action<System.Collections.IEnumerable, string, System.ComponentModel.PropertyDescriptor> Syncfusion.Data.ISummaryAggregate.CalculateAggregateFunc()
        {
            DynmaicValue = 0;
            return (System.Collections.IEnumerable items, string property, System.ComponentModel.PropertyDescriptor pd) =>
            {
                var dynamicItems = items as IEnumerable<DynamicModel>;

                foreach (var item in dynamicItems)
                {
                    if (pd.Name == "DynmaicValue")
                    {
                        DynmaicValue += (double.Parse(item.Values[ColumnMapping].ToString()));
                    }
                }
            };
        }
    }



    /// <summary>
    /// Grid collection view that adds a fallback value accessor when the base view returns no
    /// expression for a property.
    /// </summary>
    public class QueryableViewExt : GridQueryableCollectionViewWrapper
    {
        public QueryableViewExt(System.Collections.IEnumerable source, SfDataGrid grid)
            : base(source, grid)
        {
        }

        /// <summary>
        /// When the base returns null, builds an expression that calls the view's property access
        /// provider for the record.
        /// </summary>
        public override System.Linq.Expressions.Expression<Func<string, object, object>> GetExpressionFunc(string propertyName, Syncfusion.Data.DataOperation operation = Syncfusion.Data.DataOperation.Default, Syncfusion.Data.DataReflectionMode reflectionMode = Syncfusion.Data.DataReflectionMode.Default)
        {
            var expression = base.GetExpressionFunc(propertyName, operation, reflectionMode);
            if (expression == null)
            {
                // The lambda reads the captured propertyName, not its own propertyname parameter,
                // so the returned expression always reads the property this override was asked
                // for.
                Func<string, object, object> func = (propertyname, record) 
                    => ((Syncfusion.Data.CollectionViewAdv)this).GetPropertyAccessProvider().GetValue(record, propertyName);
                
                var propertyNameParameter = System.Linq.Expressions.Expression.Parameter(typeof(string), "propertyname");
                var recordParameter = System.Linq.Expressions.Expression.Parameter(typeof(object), "record");
                
                // Expression.Invoke on a constant delegate wraps ordinary code in an expression
                // tree of the required Func<string, object, object> shape.
                expression = System.Linq.Expressions.Expression.Lambda<Func<string, object, object>>(
                    System.Linq.Expressions.Expression.Invoke(System.Linq.Expressions.Expression.Constant(func), propertyNameParameter, recordParameter),
                    propertyNameParameter,
                    recordParameter);
            }

            return expression;
        }
    }


}
