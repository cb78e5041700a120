// Stand-in for the vendor's combo box (Syncfusion.XForms.ComboBox.SfComboBox). It holds its items
// (DataSource, or ComboBoxSource from XAML) and its selection, keeps SelectedItem and SelectedIndex
// in step, and raises SelectionChanged whenever the selection changes, from code, a binding or a
// pick; a user's pick raises SelectionChanging first. In multi-select mode SelectedItem is the
// collection of picked items. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object value)
        {
            Value = value;
        }

        /// <summary>The selected item (the picked items' collection in multi-select mode).</summary>
        public object Value { get; }
    }

    public class SelectionChangingEventArgs : EventArgs
    {
        public SelectionChangingEventArgs(object value)
        {
            Value = value;
        }

        /// <summary>The item being picked.</summary>
        public object Value { get; }

        /// <summary>Set by the handler to keep the selection as it is.</summary>
        public bool Cancel { get; set; }
    }

    public class SfComboBox : View
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox),
            propertyChanged: (bindable, oldValue, newValue) => ((SfComboBox)bindable).OnItemsChanged());

        public static readonly BindableProperty ComboBoxSourceProperty = BindableProperty.Create(nameof(ComboBoxSource), typeof(IEnumerable), typeof(SfComboBox),
            propertyChanged: (bindable, oldValue, newValue) => ((SfComboBox)bindable).OnItemsChanged());

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SfComboBox)bindable).OnSelectedItemChanged());

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SfComboBox)bindable).OnSelectedIndexChanged());

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfComboBox));

        public static readonly BindableProperty WatermarkProperty = BindableProperty.Create(nameof(Watermark), typeof(string), typeof(SfComboBox));

        private bool syncing;

        public event EventHandler<SelectionChangingEventArgs> SelectionChanging;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public event EventHandler DropDownOpen;

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public IEnumerable ComboBoxSource
        {
            get { return (IEnumerable)GetValue(ComboBoxSourceProperty); }
            set { SetValue(ComboBoxSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        /// <summary>The items offered: DataSource, else ComboBoxSource.</summary>
        public IList<object> Items => (DataSource ?? ComboBoxSource)?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>The property of an item that is shown; the item itself when empty.</summary>
        public string DisplayMemberPath { get; set; }

        public DataTemplate ItemTemplate { get; set; }

        /// <summary>When set, picks add or remove items and SelectedItem is the ObservableCollection of picked items.</summary>
        public bool IsMultiSelectMode { get; set; }

        public bool IsEditableMode { get; set; }

        public bool IsSelectedItemsVisibleInDropDown { get; set; }

        public double MaximumDropDownHeight { get; set; }

        public FontAttributes FontAttributes { get; set; }

        /// <summary>The shown text of the selected item, read at DisplayMemberPath.</summary>
        public string SelectedText
        {
            get
            {
                var item = SelectedItem;
                if (item == null || IsMultiSelectMode)
                    return null;
                if (string.IsNullOrEmpty(DisplayMemberPath))
                    return item.ToString();
                return item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString();
            }
        }

        /// <summary>What a user's tap on the box does: DropDownOpen is raised before the list opens.</summary>
        public void OpenDropDown()
        {
            DropDownOpen?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// What a user's pick from the list does: SelectionChanging, then, unless cancelled, the
        /// item becomes the selection (or is added to or removed from it in multi-select mode).
        /// </summary>
        public void Pick(object item)
        {
            var changing = new SelectionChangingEventArgs(item);
            SelectionChanging?.Invoke(this, changing);
            if (changing.Cancel)
                return;
            if (!IsMultiSelectMode)
            {
                SelectedItem = item;
                return;
            }
            var picked = new ObservableCollection<object>((SelectedItem as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>());
            if (!picked.Remove(item))
                picked.Add(item);
            SelectedItem = picked;
        }

        private void OnItemsChanged()
        {
            if (IsMultiSelectMode)
                return;
            var items = Items;
            if (SelectedItem == null && SelectedIndex >= 0 && SelectedIndex < items.Count)
                SelectedItem = items[SelectedIndex];
            else if (SelectedItem != null)
                Sync(() => SelectedIndex = items.IndexOf(SelectedItem));
        }

        private void OnSelectedItemChanged()
        {
            if (!IsMultiSelectMode)
            {
                var items = Items;
                Sync(() => SelectedIndex = SelectedItem == null ? -1 : items.IndexOf(SelectedItem));
            }
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(SelectedItem));
        }

        private void OnSelectedIndexChanged()
        {
            if (syncing)
                return;
            var items = Items;
            if (SelectedIndex >= 0 && SelectedIndex < items.Count)
                SelectedItem = items[SelectedIndex];
            else if (SelectedIndex < 0)
                SelectedItem = null;
        }

        private void Sync(Action action)
        {
            syncing = true;
            try
            {
                action();
            }
            finally
            {
                syncing = false;
            }
        }
    }
}
