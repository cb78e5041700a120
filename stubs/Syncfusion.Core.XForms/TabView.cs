// Stand-in for the vendor's tab view (Syncfusion.XForms.TabView). It shows the content of the
// selected tab and raises SelectionChanged when the selected tab changes; nothing is drawn.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }

    public class SfTabItem : BindableObject
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SfTabItem));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public View Content { get; set; }
    }

    [ContentProperty(nameof(Items))]
    public class SfTabView : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SfTabView)bindable).OnSelectedIndexChanged());

        public SfTabView()
        {
            Items = new ObservableCollection<SfTabItem>();
            Items.CollectionChanged += (sender, e) => ShowSelected();
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public ObservableCollection<SfTabItem> Items { get; }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        private void OnSelectedIndexChanged()
        {
            ShowSelected();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(SelectedIndex));
        }

        /// <summary>
        /// In this stub the view shows only the selected tab's content, while the library's tab
        /// view also shows a header strip with each item's Title.
        /// </summary>
        private void ShowSelected()
        {
            Content = SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex].Content : null;
        }
    }
}
