// Stand-in for the vendor's list view (Syncfusion.ListView.XForms.SfListView). It makes a view for
// each item from the item template (a ViewCell's view or a View, bound to the item), lays them out
// in a list or a grid of SpanCount columns, keeps the selected item, raises the tap, hold,
// selection and swipe events, and builds the swipe template of a swiped item. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode
    {
        None,
        Single
    }

    public enum AutoFitMode
    {
        None,
        Height
    }

    public enum ScrollToPosition
    {
        MakeVisible
    }

    public enum SwipeDirection
    {
        Left,
        Right
    }

    /// <summary>How the items are placed.</summary>
    public abstract class LayoutBase
    {
    }

    /// <summary>Items in rows of SpanCount columns.</summary>
    public class GridLayout : LayoutBase
    {
        public int SpanCount { get; set; } = 1;
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class ItemDoubleTappedEventArgs : ItemTappedEventArgs
    {
        public ItemDoubleTappedEventArgs(object itemData) : base(itemData)
        {
        }
    }

    public class ItemHoldingEventArgs : ItemTappedEventArgs
    {
        public ItemHoldingEventArgs(object itemData) : base(itemData)
        {
        }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public ItemSelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }

        public IList<object> RemovedItems { get; }
    }

    public class SwipeStartedEventArgs : EventArgs
    {
        public SwipeStartedEventArgs(object itemData, SwipeDirection swipeDirection)
        {
            ItemData = itemData;
            SwipeDirection = swipeDirection;
        }

        public object ItemData { get; }

        public SwipeDirection SwipeDirection { get; }

        /// <summary>Set by the handler to stop the swipe.</summary>
        public bool Cancel { get; set; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public SwipeEndedEventArgs(object itemData, SwipeDirection swipeDirection, double swipeOffset)
        {
            ItemData = itemData;
            SwipeDirection = swipeDirection;
            SwipeOffset = swipeOffset;
        }

        public object ItemData { get; }

        public SwipeDirection SwipeDirection { get; }

        public double SwipeOffset { get; }
    }

    public class SfListView : View, IDisposable
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfListView),
            propertyChanged: (bindable, oldValue, newValue) => ((SfListView)bindable).OnItemsSourceChanged(oldValue));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView),
            propertyChanged: (bindable, oldValue, newValue) => ((SfListView)bindable).MakeItemViews());

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SfListView)bindable).OnSelectedItemChanged(oldValue, newValue));

        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 40d,
            propertyChanged: (bindable, oldValue, newValue) => ((SfListView)bindable).LayoutItems());

        private readonly List<KeyValuePair<object, View>> itemViews = new List<KeyValuePair<object, View>>();
        private LayoutBase layoutManager;

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<ItemDoubleTappedEventArgs> ItemDoubleTapped;

        public event EventHandler<ItemHoldingEventArgs> ItemHolding;

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;

        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        /// <summary>The items; the getter gives back the very object that was set.</summary>
        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>The height of a row of items.</summary>
        public double ItemSize
        {
            get { return (double)GetValue(ItemSizeProperty); }
            set { SetValue(ItemSizeProperty, value); }
        }

        public LayoutBase LayoutManager
        {
            get { return layoutManager; }
            set { layoutManager = value; LayoutItems(); }
        }

        public Thickness ItemSpacing { get; set; }

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        public Color SelectionBackgroundColor { get; set; }

        public Color FocusBorderColor { get; set; }

        public AutoFitMode AutoFitMode { get; set; }

        public bool AllowSwiping { get; set; }

        public DataTemplate LeftSwipeTemplate { get; set; }

        public DataTemplate RightSwipeTemplate { get; set; }

        /// <summary>The views made from the item template, one per item, in item order.</summary>
        public IReadOnlyList<View> ItemViews => itemViews.Select(v => v.Value).ToList();

        /// <summary>The swipe template's view of the swiped item, until ResetSwipe.</summary>
        public View SwipedView { get; private set; }

        /// <summary>What a user's tap on an item does: it selects it (unless selection is off), then raises ItemTapped.</summary>
        public void Tap(object item)
        {
            if (SelectionMode != SelectionMode.None)
                SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
        }

        /// <summary>What a user's double tap on an item does.</summary>
        public void DoubleTap(object item)
        {
            ItemDoubleTapped?.Invoke(this, new ItemDoubleTappedEventArgs(item));
        }

        /// <summary>What a user's long press on an item does.</summary>
        public void Hold(object item)
        {
            ItemHolding?.Invoke(this, new ItemHoldingEventArgs(item));
        }

        /// <summary>
        /// What a user's swipe on an item does, when swiping is allowed: SwipeStarted, then the
        /// swipe template is made for the item (a swipe to the right shows LeftSwipeTemplate, to
        /// the left RightSwipeTemplate), then SwipeEnded with the direction and offset.
        /// </summary>
        public void Swipe(object item, SwipeDirection direction, double offset)
        {
            if (!AllowSwiping)
                return;
            var started = new SwipeStartedEventArgs(item, direction);
            SwipeStarted?.Invoke(this, started);
            if (started.Cancel)
                return;
            var template = direction == SwipeDirection.Right ? LeftSwipeTemplate : RightSwipeTemplate;
            SwipedView = template == null ? null : MakeView(template, item);
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs(item, direction, offset));
        }

        /// <summary>Closes the swiped item.</summary>
        public void ResetSwipe(bool animate = true)
        {
            Release(SwipedView);
            SwipedView = null;
        }

        /// <summary>Brings an item into view; with nothing drawn, there is no scroll offset to change.</summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
        }

        public void Dispose()
        {
            if (ItemsSource is INotifyCollectionChanged notifying)
                notifying.CollectionChanged -= OnItemsChanged;
            ResetSwipe();
            ClearItemViews();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            LayoutItems();
        }

        private void OnItemsSourceChanged(object oldValue)
        {
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= OnItemsChanged;
            if (ItemsSource is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += OnItemsChanged;
            MakeItemViews();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MakeItemViews();
        }

        private void OnSelectedItemChanged(object oldValue, object newValue)
        {
            var added = newValue == null ? new List<object>() : new List<object> { newValue };
            var removed = oldValue == null ? new List<object>() : new List<object> { oldValue };
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs(added, removed));
        }

        /// <summary>Makes the item views again, keeping the view of each item still there.</summary>
        private void MakeItemViews()
        {
            var items = (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            var old = itemViews.ToList();
            itemViews.Clear();
            foreach (var item in items)
            {
                var index = old.FindIndex(v => ReferenceEquals(v.Key, item));
                if (index >= 0)
                {
                    itemViews.Add(old[index]);
                    old.RemoveAt(index);
                }
                else if (ItemTemplate != null)
                {
                    itemViews.Add(new KeyValuePair<object, View>(item, MakeView(ItemTemplate, item)));
                }
            }
            foreach (var view in old)
                Release(view.Value);
            LayoutItems();
        }

        private void ClearItemViews()
        {
            foreach (var view in itemViews)
                Release(view.Value);
            itemViews.Clear();
        }

        private void Release(View view)
        {
            if (view?.Parent is ViewCell cell)
                cell.Parent = null;
            else if (view != null)
                view.Parent = null;
        }

        private View MakeView(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            var content = template.CreateContent();
            View view;
            if (content is ViewCell cell)
            {
                cell.BindingContext = item;
                cell.Parent = this;
                view = cell.View;
            }
            else
            {
                view = (View)content;
                view.BindingContext = item;
                view.Parent = this;
            }
            return view;
        }

        /// <summary>Places the item views: rows of ItemSize height, SpanCount items to a row in a grid layout.</summary>
        private void LayoutItems()
        {
            if (Width <= 0)
                return;
            var span = Math.Max(1, (layoutManager as GridLayout)?.SpanCount ?? 1);
            var width = Width / span;
            for (var i = 0; i < itemViews.Count; i++)
            {
                var view = itemViews[i].Value;
                if (view == null)
                    continue;
                var bounds = new Rectangle((i % span) * width, (i / span) * ItemSize, width, ItemSize);
                view.Layout(new Rectangle(bounds.X + ItemSpacing.Left, bounds.Y + ItemSpacing.Top,
                    Math.Max(0, bounds.Width - ItemSpacing.HorizontalThickness), Math.Max(0, bounds.Height - ItemSpacing.VerticalThickness)));
            }
        }
    }
}

namespace Syncfusion.ListView.XForms.Control
{
    /// <summary>Stand-in marker: the app imports this namespace but names no type from it.</summary>
    public static class ControlNamespace
    {
    }
}
