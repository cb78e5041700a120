// Stand-in for the vendor's data engine (Syncfusion.Data): the view that a data grid reads its rows
// through. It filters, sorts and groups the records of the source collection and works out the
// table and group summaries, handing custom aggregates the typed records of each row set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Syncfusion.Data.Extensions;

namespace Syncfusion.Data
{
    public enum SummaryType
    {
        CustomAggregate
    }

    public enum DataOperation
    {
        Default
    }

    public enum DataReflectionMode
    {
        Default
    }

    /// <summary>
    /// A summary worked out by the app: the grid calls CalculateAggregateFunc once for each row set
    /// and runs the action it returns over that set's records.
    /// </summary>
    public interface ISummaryAggregate
    {
        Action<IEnumerable, string, PropertyDescriptor> CalculateAggregateFunc();
    }

    public interface ISummaryColumn
    {
        string Name { get; }
        string MappingName { get; }
        string Format { get; }
        SummaryType SummaryType { get; }
        ISummaryAggregate CustomAggregate { get; }
    }

    public interface ISummaryRow
    {
        bool ShowSummaryInRow { get; }
        IEnumerable<ISummaryColumn> SummaryColumns { get; }
    }

    public interface IPropertyAccessProvider
    {
        object GetValue(object record, string propertyName);
    }

    /// <summary>A row of the view that is not a record: a group caption.</summary>
    public class GroupEntry
    {
    }

    public class Group : GroupEntry
    {
        internal Group(object key, int level, IList records)
        {
            Key = key;
            Level = level;
            Records = records;
            Groups = new List<Group>();
            GroupSummaries = new List<SummaryRecordEntry>();
        }

        public object Key { get; }

        /// <summary>Nesting depth, 1 for the outer group.</summary>
        public int Level { get; }

        /// <summary>The group's records, in a list typed as the source's items.</summary>
        public IList Records { get; }

        public IReadOnlyList<Group> Groups { get; }

        public IReadOnlyList<SummaryRecordEntry> GroupSummaries { get; }

        public SummaryRecordEntry SummaryDetails => GroupSummaries.FirstOrDefault();
    }

    /// <summary>One summary row worked out over one row set: the text of each summary column.</summary>
    public class SummaryRecordEntry
    {
        internal SummaryRecordEntry(ISummaryRow summaryRow)
        {
            SummaryRow = summaryRow;
            SummaryValues = new List<KeyValuePair<ISummaryColumn, string>>();
        }

        public ISummaryRow SummaryRow { get; }

        public IReadOnlyList<KeyValuePair<ISummaryColumn, string>> SummaryValues { get; }

        internal void Add(ISummaryColumn column, string text)
        {
            ((List<KeyValuePair<ISummaryColumn, string>>)SummaryValues).Add(new KeyValuePair<ISummaryColumn, string>(column, text));
        }
    }

    public static class SummaryCreator
    {
        /// <summary>
        /// The text of a summary row: that of the summary columns mapped to the given column, or of
        /// all of them when no column is given.
        /// </summary>
        public static string GetSummaryDisplayTextForRow(SummaryRecordEntry summaryRecord, CollectionViewAdv view, string columnName = null)
        {
            if (summaryRecord == null)
                return string.Empty;

            return string.Join("  ", summaryRecord.SummaryValues
                .Where(v => columnName == null || v.Key.MappingName == columnName)
                .Select(v => v.Value));
        }

        internal static SummaryRecordEntry Calculate(ISummaryRow row, IList records, string propertyName)
        {
            var entry = new SummaryRecordEntry(row);
            foreach (var column in row.SummaryColumns)
                entry.Add(column, Calculate(column, records));
            return entry;
        }

        private static readonly Regex Placeholder = new Regex(@"\{(\w+)(:[^}]*)?\}");

        private static string Calculate(ISummaryColumn column, IList records)
        {
            var format = column.Format ?? string.Empty;
            var aggregate = column.CustomAggregate;
            if (column.SummaryType != SummaryType.CustomAggregate || aggregate == null)
                return format;

            var properties = TypeDescriptor.GetProperties(aggregate);
            var names = Placeholder.Matches(format).Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToList();

            // One call per row set: the aggregate resets its running value there.
            var calculate = aggregate.CalculateAggregateFunc();
            foreach (var name in names)
            {
                var descriptor = properties[name];
                if (descriptor != null)
                    calculate(records, column.MappingName, descriptor);
            }

            return Placeholder.Replace(format, m =>
            {
                var descriptor = properties[m.Groups[1].Value];
                if (descriptor == null)
                    return m.Value;
                var value = descriptor.GetValue(aggregate);
                return m.Groups[2].Success
                    ? string.Format(CultureInfo.CurrentCulture, "{0" + m.Groups[2].Value + "}", value)
                    : Convert.ToString(value, CultureInfo.CurrentCulture);
            });
        }
    }

    /// <summary>
    /// The rows that a grid shows for a source collection: the records the filter lets through, in
    /// sort order, their groups, and the summaries of both. It follows the source's changes.
    /// </summary>
    public class CollectionViewAdv
    {
        private readonly Dictionary<string, Func<object, object>> readers = new Dictionary<string, Func<object, object>>();
        private readonly Type itemType;
        private Predicate<object> filter;

        public CollectionViewAdv(IEnumerable source)
        {
            SourceCollection = source;
            itemType = PropertyPath.ItemType(source);
            GroupKeys = new List<Func<object, object>>();
            TableSummaryRows = new List<ISummaryRow>();
            GroupSummaryRows = new List<ISummaryRow>();
            if (source is INotifyCollectionChanged notifying)
                notifying.CollectionChanged += OnSourceCollectionChanged;
            Refresh();
        }

        public IEnumerable SourceCollection { get; }

        /// <summary>The records shown: those the filter accepts, sorted. Typed as the source's items.</summary>
        public IList Records { get; private set; }

        /// <summary>The outer groups, empty when nothing is grouped.</summary>
        public IReadOnlyList<Group> Groups { get; private set; }

        /// <summary>One entry for each table summary row, worked out over the shown records.</summary>
        public IReadOnlyList<SummaryRecordEntry> TableSummaries { get; private set; }

        /// <summary>Decides which records are shown; applied by RefreshFilter.</summary>
        public Predicate<object> Filter
        {
            get { return filter; }
            set { filter = value; }
        }

        public void RefreshFilter(bool updateSummaries)
        {
            Refresh();
        }

        public IPropertyAccessProvider GetPropertyAccessProvider()
        {
            return PropertyPath.Provider;
        }

        /// <summary>How the value at a mapping name is read from a record; null reads it through the property access provider.</summary>
        protected virtual Func<object, object> GetValueReader(string propertyName)
        {
            return null;
        }

        internal List<Func<object, object>> GroupKeys { get; }

        internal List<ISummaryRow> TableSummaryRows { get; }

        internal List<ISummaryRow> GroupSummaryRows { get; }

        internal string SortPath { get; set; }

        internal bool SortDescending { get; set; }

        internal event EventHandler Changed;

        internal object GetValue(object record, string propertyName)
        {
            if (record == null || string.IsNullOrEmpty(propertyName))
                return null;
            if (!readers.TryGetValue(propertyName, out var reader))
            {
                reader = GetValueReader(propertyName) ?? (r => PropertyPath.Provider.GetValue(r, propertyName));
                readers[propertyName] = reader;
            }
            return reader(record);
        }

        internal void Detach()
        {
            if (SourceCollection is INotifyCollectionChanged notifying)
                notifying.CollectionChanged -= OnSourceCollectionChanged;
        }

        internal void Refresh()
        {
            var records = NewList();
            if (SourceCollection != null)
            {
                foreach (var item in SourceCollection.Cast<object>().ToList())
                {
                    if (filter == null || filter(item))
                        records.Add(item);
                }
            }

            if (!string.IsNullOrEmpty(SortPath))
            {
                var sorted = records.Cast<object>().OrderBy(r => GetValue(r, SortPath), ValueComparer.Instance).ToList();
                if (SortDescending)
                    sorted.Reverse();
                records = NewList();
                foreach (var item in sorted)
                    records.Add(item);
            }

            Records = records;
            Groups = GroupRecords(records, 0);
            TableSummaries = TableSummaryRows.Select(row => SummaryCreator.Calculate(row, records, null)).ToList();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private List<Group> GroupRecords(IList records, int level)
        {
            var groups = new List<Group>();
            if (level >= GroupKeys.Count)
                return groups;

            var key = GroupKeys[level];
            foreach (var record in records)
            {
                var value = key(record);
                var group = groups.FirstOrDefault(g => Equals(g.Key, value));
                if (group == null)
                {
                    group = new Group(value, level + 1, NewList());
                    groups.Add(group);
                }
                group.Records.Add(record);
            }

            foreach (var group in groups)
            {
                // Each group's text is worked out before the next group, since the same aggregate
                // object serves every group.
                foreach (var row in GroupSummaryRows)
                    ((List<SummaryRecordEntry>)group.GroupSummaries).Add(SummaryCreator.Calculate(row, group.Records, null));
                ((List<Group>)group.Groups).AddRange(GroupRecords(group.Records, level + 1));
            }
            return groups;
        }

        private IList NewList()
        {
            return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private sealed class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                    return x == null ? (y == null ? 0 : -1) : 1;
                if (x.GetType() == y.GetType() && x is IComparable comparable)
                    return comparable.CompareTo(y);
                return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
            }
        }
    }
}

namespace Syncfusion.Data.Extensions
{
    /// <summary>
    /// Reads the value at a mapping name: a property, a dotted path (City.LocalizedName) or an
    /// indexer (Values[DefQty]). A missing step gives null.
    /// </summary>
    public static class PropertyPath
    {
        internal static readonly IPropertyAccessProvider Provider = new ReflectionProvider();

        public static object GetValue(object record, string path)
        {
            object current = record;
            foreach (var step in path.Split('.'))
            {
                if (current == null)
                    return null;
                var name = step;
                string key = null;
                var open = step.IndexOf('[');
                if (open >= 0 && step.EndsWith("]"))
                {
                    name = step.Substring(0, open);
                    key = step.Substring(open + 1, step.Length - open - 2);
                }
                if (name.Length > 0)
                {
                    var property = current.GetType().GetProperty(name);
                    if (property == null)
                        return null;
                    current = property.GetValue(current);
                }
                if (key != null && current != null)
                    current = Index(current, key);
            }
            return current;
        }

        internal static Type ItemType(IEnumerable source)
        {
            if (source == null)
                return typeof(object);
            var enumerable = source.GetType().GetInterfaces()
                .Concat(new[] { source.GetType() })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0] ?? typeof(object);
        }

        private static object Index(object target, string key)
        {
            if (target is IDictionary dictionary)
                return dictionary.Contains(key) ? dictionary[key] : null;
            if (target is IList list && int.TryParse(key, out var index))
                return index >= 0 && index < list.Count ? list[index] : null;
            var indexer = target.GetType().GetProperties()
                .FirstOrDefault(p => p.GetIndexParameters().Length == 1);
            if (indexer == null)
                return null;
            var keyType = indexer.GetIndexParameters()[0].ParameterType;
            return indexer.GetValue(target, new[] { Convert.ChangeType(key, keyType, CultureInfo.InvariantCulture) });
        }

        private sealed class ReflectionProvider : IPropertyAccessProvider
        {
            public object GetValue(object record, string propertyName)
            {
                return PropertyPath.GetValue(record, propertyName);
            }
        }
    }
}
