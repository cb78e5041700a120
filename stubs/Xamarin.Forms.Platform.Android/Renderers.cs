// Stand-in for Xamarin.Forms' Android renderer and effect bases: nothing is drawn here; a
// renderer holds its element and native control, so the Android head's renderers compile, are
// exported, and run when an element is set on them.
using System;
using System.ComponentModel;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        protected bool AutoPackage { get; set; } = true;

        /// <summary>
        /// Only swaps the element and its PropertyChanged handler before calling OnElementChanged.
        /// Unlike Xamarin.Forms, nothing here tracks the element, packages child renderers or
        /// attaches effects.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            TElement oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class BoxRenderer : VisualElementRenderer<BoxView>
    {
        public BoxRenderer() : base(Forms.Context ?? global::Android.App.Application.Context)
        {
        }

        public BoxRenderer(Context context) : base(context)
        {
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// The native button is only created. Unlike Xamarin.Forms' ButtonRenderer, no text, colour
        /// or click passes between it and the element.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            if (Control == null && e.NewElement != null)
                SetNativeControl(new global::Android.Widget.Button(Context));
            base.OnElementChanged(e);
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            if (Control == null && e.NewElement != null)
                SetNativeControl(new global::Android.Widget.EditText(Context));
            base.OnElementChanged(e);
        }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            if (Control == null && e.NewElement != null)
                SetNativeControl(new global::Android.Widget.TextView(Context));
            base.OnElementChanged(e);
        }
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
        {
            if (color.IsDefault)
                return global::Android.Graphics.Color.Black;
            return new global::Android.Graphics.Color((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), (int)(color.A * 255));
        }
    }
}
