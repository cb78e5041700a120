// Stand-in for the vendor's picker (Syncfusion.SfPicker.XForms.SfPicker). Its ItemsSource is a flat
// list (one column) or a list of columns; SelectedItem is one value, or a collection of one value
// per column. Each change of the selection, from code, a binding or a user's scroll, raises
// SelectionChanged with separate snapshots of the old and new values. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public object NewValue { get; set; }

        public object OldValue { get; set; }
    }

    public class ColumnLoadedEventArgs : EventArgs
    {
        public int Column { get; set; }

        public double ColumnWidth { get; set; }
    }

    public class SfPicker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfPicker));

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfPicker), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SfPicker)bindable).OnSelectedItemChanged(newValue));

        private object selection;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public event EventHandler<SelectionChangedEventArgs> OkButtonClicked;

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public object ColumnHeaderText { get; set; }

        public bool ShowColumnHeader { get; set; }

        public bool ShowHeader { get; set; } = true;

        public bool ShowFooter { get; set; }

        /// <summary>Replaces the built-in OK and Cancel footer.</summary>
        public View FooterView { get; set; }

        public double FooterHeight { get; set; }

        public double PickerHeight { get; set; }

        public double PickerWidth { get; set; }

        public Color HeaderBackgroundColor { get; set; }

        public Color BorderColor { get; set; }

        public Color SelectionBackgroundColor { get; set; }

        public Color SelectedItemTextColor { get; set; }

        public double SelectedItemFontSize { get; set; }

        public FontAttributes SelectedItemFontAttribute { get; set; }

        public Color UnSelectedItemTextColor { get; set; }

        public double UnSelectedItemFontSize { get; set; }

        public FontAttributes UnSelectedItemFontAttribute { get; set; }

        /// <summary>What a user's scroll of a single-column picker to a value does.</summary>
        public void Pick(object value)
        {
            SelectedItem = value;
        }

        /// <summary>What a user's scroll of one column of a multi-column picker does: that column's value changes.</summary>
        public void Pick(int column, object value)
        {
            var values = new ObservableCollection<object>((SelectedItem as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>());
            var columns = (ItemsSource as IList)?.Count ?? 0;
            while (values.Count < Math.Max(columns, column + 1))
                values.Add(null);
            values[column] = value;
            SelectedItem = values;
        }

        /// <summary>What a user's tap on the built-in OK button does.</summary>
        public void PressOk()
        {
            if (ShowFooter && FooterView == null)
                OkButtonClicked?.Invoke(this, new SelectionChangedEventArgs { NewValue = Snapshot(SelectedItem), OldValue = selection });
        }

        private void OnSelectedItemChanged(object newValue)
        {
            var e = new SelectionChangedEventArgs { OldValue = selection, NewValue = Snapshot(newValue) };
            selection = Snapshot(newValue);
            SelectionChanged?.Invoke(this, e);
        }

        /// <summary>A copy of a multi-column value, so later changes to the collection don't show in earlier events.</summary>
        private static object Snapshot(object value)
        {
            return value is IList list && !(value is string) ? new ObservableCollection<object>(list.Cast<object>()) : value;
        }
    }
}
