using System;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.CustomControls
{
    /// <summary>
    /// Custom SearchBar control
    /// </summary>
    class CustomSearchBar : Frame
    {
        /// <summary>
        /// Creates a Entry control
        /// </summary>
        private Entry TextEntry;

        /// <summary>
        /// Creates a Button control
        /// </summary>
        private Button SearchButton;

        /// <summary>
        /// Defines a StackLayout control
        /// </summary>
        private StackLayout ControlStackLayout;

        /// <summary>
        /// Defines the ControlGrid
        /// </summary>
        private Grid ControlGrid;

        /// <summary>
        /// Defines the TextProperty
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create<CustomSearchBar, string>(p => p.Text, string.Empty);

        /// <summary>
        /// Gets or sets the Text
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Defines the FontSizeProperty
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create<CustomSearchBar, double>(p => p.FontSize, 10);

        /// <summary>
        /// Gets or sets the FontSize
        /// </summary>
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        /// <summary>
        /// Defines the ImageProperty
        /// </summary>
        public static readonly BindableProperty ImageProperty = BindableProperty.Create<CustomSearchBar, string>(p => p.Image, "SearchIcons.png");

        /// <summary>
        /// Gets or sets the Image
        /// </summary>
        public string Image
        {
            get => (string)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        /// <summary>
        /// Defines the PlaceholderProperty
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create<CustomSearchBar, string>(p => p.Placeholder, String.Empty);

        /// <summary>
        /// Gets or sets the Placeholder
        /// </summary>
        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        /// <summary>
        /// Defines the PlaceholderColorProperty
        /// </summary>
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create<CustomSearchBar, Color>(p => p.PlaceholderColor, Color.Black);

        /// <summary>
        /// Gets or sets the PlaceholderColor
        /// </summary>
        public Color PlaceholderColor
        {
            get => (Color)GetValue(PlaceholderColorProperty);
            set => SetValue(PlaceholderColorProperty, value);
        }

        /// <summary>
        /// Defines the TextColorProperty
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create<CustomSearchBar, Color>(p => p.TextColor, Color.Black);

        /// <summary>
        /// Gets or sets the TextColor
        /// </summary>
        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>
        /// Defines the BorderThicknessProperty
        /// </summary>
        public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create<CustomSearchBar, Thickness>(p => p.BorderThickness, new Thickness(0, 0, 0, 0));

        /// <summary>
        /// Gets or sets the BorderThickness
        /// </summary>
        public Thickness BorderThickness
        {
            get => (Thickness)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        /// <summary>
        /// Defines the BorderThicknessColorProperty
        /// </summary>
        public static readonly BindableProperty BorderThicknessColorProperty = BindableProperty.Create<CustomSearchBar, Color>(p => p.BorderThicknessColor, Color.LightGray);

        /// <summary>
        /// Gets or sets the BorderThicknessColor
        /// </summary>
        public Color BorderThicknessColor
        {
            get => (Color)GetValue(BorderThicknessColorProperty);
            set => SetValue(BorderThicknessColorProperty, value);
        }

        /// <summary>
        /// Defines the InnerBackgroundColorProperty
        /// </summary>
        public static readonly BindableProperty InnerBackgroundColorProperty = BindableProperty.Create<CustomSearchBar, Color>(p => p.InnerBackgroundColor, Color.White);

        /// <summary>
        /// Gets or sets the InnerBackgroundColor
        /// </summary>
        public Color InnerBackgroundColor
        {
            get => (Color)GetValue(InnerBackgroundColorProperty);
            set => SetValue(InnerBackgroundColorProperty, value);
        }

        /// <summary>
        /// Defines the SearchTextWidthSizeProperty
        /// </summary>
        public static readonly BindableProperty SearchTextWidthSizeProperty =
                BindableProperty.Create<CustomSearchBar, double>(p => p.SearchTextWidthSize, 2.45);

        /// <summary>
        /// Gets or sets the SearchTextWidthSize
        /// </summary>
        public double SearchTextWidthSize
        {
            get => (double)GetValue(SearchTextWidthSizeProperty);
            set => SetValue(SearchTextWidthSizeProperty, value);
        }

        /// <summary>
        /// Defines the SearchIconWidthSizeProperty
        /// </summary>
        public static readonly BindableProperty SearchIconWidthSizeProperty =
                BindableProperty.Create<CustomSearchBar, double>(p => p.SearchIconWidthSize, 0.55);

        /// <summary>
        /// Gets or sets the SearchIconWidthSize
        /// </summary>
        public double SearchIconWidthSize
        {
            get => (double)GetValue(SearchIconWidthSizeProperty);
            set => SetValue(SearchIconWidthSizeProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether IsTapped
        /// </summary>
        public bool IsTapped { get; private set; }

        /// <summary>
        /// Defines the OnClicked
        /// </summary>
        public event EventHandler OnClicked;

        /// <summary>
        /// The SearchButtonClicked
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void SearchButtonClicked(object sender, EventArgs e)
        {
            // The sender passed on is the inner Button, not this search bar.
            this.OnClicked?.Invoke(sender, e);
        }

        /// <summary>
        /// Defines the OnTextChanged
        /// </summary>
        public event EventHandler OnTextChanged;

        /// <summary>
        /// The TextEntryTextChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void TextEntryTextChanged(object sender, EventArgs e)
        {
            // This copies the typed text into Text, and that change echoes back to TextEntry.Text
            // in OnPropertyChanged. The loop stops there because the value is the same.
            this.Text = this.TextEntry.Text;
            // The sender passed on is the inner Entry, not this control, and e is the entry's
            // TextChangedEventArgs.
            this.OnTextChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomSearchBar"/> class.
        /// </summary>
        public CustomSearchBar()
        {
            // The order matters. The entry and the button must exist before InitControlGrid places
            // them in the grid, and InitMainLayout must run first because the grid is added to
            // ControlStackLayout.
            this.InitMainLayout();
            // Each Init method reads the bindable properties as they stand during construction, so
            // it gets their defaults. Values assigned later reach the inner controls only through
            // OnPropertyChanged.
            this.InitTextEntry();
            this.InitSearchButton();
            this.InitControlGrid();

            this.CornerRadius = 4;
            this.Padding = 0;
            this.HasShadow = false;

            // The Frame shows the stack layout, the stack layout holds the grid, and the grid
            // holds the entry and the button.
            this.Content = this.ControlStackLayout;
        }

        /// <summary>
        /// The InitMainLayout
        /// </summary>
        private void InitMainLayout()
        {
            // The stack's padding equals BorderThickness, so its background shows as a ring of
            // that width around the grid. The Frame's BorderColor gets the same colour, so the
            // frame edge and that ring match.
            this.ControlStackLayout = new StackLayout
            {
                Padding = this.BorderThickness,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = this.BorderColor = BorderThicknessColor
            };

            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
        }

        /// <summary>
        /// The InitTextEntry
        /// </summary>
        private void InitTextEntry()
        {
            this.TextEntry = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = this.Text,
                TextColor = TextColor,
                Placeholder = this.Placeholder,
                PlaceholderColor = this.PlaceholderColor
            };

            this.TextEntry.TextChanged += this.TextEntryTextChanged;
            this.TextEntry.Focused += this.TextEntryOnFocused;
            this.TextEntry.Unfocused += this.TextEntryOnUnfocused;
        }

        /// <summary>
        /// The TextEntryOnUnfocused
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="FocusEventArgs"/></param>
        private void TextEntryOnUnfocused(object sender, FocusEventArgs e)
        {
            this.IsTapped = false;
        }

        /// <summary>
        /// The TextEntryOnFocused
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="FocusEventArgs"/></param>
        private void TextEntryOnFocused(object sender, FocusEventArgs e)
        {
            // IsTapped is true only while the entry has focus.
            this.IsTapped = true;
        }

        /// <summary>
        /// The InitSearchButton
        /// </summary>
        public void InitSearchButton()
        {
            this.SearchButton = new Button
            {
                BorderWidth = 0,
                Margin = new Thickness(0, 6, 3, 6),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                BorderColor = Color.LightGray
            };

            this.SearchButton.Clicked += this.SearchButtonClicked;
            // The string is turned into a FileImageSource through the implicit conversion. The
            // default image name is used here because Image has not been assigned yet.
            this.SearchButton.Image = (FileImageSource)this.Image;
        }

        /// <summary>
        /// The InitControlGrid
        /// </summary>
        private void InitControlGrid()
        {
            // The negative vertical padding of 5 on top and bottom lets the entry and button reach
            // past the grid's own bounds.
            this.ControlGrid = new Grid
            {
                Padding = new Thickness(0, -5, 0, -5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = this.InnerBackgroundColor
            };

            // These are star widths, so only their ratio counts. With the defaults 2.45 and 0.55
            // (sum 3.0), the entry gets about 82% of the row and the button about 18%.
            this.ControlGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(this.SearchTextWidthSize, GridUnitType.Star) });
            this.ControlGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(this.SearchIconWidthSize, GridUnitType.Star) });

            // Column 0 holds the entry and column 1 holds the button. OnPropertyChanged replaces
            // the column definitions by these indexes.
            this.ControlGrid.Children.Add(this.TextEntry, 0, 0);
            this.ControlGrid.Children.Add(this.SearchButton, 1, 0);

            this.ControlStackLayout.Children.Add(this.ControlGrid);
        }

        /// <summary>
        /// The OnPropertyChanged
        /// </summary>
        /// <param name="propertyName">The propertyName<see cref="string"/></param>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Each branch pushes one outer property down to the inner control that shows it. The
            // checks are independent, and at most one name matches per call.
            if (propertyName == TextProperty.PropertyName)
            {
                this.TextEntry.Text = Text;
            }
            if (propertyName == ImageProperty.PropertyName)
            {
                this.SearchButton.Image = (FileImageSource)Image;
            }
            if (propertyName == PlaceholderProperty.PropertyName)
            {
                this.TextEntry.Placeholder = Placeholder;
            }
            if (propertyName == PlaceholderColorProperty.PropertyName)
            {
                this.TextEntry.PlaceholderColor = PlaceholderColor;
            }
            if (propertyName == TextColorProperty.PropertyName)
            {
                this.TextEntry.TextColor = TextColor;
            }
            if (propertyName == BorderThicknessColorProperty.PropertyName)
            {
                // The frame border and the stack background stay the same colour, as they were set
                // in InitMainLayout.
                this.BorderColor = this.ControlStackLayout.BackgroundColor = this.BorderThicknessColor;
            }
            if (propertyName == InnerBackgroundColorProperty.PropertyName)
            {
                this.ControlGrid.BackgroundColor = InnerBackgroundColor;
            }
            if (propertyName == BorderThicknessProperty.PropertyName)
            {
                this.ControlStackLayout.Padding = BorderThickness;
            }
            if (propertyName == FontSizeProperty.PropertyName)
            {
                this.TextEntry.FontSize = FontSize;
            }
            if (propertyName == SearchTextWidthSizeProperty.PropertyName)
            {
                // Writing a new definition into index 0 replaces the entry column's width and
                // leaves the button column unchanged.
                this.ControlGrid.ColumnDefinitions[0] = new ColumnDefinition { Width = new GridLength(SearchTextWidthSize, GridUnitType.Star) };
            }
            if (propertyName == SearchIconWidthSizeProperty.PropertyName)
            {
                // Writing a new definition into index 1 replaces the button column's width and
                // leaves the entry column unchanged.
                this.ControlGrid.ColumnDefinitions[1] = new ColumnDefinition { Width = new GridLength(SearchIconWidthSize, GridUnitType.Star) };
            }
        }
    }
}
