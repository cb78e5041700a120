/*
 * Builds the content of one grid cell in code: an image above a caption label, both added to the
 * layout declared in XAML. Every visual property is bound by path name, so the cell shows nothing
 * until GridView sets its binding context to one of GridViewModel.Cells.
 */
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.GridViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CellView : ContentView
    {
        public CellView()
        {
            InitializeComponent();

            Image temp = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = this.Width,
                HeightRequest = this.Height / 3 * 2,   //Image height   should be equal to 2/3 from  card height
                InputTransparent = false
            };
            temp.SetBinding(Image.SourceProperty, "BackgroundImage");
            temp.SetBinding(Image.BackgroundColorProperty, "BackgroundColor");
            temp.SetBinding(Image.IsVisibleProperty, "IsImageVisible");

            layout.Children.Add(temp);

            // The caption ignores input so taps reach the views beneath it, unlike the image, and
            // long names are cut at the end rather than wrapped.
            Label label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                InputTransparent =  true,
                LineBreakMode = LineBreakMode.TailTruncation

            };
            label.SetBinding(Label.TextProperty, "LocalizedName");
            // Image and label bind the same BackgroundColor path, so the caption's background
            // matches the image.
            label.SetBinding(Label.BackgroundColorProperty, "BackgroundColor");
            label.SetBinding(View.VerticalOptionsProperty, "VerticalTextOptions");
            label.SetBinding(Label.FontSizeProperty, "FontSize");
            layout.Children.Add(label);
        }
    }
}
