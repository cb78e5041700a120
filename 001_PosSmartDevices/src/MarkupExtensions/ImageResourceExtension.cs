/*
 * XAML markup extension that turns a short image name into an ImageSource loaded from an embedded
 * resource in this assembly, by prefixing the images resource path. The same lookup is also
 * available statically through GetImageSource.
 */
namespace PosSmartDevices.MarkupExtensions
{
    using PosSmartDevices.Common;
    using System;
    using System.Reflection;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// ContentProperty lets XAML give the image name as the extension's content instead of Source=.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        #region Fields
        static Assembly ExecutingAssembly;
        #endregion

        #region Properties
        public string Source { get; set; }
        #endregion

        #region Methods
        static Assembly GetExecutingAssembly()
        {
            // The assembly is looked up once and stored in a static field; later calls reuse it.
            if (ExecutingAssembly == null)
                ExecutingAssembly = Assembly.GetExecutingAssembly();

            return ExecutingAssembly;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing Source yields null, so the target gets no image.
            if (this.Source == null)
            {
                return null;
            }

            return ImageSource.FromResource(GetImagePath(Source), GetExecutingAssembly());
        }

        private static string ImagesPath = "PosSmartDevices.Images.";
        public static string GetImagePath(string image)
        {
            // "logo.png" becomes "PosSmartDevices.Images.logo.png", which must match the embedded
            // resource's manifest name exactly.
            return $"{ImagesPath}{image}";
        }

        public static ImageSource GetImageSource(string image)
        {
            return ImageSource.FromResource(GetImagePath(image), GetExecutingAssembly());
        }
        #endregion
    }
}
