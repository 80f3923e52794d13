// Stand-in for Emgu.CV (not served here): the colour types and MCvScalar that FocusFrame and ImageProcess use.
namespace Emgu.CV
{
    /// <summary>
    /// A colour type of Image: Dimension is its number of channels.
    /// </summary>
    public interface IColor
    {
        int Dimension { get; }
    }
}

namespace Emgu.CV.Structure
{
    public struct Gray : IColor
    {
        public int Dimension { get { return 1; } }
    }

    /// <summary>
    /// Channels in the order red, green, blue.
    /// </summary>
    public struct Rgb : IColor
    {
        public int Dimension { get { return 3; } }
    }

    /// <summary>
    /// Up to four values, one per channel.
    /// </summary>
    public struct MCvScalar
    {
        public double V0;
        public double V1;
        public double V2;
        public double V3;
    }
}
