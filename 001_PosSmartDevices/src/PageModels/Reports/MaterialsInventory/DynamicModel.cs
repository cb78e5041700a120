/*
 * Turns a list of objects into rows of name-to-value columns and then filters those rows.
 * PopulateData reads each item through GenerateDynamicColumns into a dictionary and wraps it in a
 * DynamicModel. Filtering checks a row against segment, store and text options, reading columns
 * from Values by key. Each key an option names must exist in Values, because the lookups index the
 * dictionary directly and a missing key throws.
 */
using PosSmartDevices.Extenstions;
using PosSmartDevices.Resources;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace PosSmartDevices.PageModels.Reports.MaterialsInventory
{
    public class DynamicModel
    {
        /// <summary>
        /// Backing dictionary for Values. The setter stores the given instance itself, so each row
        /// holds the very dictionary GenerateDynamicColumns built.
        /// </summary>
        public Dictionary<string, object> _value;
        public Dictionary<string, object> Values
        {
            get { return _value; }
            set { _value = value; }
        }

        public DynamicModel()
        {
            _value = new Dictionary<string, object>();
        }
        /// <summary>
        /// Reads each public property of the item's runtime type. A non-null Dictionary&lt;string,
        /// object&gt; property is flattened, so its keys become columns of their own. A null one
        /// falls to the else branch and is stored under its property name with a null value. Double
        /// values are replaced by their ToQty form. Later keys overwrite earlier ones.
        /// </summary>
        private static Dictionary<string, object> GenerateDynamicColumns<T>(T Material)
        {
            Type parameters = Material.GetType();
            IList<PropertyInfo> props = new List<PropertyInfo>(parameters.GetProperties());
            Dictionary<string, object> columnsDic = new Dictionary<string, object>();
            foreach (PropertyInfo prop in props)
            {
                if (prop.PropertyType == typeof(Dictionary<string, object>) && prop.GetValue(Material) != null)
                {
                    var additionalColumns = Material.GetType().GetProperty(prop.Name).GetValue(Material) as Dictionary<string, object>;
                    foreach (KeyValuePair<string, object> pair in additionalColumns)
                    {
                        columnsDic[pair.Key] = pair.Value;
                    }
                }
                else
                {
                    var value = Material.GetType().GetProperty(prop.Name).GetValue(Material, null);
                    if (Material.GetType().GetProperty(prop.Name).PropertyType == typeof(Double))
                        value = ((double)value).ToQty();
                    columnsDic[prop.Name] = value;
                }
            }
            return columnsDic;
        }

        /// <summary>
        /// Builds one row per item, in the collection's order; an empty collection yields an empty
        /// result.
        /// </summary>
        public static ObservableCollection<DynamicModel> PopulateData<T>(ObservableCollection<T> Materials)
        {
            var dyModelData = new ObservableCollection<DynamicModel>();
            var columnsDic = new List<Dictionary<string, object>>();
            foreach (var Material in Materials)
            {
                var newValue = GenerateDynamicColumns(Material);
                columnsDic.Add(newValue);
            }
            foreach (var columns in columnsDic)
            {
                var dynamicModel = new DynamicModel()
                {
                    Values = columns
                };
                dyModelData.Add(dynamicModel);
            }
            return dyModelData;
        }

        /// <summary>
        /// The result starts false and takes the segment result through OR, so it equals segments
        /// AND stores AND text. All three checks always run, since these operators do not
        /// short-circuit.
        /// </summary>
        public bool Filtering(Dictionary<string, SegmentOption> SegmentsOptions,
                                Dictionary<string, StoreOptions> StoreOptions,
                                Dictionary<string, string> TextSearchOptions)
        {
            var isMatches = false;
            isMatches |= SegmentsFiltering(SegmentsOptions);
            isMatches &= StoresFiltering(StoreOptions);
            isMatches &= TextFilteringOption(TextSearchOptions);
            return isMatches;
        }

        /// <summary>
        /// With no store options, every row passes. Unchecked options are skipped, so if options
        /// exist but none is checked, the row fails. A checked option matches when the lowercased
        /// MappingColumn value contains the option key exactly as stored.
        /// </summary>
        public bool StoresFiltering(Dictionary<string, StoreOptions> StoreOptions)
        {
            if (StoreOptions.Count == 0) return true;
            foreach (var storeOption in StoreOptions)
            {
                if (!storeOption.Value.IsChecked) continue;
                if (Values[storeOption.Value.MappingColumn].ToString().ToLower().Contains(storeOption.Key)) return true;
            }
            return false;
        }

        /// <summary>
        /// Each segment must match. Within one segment, SetFilteringOption accepts any of its
        /// selected values.
        /// </summary>
        public bool SegmentsFiltering(Dictionary<string, SegmentOption> SegmentsOptions)
        {
            if (SegmentsOptions.Count == 0) return true;
            var isMatches = true;
            foreach (var option in SegmentsOptions)
            {
                isMatches &= SetFilteringOption(option.Key, option.Value.FilterCheckbox);

            }
            return isMatches;
        }

        /// <summary>
        /// An empty selection accepts the row. The WithoutSegment entry matches a row whose column
        /// text is empty. Other entries match by case-insensitive substring, so "drink" matches
        /// "Soft Drinks".
        /// </summary>
        public bool SetFilteringOption(string OptionKey, HashSet<string> columnValues)
        {
            if (columnValues.Count == 0) return true;
            foreach (var value in columnValues)
            {
                if (value == AppResources.WithoutSegment && Values[OptionKey].ToString().IsNullOrEmpty()) return true;
                if (Values[OptionKey].ToString().ToLower().Contains(value.ToString().ToLower())) return true;
            }
            return false;
        }

        /// <summary>
        /// Null or empty options pass. The first entry with empty text returns true at once, and
        /// entries after it are not checked. Otherwise any entry whose column contains its text,
        /// ignoring case, passes the row.
        /// </summary>
        public bool TextFilteringOption(Dictionary<string, string> TextSearchOptions)
        {
            if (TextSearchOptions == null) return true;
            if (TextSearchOptions.Count == 0) return true;
            foreach (var value in TextSearchOptions)
            {
                if (string.IsNullOrEmpty(value.Value)) return true;
                if (Values[value.Key].ToString().ToLower().Contains(value.Value.ToString().ToLower())) return true;
            }
            return false;
        }
    }
}
