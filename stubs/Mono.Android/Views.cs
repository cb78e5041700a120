// Stand-in for Android.Views, Android.Views.InputMethods, Android.Widget and Android.Text: views
// hold their state; nothing is shown on a screen. Text is measured with SkiaSharp.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        PointerDown = 5,
        PointerUp = 6
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions ActionMasked { get; private set; }
        public float RawX { get; private set; }
        public float RawY { get; private set; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            // downTime, eventTime and metaState are dropped, and only the action and position are
            // kept. Android keeps all of them on the event.
            return new MotionEvent { ActionMasked = action, RawX = x, RawY = y };
        }
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = unchecked((int)0x80000000)
    }

    [Flags]
    public enum SoftInput
    {
        AdjustPan = 0x20
    }

    public class Window : Java.Lang.Object
    {
        public SoftInput SoftInputMode { get; private set; }

        public void SetSoftInputMode(SoftInput mode)
        {
            SoftInputMode = mode;
        }
    }

    public class View : Java.Lang.Object
    {
        private static readonly IBinder windowToken = new Binder();
        private int left, top;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public IBinder WindowToken => windowToken;
        public bool LongClickable { get; set; }
        /// <summary>
        /// Starts true for every view here. On Android only a ViewGroup starts with this set, and a
        /// plain View starts false.
        /// </summary>
        public bool WillNotDraw { get; private set; } = true;
        public bool IsFocused { get; private set; }
        public Color BackgroundColor { get; private set; }
        public int PaddingLeft { get; private set; }
        public ViewGroup Parent { get; internal set; }

        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
            {
                return (size & 0x3FFFFFFF) | (int)mode;
            }

            internal static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;

            internal static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
        }

        /// <summary>
        /// Places the view in its parent; listeners hear of it.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            left = l;
            top = t;
            Width = r - l;
            Height = b - t;
            LayoutChange?.Invoke(this, new LayoutChangeEventArgs());
        }

        public void GetLocationOnScreen(int[] location)
        {
            location[0] = left;
            location[1] = top;
            if (Parent != null)
            {
                int[] parentLocation = new int[2];
                Parent.GetLocationOnScreen(parentLocation);
                location[0] += parentLocation[0];
                location[1] += parentLocation[1];
            }
        }

        public bool RequestFocus()
        {
            // Always granted, and only marked on this view. Android grants focus only to a
            // focusable view and clears it from the view that held it before.
            IsFocused = true;
            return true;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            // Only the left padding is kept. Top, right and bottom are ignored, whereas Android
            // stores all four sides.
            PaddingLeft = left;
        }

        public virtual void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
        }

        public void SetWillNotDraw(bool willNotDraw)
        {
            WillNotDraw = willNotDraw;
        }

        public void GetDrawingRect(Rect outRect)
        {
            outRect.Set(0, 0, Width, Height);
        }

        public virtual void Draw(Canvas canvas)
        {
            // Only OnDraw runs. The background colour is not painted and a ViewGroup's children
            // are not drawn, unlike Android's Draw.
            OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        /// <summary>
        /// A touch on the view: the Touch listeners get it, or else OnTouchEvent.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                // A listener that sets Handled to false makes this return false without calling
                // OnTouchEvent. Android would go on to OnTouchEvent in that case.
                return args.Handled;
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public void AddView(View child)
        {
            children.Add(child);
            child.Parent = this;
        }

        public View GetChildAt(int index)
        {
            // A negative index throws here. Android's GetChildAt returns null for any index out of
            // range.
            return index < children.Count ? children[index] : null;
        }

        /// <summary>
        /// The group looks at each touch first, and keeps it when this returns true.
        /// </summary>
        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (!OnInterceptTouchEvent(e))
            {
                int[] location = new int[2];
                // Every event is hit-tested again from its raw position, the last-added child
                // first, and OnInterceptTouchEvent is asked each time. Android instead sends the
                // rest of a gesture to the child that took its Down event.
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    View child = children[i];
                    child.GetLocationOnScreen(location);
                    if (e.RawX >= location[0] && e.RawX < location[0] + child.Width && e.RawY >= location[1] && e.RawY < location[1] + child.Height
                        && child.DispatchTouchEvent(e))
                        return true;
                }
            }
            return base.DispatchTouchEvent(e);
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    /// <summary>
    /// The device has no soft keyboard on screen, so there is none to hide.
    /// </summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            return false;
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 0x1,
        ClassNumber = 0x2,
        NumberFlagSigned = 0x1000,
        NumberFlagDecimal = 0x2000
    }

    public static class TextUtils
    {
        public enum TruncateAt
        {
            End
        }
    }
}

namespace Android.Text.Format
{
    public static class DateFormat
    {
        /// <summary>
        /// The device's clock format follows its locale.
        /// </summary>
        public static bool Is24HourFormat(Context context)
        {
            return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H");
        }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public enum BufferType
        {
            Normal
        }

        private float textSize = 14f;

        public TextView(Context context) : base(context)
        {
        }

        public Typeface Typeface { get; set; }
        public string Text { get; set; } = "";
        public TextUtils.TruncateAt? Ellipsize { get; set; }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public Color CurrentTextColor { get; private set; } = Color.Black;
        public int MaxLines { get; private set; } = int.MaxValue;
        public bool SelectAllOnFocus { get; private set; }
        public bool TextIsSelectable { get; private set; }

        public void SetText(string text, BufferType type)
        {
            Text = text ?? "";
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            textSize = size;
        }

        public void SetTextColor(Color color)
        {
            CurrentTextColor = color;
        }

        public void SetSingleLine(bool singleLine)
        {
            MaxLines = singleLine ? 1 : int.MaxValue;
        }

        public void SetMaxLines(int maxLines)
        {
            MaxLines = maxLines;
        }

        public void SetSelectAllOnFocus(bool selectAllOnFocus)
        {
            SelectAllOnFocus = selectAllOnFocus;
        }

        public void SetTextIsSelectable(bool selectable)
        {
            TextIsSelectable = selectable;
        }

        /// <summary>
        /// The text's own size, within the width and height the parent allows.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Padding is not added to the measured size, unlike Android's TextView.
            var paint = new Paint { TextSize = textSize };
            paint.SetTypeface(Typeface);
            string[] lines = Text.Split('\n');
            float width = 0;
            foreach (string line in lines)
                width = Math.Max(width, paint.MeasureText(line));
            int height = (int)Math.Ceiling(paint.FontSpacing * Math.Min(lines.Length, MaxLines));
            SetMeasuredDimension(Fit((int)Math.Ceiling(width), widthMeasureSpec), Fit(height, heightMeasureSpec));
        }

        private static int Fit(int size, int measureSpec)
        {
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.Exactly:
                    return MeasureSpec.GetSize(measureSpec);
                case MeasureSpecMode.AtMost:
                    return Math.Min(size, MeasureSpec.GetSize(measureSpec));
                default:
                    return size;
            }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool isChecked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }
    }
}
