using Xamarin.Forms;

namespace PosSmartDevices.Views
{
    /// <summary>
    /// A button showing an image beside its text; MaterialsListView gives the image by file name.
    /// </summary>
    public class ImageTextButton : Button
    {
        public static readonly BindableProperty ImageUriProperty = BindableProperty.Create(nameof(ImageUri), typeof(string), typeof(ImageTextButton), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ImageTextButton)bindable).ImageSource = (string)newValue);

        public string ImageUri
        {
            get { return (string)GetValue(ImageUriProperty); }
            set { SetValue(ImageUriProperty, value); }
        }
    }
}
