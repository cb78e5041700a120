// Stand-in for FFImageLoading's transformations: how an image is clipped and bordered when drawn.
using FFImageLoading.Work;

namespace FFImageLoading.Work
{
    /// <summary>
    /// Empty here, unlike FFImageLoading, whose transformations have Key and Transform members.
    /// </summary>
    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
        public CircleTransformation(double borderSize, string borderHexColor)
        {
            BorderSize = borderSize;
            BorderHexColor = borderHexColor;
        }

        public double BorderSize { get; }
        public string BorderHexColor { get; }
    }

    public class RoundedTransformation : ITransformation
    {
        public RoundedTransformation(double radius, double cropWidthRatio, double cropHeightRatio, double borderSize, string borderHexColor)
        {
            Radius = radius;
            CropWidthRatio = cropWidthRatio;
            CropHeightRatio = cropHeightRatio;
            BorderSize = borderSize;
            BorderHexColor = borderHexColor;
        }

        public double Radius { get; }
        public double CropWidthRatio { get; }
        public double CropHeightRatio { get; }
        public double BorderSize { get; }
        public string BorderHexColor { get; }
    }
}

namespace FFImageLoading.Cache
{
    /// <summary>
    /// FFImageLoading's CacheType also has Disk, All and None.
    /// </summary>
    public enum CacheType
    {
        Memory
    }
}
