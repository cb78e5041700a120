/*
 * Copies a sequence into a new ObservableCollection one item at a time, in enumeration order. The
 * List overload is chosen for List arguments and copies the same way. A null source throws when
 * enumerated.
 */
namespace PosSmartDevices.Extenstions
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public static class ListExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(
            this IEnumerable<T> coll)
        {
            var c = new ObservableCollection<T>();
            foreach (var e in coll) c.Add(e);
            return c;
        }

        public static ObservableCollection<T> ToObservableCollection<T>(
            this List<T> coll)
        {
            var c = new ObservableCollection<T>();
            foreach (var e in coll) c.Add(e);
            return c;
        }

    }
}
