/*
 * Header row of an expandable special-offer item: it shows the offer type, the offer name and an
 * arrow image, and hosts the bound Content inside a details ContentView. Tapping the arrow toggles
 * Expand, which swaps the arrow image and either shows the details at a fixed height or collapses
 * them to zero. OnPropertyChanged pushes the bindable text, image and content values into the
 * XAML-declared controls.
 */
using PosSmartDevices.MarkupExtensions;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.ExpandableContentView
{
    public partial class ExpandableHeaderGrid : Grid
    {
        /// <summary>
        /// Wrapper created in the constructor that holds the bound Content; its visibility and
        /// height drive expanding and collapsing.
        /// </summary>
        private ContentView detailsGrid;
        private bool _expand = false;

        public static readonly BindableProperty TypeOfferTextProperty = BindableProperty.Create(nameof(TypeOfferText),
            typeof(string), typeof(ExpandableHeaderGrid), default(string));

        public static readonly BindableProperty NameOfferTextProperty = BindableProperty.Create(nameof(NameOfferText),
            typeof(string), typeof(ExpandableHeaderGrid), default(string));

        public static readonly BindableProperty ExpandImageSourceProperty = BindableProperty.Create(nameof(ExpandImageSource),
            typeof(ImageSource), typeof(ExpandableHeaderGrid), default(string));

        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content),
            typeof(View), typeof(ExpandableHeaderGrid), default(View));

        public ExpandableHeaderGrid()
        {
            InitializeComponent();

            // The details start hidden with zero height, so the header takes no extra space until
            // it is expanded; the left margin indents them under the header.
            detailsGrid = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                HeightRequest = 0,
                Margin = new Thickness(30, 0, 0, 3)
            };

            // Placed in row 1, column 0 below the header row, spanning four columns.
            Children.Add(detailsGrid, 0, 1);
            SetColumnSpan(detailsGrid, 4);
        }

        public ImageSource ExpandImageSource
        {
            get { return (ImageSource)GetValue(ExpandImageSourceProperty); }
            set { SetValue(ExpandImageSourceProperty, value); }
        }

        public string TypeOfferText
        {
            get { return (string)GetValue(TypeOfferTextProperty); }
            set { SetValue(TypeOfferTextProperty, value); }
        }

        public string NameOfferText
        {
            get { return (string)GetValue(NameOfferTextProperty); }
            set { SetValue(NameOfferTextProperty, value); }
        }

        public View Content
        {
            get { return (ExpandableDetailsGrid)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == NameOfferTextProperty.PropertyName)
            {
                nameOfferLabel.Text = NameOfferText;
            }
            if (propertyName == TypeOfferTextProperty.PropertyName)
            {
                typeOfferLabel.Text = TypeOfferText;
            }
            if (propertyName == ExpandImageSourceProperty.PropertyName)
            {
                expandImage.Source = ExpandImageSource;
            }

            // A newly bound Content is shown only if its own IsVisible is true, so the current
            // Expand value is not applied here.
            if(propertyName == ContentProperty.PropertyName)
            {
                detailsGrid.Content = Content;
                detailsGrid.IsVisible = !(detailsGrid == null || detailsGrid.Content == null) ? Content.IsVisible : false;
            }
        }

        /// <summary>
        /// Flips Expand, and the Expand setter does the visual work.
        /// </summary>
        private void OnShowOfferDetails(object sender, System.EventArgs e)
        {
            var image = (Image)sender;

            if (Expand)
                Expand = false;
            else
                Expand = true;
        }

        /// <summary>
        /// Setting Expand always swaps the arrow image, RightArrow.png when collapsed and
        /// ExpandArrow.png when expanded; visibility and height change only when Content is set.
        /// </summary>
        public bool Expand
        {
            get { return _expand; }
            set
            {
                _expand = value;

                ExpandImageSource = _expand == false ? ImageResourceExtension.GetImageSource("RightArrow.png") : ImageResourceExtension.GetImageSource("ExpandArrow.png");
                if (Content != null)
                {
                    Content.IsVisible = _expand;

                    detailsGrid.IsVisible = _expand;
                    // A fixed height of 70 when expanded; the details do not size themselves to
                    // their content.
                    detailsGrid.HeightRequest = _expand ? 70 : 0;
                }
            }
        }
    }
}
