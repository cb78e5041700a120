// Stand-in for FFImageLoading's CachedImage: a Xamarin.Forms Image that shows its Source. Caching,
// downsampling and the transformations only change how the image is drawn, so they are kept as
// settings.
using System.Collections.Generic;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public bool DownsampleToViewSize { get; set; }

        public double DownsampleWidth { get; set; }

        public CacheType CacheType { get; set; }

        public bool BitmapOptimizations { get; set; }

        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }
}
