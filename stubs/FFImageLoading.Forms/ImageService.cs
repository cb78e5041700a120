// Stand-in for FFImageLoading's image service, its configuration and logger. Images are read
// from their source each time they are shown, so there is no memory cache to drop.
using System;

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public Config.Configuration Config { get; private set; } = new Config.Configuration();

        public void Initialize(Config.Configuration configuration)
        {
            Config = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public void InvalidateMemoryCache()
        {
            if (Config.VerboseMemoryCacheLogging)
                Config.Logger?.Debug("Memory cache invalidated");
        }
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public bool VerboseLogging { get; set; }
        public bool VerbosePerformanceLogging { get; set; }
        public bool VerboseMemoryCacheLogging { get; set; }
        public bool VerboseLoadingCancelledLogging { get; set; }
        public Helpers.IMiniLogger Logger { get; set; }
    }
}

namespace FFImageLoading.Helpers
{
    public interface IMiniLogger
    {
        void Debug(string message);
        void Error(string errorMessage);
        void Error(string errorMessage, Exception ex);
    }
}

namespace FFImageLoading.Forms.Platform
{
    /// <summary>
    /// The platform head's set-up call; the stand-in's CachedImage is drawn as a plain Image.
    /// </summary>
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
