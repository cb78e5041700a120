/*
 * Wraps a label and a text entry, both defined in the XAML markup, in one Grid control whose
 * bindable properties are copied onto those two children in OnPropertyChanged. Typing flows the
 * other way: OnEntryTextChanged writes the entry's new text into EntryText, which is how a two-way
 * binding carries user input out. On UWP with a numeric keyboard, that handler rejects text
 * failing IsNumeric. The constructor gives both font sizes a platform-dependent starting value.
 */
using PosSmartDevices.Extenstions;
using PosSmartDevices.Utilities;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditText : Grid
	{
		/// <summary>
		/// Every property here defaults to two-way binding. Of these, only EntryText is written by
		/// the control itself, from typing; the font sizes are written once by the constructor.
		/// </summary>
		public static readonly BindableProperty LabelTextProperty =
		   BindableProperty.Create(
		       propertyName: "LabelText",
		       returnType: typeof(string),
		       declaringType: typeof(EditText),
		       defaultValue: default(string),
		       defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty LabelWidthProperty =
		   BindableProperty.Create(
		       propertyName: "LabelWidth",
		       returnType: typeof(double),
		       declaringType: typeof(EditText),
		       defaultValue: default(double),
		       defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty EntryWidthProperty =
		   BindableProperty.Create(
		       propertyName: "EntryWidth",
		       returnType: typeof(double),
		       declaringType: typeof(EditText),
		       defaultValue: default(double),
		       defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty EntryPlaceholderProperty =
		   BindableProperty.Create(
		       propertyName: "EntryPlaceholder",
		       returnType: typeof(string),
		       declaringType: typeof(EditText),
		       defaultValue: default(string),
		       defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty EntryTextProperty =
		   BindableProperty.Create(
		       propertyName: "EntryText",
		       returnType: typeof(string),
		       declaringType: typeof(EditText),
		       defaultValue: default(string),
		       defaultBindingMode: BindingMode.TwoWay);
		public static readonly BindableProperty EntryKeyboardProperty =
		   BindableProperty.Create(
		       propertyName: "EntryKeyboard",
		       returnType: typeof(Keyboard),
		       declaringType: typeof(EditText),
		       defaultValue: default(Keyboard),
		       defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty EntryFontSizeProperty =
		   BindableProperty.Create(
		       propertyName: "EntryFontSize",
		       returnType: typeof(double),
		       declaringType: typeof(EditText),
		       defaultValue: default(double),
		       defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty EntryFontColorProperty =
		   BindableProperty.Create(
		       propertyName: "EntryFontColor",
		       returnType: typeof(Color),
		       declaringType: typeof(EditText),
		       defaultValue: default(Color),
		       defaultBindingMode: BindingMode.TwoWay);

		/// <summary>
		/// Unlike the others this one defaults to true and has a change callback, so changing it
		/// disables the whole Grid as well as the entry.
		/// </summary>
		public static readonly BindableProperty EntryIsEnableProperty =
		   BindableProperty.Create(
		       propertyName: "EntryIsEnable",
		       returnType: typeof(bool),
		       declaringType: typeof(EditText),
		       defaultValue: true,
		       defaultBindingMode: default, propertyChanged: (bindable, oldValue, newValue) => OnIsEnablePropertyChanged(bindable, (bool)oldValue, (bool)newValue));

		public static readonly BindableProperty EntryBackgroundColorProperty =
		   BindableProperty.Create(
		       propertyName: "EntryBackgroundColor",
		       returnType: typeof(Color),
		       declaringType: typeof(EditText),
		       defaultValue: default(Color),
		       defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty LabelFontSizeProperty =
		   BindableProperty.Create(
		       propertyName: "LabelFontSize",
		       returnType: typeof(double),
		       declaringType: typeof(EditText),
		       defaultValue: default(double),
		       defaultBindingMode: BindingMode.TwoWay);

		/// <summary>
		/// Stored as a delegate-valued property rather than an event so it can be bound or set from
		/// XAML. Its default is null, which leaves the entry without a Completed handler.
		/// </summary>
		public static readonly BindableProperty EntryCompletedProperty =
		  BindableProperty.Create(
		      propertyName: "EntryCompleted",
		      returnType: typeof(EventHandler),
		      declaringType: typeof(EditText),
		      defaultValue: default(EventHandler),
		      defaultBindingMode: BindingMode.TwoWay);


		public string LabelText
		{
			get { return (string)GetValue(LabelTextProperty); }
			set { SetValue(LabelTextProperty, value); }
		}

		public double LabelWidth
		{
			get { return (double)GetValue(LabelWidthProperty); }
			set { SetValue(LabelWidthProperty, value); }
		}

		public double EntryWidth
		{
			get { return (double)GetValue(EntryWidthProperty); }
			set { SetValue(EntryWidthProperty, value); }
		}

		public string EntryPlaceholder
		{
			get { return (string)GetValue(EntryPlaceholderProperty); }
			set { SetValue(EntryPlaceholderProperty, value); }
		}

		public string EntryText
		{
			get { return (string)GetValue(EntryTextProperty); }
			set { SetValue(EntryTextProperty, value); }
		}

		public Keyboard EntryKeyboard
		{
			get { return (Keyboard)GetValue(EntryKeyboardProperty); }
			set { SetValue(EntryKeyboardProperty, value); }
		}
		public double EntryFontSize
		{
			get { return (double)GetValue(EntryFontSizeProperty); }
			set { SetValue(EntryFontSizeProperty, value); }
		}
		public Color EntryFontColor
		{
			get { return (Color)GetValue(EntryFontColorProperty); }
			set { SetValue(EntryFontColorProperty, value); }
		}

		public bool EntryIsEnable
		{
			get { return (bool)GetValue(EntryIsEnableProperty); }
			set { SetValue(EntryIsEnableProperty, value); }
		}

		public Color EntryBackgroundColor
		{
			get { return (Color)GetValue(EntryBackgroundColorProperty); }
			set { SetValue(EntryBackgroundColorProperty, value); }
		}
		public double LabelFontSize
		{
			get { return (double)GetValue(LabelFontSizeProperty); }
			set { SetValue(LabelFontSizeProperty, value); }
		}
		public EventHandler EntryCompleted
		{
			get { return (EventHandler)GetValue(EntryCompletedProperty); }
			set { SetValue(EntryCompletedProperty, value); }
		}

		/// <summary>
		/// Runs per edit of the entry's text and pushes the accepted value into EntryText.
		/// </summary>
		public void OnEntryTextChanged(object sender, TextChangedEventArgs e)
		{
			// The numeric check is limited to UWP with a numeric keyboard; on other platforms any
			// text is accepted as typed.
			if (Device.RuntimePlatform == "UWP" && EntryKeyboard == Keyboard.Numeric)
			{
				if (e != null && e.NewTextValue != null)
			    {
					if (!e.NewTextValue.IsNumeric())
					{
						// Restoring the old text raises TextChanged again with that old value,
						// which passes the check and is then written to EntryText. For example,
						// typing "12a" after "12" ends with both the entry and EntryText holding
						// "12".
						entry.Text = e.OldTextValue;
						return;
					}
				}
			}
			// Setting EntryText calls OnPropertyChanged, which writes the same string back into
			// entry.Text. Because the value is unchanged, the round trip raises no further change.
			EntryText = e.NewTextValue;
		}

		/// <summary>
		/// Each property setter ends up here because BindableObject reports changes by name.
		/// Default values never raise a change, so a child keeps its XAML value until the matching
		/// property is actually set.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == LabelTextProperty.PropertyName)
			{
				label.Text = LabelText;
			}
			if (propertyName == LabelWidthProperty.PropertyName)
			{
				label.WidthRequest = LabelWidth;
			}
			if (propertyName == EntryWidthProperty.PropertyName)
			{
				entry.WidthRequest = EntryWidth;
			}
			if (propertyName == EntryPlaceholderProperty.PropertyName)
			{
				entry.Placeholder = EntryPlaceholder;
			}
			if (propertyName == EntryTextProperty.PropertyName)
			{
				entry.Text = EntryText;
			}
			if (propertyName == EntryFontSizeProperty.PropertyName)
			{
				entry.FontSize = EntryFontSize;
			}
			if (propertyName == EntryFontColorProperty.PropertyName)
			{
				entry.TextColor = EntryFontColor;
			}
			// This applies the flag to the entry alone. OnIsEnablePropertyChanged separately
			// applies it to the whole control.
			if (propertyName == EntryIsEnableProperty.PropertyName)
			{
				entry.IsEnabled = EntryIsEnable;
			}
			if (propertyName == EntryKeyboardProperty.PropertyName)
			{
				entry.Keyboard = EntryKeyboard;
			}
			if (propertyName == EntryBackgroundColorProperty.PropertyName)
			{
				entry.BackgroundColor = EntryBackgroundColor;
			}
			if (propertyName == LabelFontSizeProperty.PropertyName)
			{
				label.FontSize = LabelFontSize;
			}
			if (propertyName == EntryCompletedProperty.PropertyName)
			{
				// Each assignment removes the previous handler and adds the current one.
				entry.Completed -= attachedEntryCompleted;
				attachedEntryCompleted = EntryCompleted;
				entry.Completed += attachedEntryCompleted;
			}
		}
		/// <summary>
		/// Remembers which delegate is currently subscribed to entry.Completed so the next
		/// assignment can unsubscribe it. It starts null, and removing null leaves the event
		/// untouched; setting EntryCompleted to null therefore just detaches the old handler.
		/// </summary>
		private EventHandler attachedEntryCompleted;
		public EditText()
		{
			// Must come first, because the assignments below call OnPropertyChanged, and that
			// method dereferences label and entry, which InitializeComponent creates.
			InitializeComponent();
			// The chained assignment gives both sizes the same value, medium off UWP and large on
			// UWP. Each assignment passes through OnPropertyChanged, which copies the size onto
			// the entry and the label.
			EntryFontSize= LabelFontSize =Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.LargeFontSize;

		}
		/// <summary>
		/// Change callback for EntryIsEnable. It sets IsEnabled on the control itself, so the label
		/// is disabled along with the entry. A bindable that is not an EditText is ignored.
		/// </summary>
		static void OnIsEnablePropertyChanged(BindableObject bindable, bool oldvalue, bool newvalue)
		{
			var editText = bindable as EditText;
			if (editText == null)
				return;

			editText.IsEnabled = newvalue;
		}
	}

}
