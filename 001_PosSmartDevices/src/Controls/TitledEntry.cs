/*
 * A Xamarin.Forms composite control that shows a small title label above a framed text entry, with
 * optional clear and search icons to the right of the entry. The constructor builds a two-row
 * grid: the label goes in row 0, and row 1 holds a frame around an inner three-column grid
 * containing the entry, an overlay, the clear icon and the select icon. Changes to the bindable
 * properties are copied into the child views from OnPropertyChanged. Typing in the entry writes
 * back into Value and re-evaluates the clear icon. Taps on the icons raise OnSelect and OnClean.
 */
using PosSmartDevices;
using System;
using Xamarin.Forms;
namespace PosSmartDevices.Controls
{
   internal class TitledEntry : Grid
   {
      #region Properties
      /// <summary>
      /// WithSelecter defaults to false, so the select column starts at zero width, and so does the
      /// clear column, because its width also requires WithSelecter.
      /// </summary>
      public static readonly BindableProperty WithSelecterProperty = BindableProperty.Create<TitledEntry, bool>(p => p.WithSelecter, false);
      public static readonly BindableProperty IsWritableProperty = BindableProperty.Create<TitledEntry, bool>(p => p.IsWritable, true);
      public bool IsWritable
      {
         get { return (bool)GetValue(IsWritableProperty); }
         set { SetValue(IsWritableProperty, value); }
      }
      public bool WithSelecter
      {
         get { return (bool)GetValue(WithSelecterProperty); }
         set { SetValue(WithSelecterProperty, value); }
      }
      public static readonly BindableProperty TitleColorProperty = BindableProperty.Create<TitledEntry, Color>(p => p.TitleColor, Xamarin.Forms.Color.Gray);
      public static readonly BindableProperty TitleProperty = BindableProperty.Create<TitledEntry, string>(p => p.Title, "");
      /// <summary>
      /// The default binding mode is TwoWay, so text typed into the entry reaches a bound source
      /// without the binding naming a mode.
      /// </summary>
      public static readonly BindableProperty ValueProperty = BindableProperty.Create<TitledEntry, string>(p => p.Value, "", BindingMode.TwoWay);
      public Xamarin.Forms.Color TitleColor
      {
         get { return (Xamarin.Forms.Color)GetValue(TitleColorProperty); }
         set { SetValue(TitleColorProperty, value); }
      }
      public string Title
      {
         get { return (string)GetValue(TitleProperty); }
         set { SetValue(TitleProperty, value); }
      }
      public string Value
      {
         get { return (string)GetValue(ValueProperty); }
         set { SetValue(ValueProperty, value); }
      }
      #endregion
      #region Events
      /// <summary>
      /// Both events start with an empty delegate, so invoking them with no subscribers does
      /// nothing.
      /// </summary>
      public event Action OnSelect = () => { };

      public event Action OnClean = () => { };
      #endregion
      #region Components
      private Label _Title;
      private Entry _Value;
      private Grid _ValueLayout;
      private Frame _Frame;
      private FancyImage _Selecter;
      private FancyImage _Cleaner;
      private BoxView _EnableView;
      #endregion
      /// <summary>
      /// The Init methods read Title, TitleColor and Value while those still hold their defaults,
      /// and later changes arrive through OnPropertyChanged. SetElements must run last because it
      /// adds _Title and _Frame, which the two Init methods create.
      /// </summary>
      public TitledEntry()
      {
         VerticalOptions = LayoutOptions.FillAndExpand;
         HorizontalOptions = LayoutOptions.FillAndExpand;
         BackgroundColor = Xamarin.Forms.Color.Transparent;
         this.RowSpacing = 0;
         DefineRows();
         DefineColumns();
         this.InitTitlePart();
         this.InitValuePart();
         this.SetElements();
      }
      #region Init Methods
      private void DefineRows()
      {
         // Row 0 is a fixed 20 units for the title and row 1 is a fixed 40 units for the framed
         // entry.
         RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
         RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
      }
      private void DefineColumns()
      {
         ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
      }
      private void InitTitlePart()
      {
         _Title = new Label
         {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,

            VerticalTextAlignment = TextAlignment.Center,
            FontFamily = Utilities.ApplicationResourceDictionary.DefaultFont,
            FontSize = Utilities.ApplicationResourceDictionary.SmallFontSize,
            BackgroundColor = Xamarin.Forms.Color.Transparent,
            TextColor = TitleColor,
            Text = Title,
         };
      }
      private void InitValuePart()
      {
         _ValueLayout = new Grid
         {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Xamarin.Forms.Color.Transparent,
            ColumnSpacing = 3
         };
         _ValueLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
         // Column 1 holds the clear icon. It is 35 wide only when WithSelecter is true and Value
         // is non-empty; otherwise it is 0. At construction Value is still "", so it starts at 0.
         _ValueLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = (WithSelecter && (Value != string.Empty) ? 35 : 0) });
         // Column 2 holds the select icon and is 35 wide exactly when WithSelecter is true.
         _ValueLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = (WithSelecter ? 35 : 0) });
         this.PrepareEntry();
         this.PrepareEnableDisableView();
         this.PrepareSelecter();
         this.SetValuePartElements();
         this.SetValuePartInFrame();
      }

      private void PrepareEntry()
      {
         _Value = new Entry
         {
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HorizontalTextAlignment = TextAlignment.Start,
            FontFamily = Utilities.ApplicationResourceDictionary.DefaultFont,
            FontSize = Utilities.ApplicationResourceDictionary.SmallFontSize,
            Margin = new Xamarin.Forms.Thickness(1, 4, 1, 0),
            BackgroundColor = Utilities.ApplicationResourceDictionary.EntryBackgroundColor,
            TextColor = Xamarin.Forms.Color.Black,
            Text = Value,
         };
         _Value.TextChanged += _Value_TextChanged;
      }

      /// <summary>
      /// Setting Value runs OnPropertyChanged, which writes the same string back into the entry.
      /// The refresh comes afterwards because it reads the updated Value.
      /// </summary>
      private void _Value_TextChanged(object sender, TextChangedEventArgs e)
      {
         this.Value = _Value.Text;
         RefreshCleanerVisiblityState();
      }

      private void PrepareEnableDisableView()
      {
         // The overlay is added after the entry into the same cell, so it is drawn above it. It is
         // shown only while IsWritable is false.
         _EnableView = new BoxView { VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
         _EnableView.BackgroundColor = Xamarin.Forms.Color.Transparent;
         _EnableView.IsVisible = !IsWritable;
      }

      private void PrepareSelecter()
      {
         _Selecter = new FancyImage
         {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            WidthRequest = 32,
            Margin = new Thickness(0, 3, 4, 2),
            BackgroundColor = Xamarin.Forms.Color.Transparent,
            Source = MarkupExtensions.ImageResourceExtension.GetImageSource("SearchEntry001.png")
         };
         _Selecter.Tapped += Selecter_Tapped;
         _Cleaner = new FancyImage
         {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 32,
            Margin = new Thickness(3, 3, 0, 2),
            BackgroundColor = Xamarin.Forms.Color.Transparent,
            Source = MarkupExtensions.ImageResourceExtension.GetImageSource("ClearTextIcon.png")
         };
         _Cleaner.Tapped += Cleaner_Tapped;
         // Visibility depends on Value alone, while the column width also depends on WithSelecter.
         // With WithSelecter false and Value "abc", the icon is visible but its column has zero
         // width.
         _Cleaner.IsVisible = (Value != string.Empty);
      }

      private void SetValuePartElements()
      {
         // Each child goes in row 0: the entry and overlay share column 0, the clear icon takes
         // column 1, and the select icon takes column 2.
         _ValueLayout.Children.Add(_Value, 0, 0);
         _ValueLayout.Children.Add(_EnableView, 0, 0);
         _ValueLayout.Children.Add(_Cleaner, 1, 0);
         _ValueLayout.Children.Add(_Selecter, 2, 0);
      }

      private void SetValuePartInFrame()
      {
         _Frame = new Frame
         {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Utilities.ApplicationResourceDictionary.EntryBackgroundColor,
            BorderColor = Xamarin.Forms.Color.Transparent,
            HasShadow = false,
            Padding = 0,
            CornerRadius = 1,
            Content = _ValueLayout
         };
      }

      private void SetElements()
      {
         this.Children.Add(_Title, 0, 0);
         this.Children.Add(_Frame, 0, 1);
      }
      #endregion
      #region Event Methods

      /// <summary>
      /// Each branch mirrors one bindable property into its child view. Properties without a branch
      /// here, such as TitleColor changes, would otherwise never reach the label.
      /// </summary>
      protected override void OnPropertyChanged(string propertyName)
      {
         base.OnPropertyChanged(propertyName);
         if (propertyName == TitleColorProperty.PropertyName)
         {
            _Title.TextColor = TitleColor;
         }
         if (propertyName == IsWritableProperty.PropertyName)
         {
            _EnableView.IsVisible = !IsWritable;
         }
         if (propertyName == WithSelecterProperty.PropertyName)
         {
            RefreshCleanerVisiblityState();
            // The whole ColumnDefinition at index 2 is replaced rather than having its Width
            // edited. The refresh on the line above recomputes column 1 the same way, because its
            // width also depends on WithSelecter.
            _ValueLayout.ColumnDefinitions[2] = (new ColumnDefinition() { Width = (WithSelecter ? 35 : 0) });
         }
         if (propertyName == TitleProperty.PropertyName)
         {
            _Title.Text = Title;
         }
         if (propertyName == ValueProperty.PropertyName)
         {
            _Value.Text = Value;
         }
      }
      #endregion

      private void Selecter_Tapped(object arg1, EventArgs arg2)
      {
         OnSelect?.Invoke();
      }
      private void RefreshCleanerVisiblityState()
      {
         // This is the same rule used at construction. For example, WithSelecter true with Value
         // "x" gives 35, and with Value "" it gives 0 and hides the icon.
         _ValueLayout.ColumnDefinitions[1] = (new ColumnDefinition() { Width = (WithSelecter && (Value != string.Empty) ? 35 : 0) });
         _Cleaner.IsVisible = (Value != string.Empty);
      }

      private void Cleaner_Tapped(object arg1, EventArgs arg2)
      {
         // Clearing the entry's text fires _Value_TextChanged when the text was non-empty, so
         // Value is emptied and the clear icon is hidden before OnClean is raised.
         _Value.Text = string.Empty;
         OnClean?.Invoke();
      }
   }
}
