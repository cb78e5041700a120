// Stand-in for the vendor's chart (Syncfusion.SfChart.XForms). A chart holds its axes and series;
// a series reads its points from its items through the X and Y paths, and a numerical axis works
// out its labels from the series' values, raising LabelCreated for each so the page can reword
// it. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Syncfusion.Data.Extensions;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class ChartAxisLabelEventArgs : EventArgs
    {
        public ChartAxisLabelEventArgs(string labelContent, double position)
        {
            LabelContent = labelContent;
            Position = position;
        }

        public string LabelContent { get; set; }

        public double Position { get; }
    }

    public abstract class ChartAxis : BindableObject
    {
        public event EventHandler<ChartAxisLabelEventArgs> LabelCreated;

        /// <summary>The labels along the axis, as the page left them.</summary>
        public IReadOnlyList<string> Labels { get; private set; } = new List<string>();

        internal abstract IEnumerable<KeyValuePair<string, double>> MakeLabels(IEnumerable<ChartSeries> series);

        internal void Update(IEnumerable<ChartSeries> series)
        {
            var labels = new List<string>();
            foreach (var label in MakeLabels(series))
            {
                var e = new ChartAxisLabelEventArgs(label.Key, label.Value);
                LabelCreated?.Invoke(this, e);
                labels.Add(e.LabelContent);
            }
            Labels = labels;
        }
    }

    /// <summary>An axis with one label for each X value of the series.</summary>
    public class CategoryAxis : ChartAxis
    {
        internal override IEnumerable<KeyValuePair<string, double>> MakeLabels(IEnumerable<ChartSeries> series)
        {
            var categories = series.SelectMany(s => s.Points).Select(p => Convert.ToString(p.Key, CultureInfo.CurrentCulture)).Distinct().ToList();
            return categories.Select((c, i) => new KeyValuePair<string, double>(c, i));
        }
    }

    /// <summary>An axis of numbers from zero to the largest Y value, in five steps.</summary>
    public class NumericalAxis : ChartAxis
    {
        private const int Steps = 5;

        internal override IEnumerable<KeyValuePair<string, double>> MakeLabels(IEnumerable<ChartSeries> series)
        {
            var values = series.SelectMany(s => s.Points).Select(p => p.Value).ToList();
            var max = values.Count == 0 ? 0 : Math.Max(0, values.Max());
            var min = values.Count == 0 ? 0 : Math.Min(0, values.Min());
            var step = (max - min) / Steps;
            if (step <= 0)
                return new[] { new KeyValuePair<string, double>(min.ToString(CultureInfo.CurrentCulture), min) };
            return Enumerable.Range(0, Steps + 1).Select(i => min + i * step)
                .Select(v => new KeyValuePair<string, double>(v.ToString(CultureInfo.CurrentCulture), v));
        }
    }

    public abstract class ChartSeries : BindableObject
    {
        /// <summary>
        /// Axis labels are remade only when ItemsSource is replaced or the chart's series or axes
        /// change, not when items are added to or removed from the collection itself; the library's
        /// chart also redraws when an ObservableCollection source changes.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries),
            propertyChanged: (bindable, oldValue, newValue) => ((ChartSeries)bindable).Chart?.UpdateAxes());

        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(ChartSeries));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public string XBindingPath { get; set; }

        public string YBindingPath { get; set; }

        /// <summary>The series' points: each item's X value and Y value.</summary>
        public IEnumerable<KeyValuePair<object, double>> Points
        {
            get
            {
                if (ItemsSource == null)
                    yield break;
                foreach (var item in ItemsSource)
                {
                    var y = PropertyPath.GetValue(item, YBindingPath ?? string.Empty);
                    yield return new KeyValuePair<object, double>(PropertyPath.GetValue(item, XBindingPath ?? string.Empty),
                        y == null ? 0 : Convert.ToDouble(y, CultureInfo.CurrentCulture));
                }
            }
        }

        internal SfChart Chart { get; set; }
    }

    /// <summary>
    /// Column, bar and line series behave alike in this stub, while the library draws them
    /// differently: vertical columns, horizontal bars and a connected line.
    /// </summary>
    public class ColumnSeries : ChartSeries
    {
    }

    public class BarSeries : ChartSeries
    {
    }

    public class LineSeries : ChartSeries
    {
    }

    /// <summary>A pie; the slices take the colours in turn.</summary>
    public class PieSeries : ChartSeries
    {
        public static readonly BindableProperty ColorsProperty = BindableProperty.Create(nameof(Colors), typeof(IList<Color>), typeof(PieSeries));

        public IList<Color> Colors
        {
            get { return (IList<Color>)GetValue(ColorsProperty); }
            set { SetValue(ColorsProperty, value); }
        }
    }

    [ContentProperty(nameof(Series))]
    public class SfChart : View
    {
        private ChartAxis primaryAxis;
        private ChartAxis secondaryAxis;

        public SfChart()
        {
            Series = new ObservableCollection<ChartSeries>();
            Series.CollectionChanged += (sender, e) =>
            {
                foreach (var series in Series)
                {
                    series.Chart = this;
                    SetInheritedBindingContext(series, BindingContext);
                }
                UpdateAxes();
            };
        }

        public ObservableCollection<ChartSeries> Series { get; }

        public ChartAxis PrimaryAxis
        {
            get { return primaryAxis; }
            set { primaryAxis = value; UpdateAxes(); }
        }

        public ChartAxis SecondaryAxis
        {
            get { return secondaryAxis; }
            set { secondaryAxis = value; UpdateAxes(); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var series in Series)
                SetInheritedBindingContext(series, BindingContext);
        }

        internal void UpdateAxes()
        {
            primaryAxis?.Update(Series);
            secondaryAxis?.Update(Series);
        }
    }
}
