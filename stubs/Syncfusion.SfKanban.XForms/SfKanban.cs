// Stand-in for the vendor's kanban board (Syncfusion.SfKanban.XForms.SfKanban). It places each
// card in the column whose categories hold the card's value at ColumnMappingPath, places them
// again when the cards change, moves a dragged card to the column it is dropped on when the
// columns allow it and raises DragEnd, and raises ItemTapped for a tapped card. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfKanban.XForms
{
    public class KanbanDragEndEventArgs : EventArgs
    {
        public KanbanDragEndEventArgs(object data, KanbanColumn sourceColumn, KanbanColumn targetColumn)
        {
            Data = data;
            SourceColumn = sourceColumn;
            TargetColumn = targetColumn;
        }

        public object Data { get; }

        public KanbanColumn SourceColumn { get; }

        /// <summary>The column the card was dropped in; null when the drop was refused or outside any column.</summary>
        public KanbanColumn TargetColumn { get; }
    }

    public class KanbanTappedEventArgs : EventArgs
    {
        public KanbanTappedEventArgs(object data)
        {
            Data = data;
        }

        public object Data { get; }
    }

    public class KanbanColumn : BindableObject
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(KanbanColumn));

        private IList<object> categories = new List<object>();

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>The ColumnMappingPath values whose cards this column holds.</summary>
        public IList<object> Categories
        {
            get { return categories; }
            set { categories = value ?? new List<object>(); Board?.PlaceCards(); }
        }

        public bool AllowDrag { get; set; } = true;

        public bool AllowDrop { get; set; } = true;

        /// <summary>The cards in the column.</summary>
        public IList<object> Items { get; } = new List<object>();

        internal SfKanban Board { get; set; }
    }

    [ContentProperty(nameof(Columns))]
    public class SfKanban : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfKanban),
            propertyChanged: (bindable, oldValue, newValue) => ((SfKanban)bindable).OnItemsSourceChanged(oldValue));

        public static readonly BindableProperty ColumnWidthProperty = BindableProperty.Create(nameof(ColumnWidth), typeof(double), typeof(SfKanban), 0d);

        public SfKanban()
        {
            Columns = new ObservableCollection<KanbanColumn>();
            Columns.CollectionChanged += (sender, e) =>
            {
                foreach (var column in Columns)
                {
                    column.Board = this;
                    SetInheritedBindingContext(column, BindingContext);
                }
                PlaceCards();
            };
        }

        public event EventHandler<KanbanDragEndEventArgs> DragEnd;

        public event EventHandler<KanbanTappedEventArgs> ItemTapped;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public double ColumnWidth
        {
            get { return (double)GetValue(ColumnWidthProperty); }
            set { SetValue(ColumnWidthProperty, value); }
        }

        public ObservableCollection<KanbanColumn> Columns { get; }

        /// <summary>The card property whose value picks the card's column.</summary>
        public string ColumnMappingPath { get; set; }

        public bool AutoGenerateColumns { get; set; }

        public DataTemplate CardTemplate { get; set; }

        /// <summary>What a user's tap on a card does.</summary>
        public void Tap(object card)
        {
            ItemTapped?.Invoke(this, new KanbanTappedEventArgs(card));
        }

        /// <summary>
        /// What a user's drag of a card to a column does. A card in a column that forbids dragging
        /// does not move. A column that forbids dropping sends the card back, and DragEnd reports no
        /// target; otherwise the card stays in the target column and DragEnd reports both columns.
        /// </summary>
        public void Move(object card, KanbanColumn target)
        {
            var source = Columns.FirstOrDefault(c => c.Items.Contains(card));
            if (source == null || !source.AllowDrag)
                return;
            if (target == null || !target.AllowDrop)
            {
                DragEnd?.Invoke(this, new KanbanDragEndEventArgs(card, source, null));
                return;
            }
            source.Items.Remove(card);
            target.Items.Add(card);
            DragEnd?.Invoke(this, new KanbanDragEndEventArgs(card, source, target));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var column in Columns)
                SetInheritedBindingContext(column, BindingContext);
        }

        internal void PlaceCards()
        {
            foreach (var column in Columns)
                column.Items.Clear();
            if (ItemsSource == null)
                return;
            foreach (var card in ItemsSource)
            {
                var value = string.IsNullOrEmpty(ColumnMappingPath) ? null : card?.GetType().GetProperty(ColumnMappingPath)?.GetValue(card);
                var column = Columns.FirstOrDefault(c => c.Categories.Any(category => Equals(category, value) || Equals(category?.ToString(), value?.ToString())));
                column?.Items.Add(card);
            }
        }

        private void OnItemsSourceChanged(object oldValue)
        {
            if (oldValue is INotifyCollectionChanged oldCards)
                oldCards.CollectionChanged -= OnCardsChanged;
            if (ItemsSource is INotifyCollectionChanged newCards)
                newCards.CollectionChanged += OnCardsChanged;
            PlaceCards();
        }

        private void OnCardsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PlaceCards();
        }
    }
}
