// Stand-in for the vendor's button controls (Syncfusion.XForms.Buttons): segmented control, check
// box, radio button and radio group. They hold their state as bindable properties and raise their
// change events whenever the state changes, from code, a binding or a tap; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum SegmentDisplayMode
    {
        Text,
        Image
    }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(bool? isChecked)
        {
            IsChecked = isChecked;
        }

        public bool? IsChecked { get; }
    }

    public class SfSegmentedControl : View
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SfSegmentedControl)bindable).SelectionChanged?.Invoke(bindable, new SelectionChangedEventArgs((int)newValue)));

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfSegmentedControl));

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int VisibleSegmentsCount { get; set; }

        public SegmentDisplayMode DisplayMode { get; set; }

        public Color SelectionTextColor { get; set; }

        public Color Color { get; set; }

        public Color BorderColor { get; set; }

        public Color FontColor { get; set; }

        public double BorderThickness { get; set; }

        public double FontSize { get; set; }

        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; } = new SelectionIndicatorSettings();

        /// <summary>What a user's tap on a segment does: it selects it, unless the control is disabled.</summary>
        public void Tap(int index)
        {
            if (IsEnabled && ItemsSource is IList items && index >= 0 && index < items.Count)
                SelectedIndex = index;
        }
    }

    /// <summary>A control with a checked state; each change raises StateChanged.</summary>
    public class ToggleButton : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(ToggleButton), false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ToggleButton)bindable).OnIsCheckedChanged((bool?)newValue));

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ToggleButton));

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color CheckedColor { get; set; }

        public Color UncheckedColor { get; set; }

        public Color TextColor { get; set; }

        public double FontSize { get; set; }

        public string FontFamily { get; set; }

        public TextAlignment HorizontalTextAlignment { get; set; }

        /// <summary>What a user's tap does: it toggles the state, unless the control is disabled.</summary>
        public virtual void Tap()
        {
            if (IsEnabled)
                IsChecked = IsChecked != true;
        }

        protected virtual void OnIsCheckedChanged(bool? isChecked)
        {
            StateChanged?.Invoke(this, new StateChangedEventArgs(isChecked));
        }
    }

    public class SfCheckBox : ToggleButton
    {
        public double CornerRadius { get; set; }
    }

    /// <summary>
    /// Checking a radio button unchecks the other radio buttons of its group: the nearest
    /// SfRadioGroup that holds it, or else its parent.
    /// </summary>
    public class SfRadioButton : ToggleButton
    {
        public override void Tap()
        {
            if (IsEnabled)
                IsChecked = true;
        }

        protected override void OnIsCheckedChanged(bool? isChecked)
        {
            if (isChecked == true)
            {
                foreach (var other in Descendants(GroupRoot()).OfType<SfRadioButton>().Where(b => b != this && b.IsChecked == true).ToList())
                    other.IsChecked = false;
            }
            base.OnIsCheckedChanged(isChecked);
        }

        private Element GroupRoot()
        {
            for (var element = Parent; element != null; element = element.Parent)
            {
                if (element is SfRadioGroup)
                    return element;
            }
            return Parent;
        }

        private static IEnumerable<Element> Descendants(Element root)
        {
            if (root == null)
                yield break;
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }
    }

    /// <summary>A stack of radio buttons (or views holding them) of which one is checked at a time.</summary>
    public class SfRadioGroup : StackLayout
    {
    }
}
