// Stand-in for Emgu.CV (not served here): CvInvoke.MeanStdDev, computed in managed code.
using System;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        /// <summary>
        /// Mean and population standard deviation of each channel (V0 the first channel).
        /// </summary>
        public static void MeanStdDev<TColor, TDepth>(Image<TColor, TDepth> image, ref MCvScalar mean, ref MCvScalar stdDev)
            where TColor : struct, IColor
            where TDepth : new()
        {
            // Unlike Emgu, whose MeanStdDev takes any input array and an optional mask, this stub
            // takes only an Image and averages every pixel.
            var m = new double[4];
            var s = new double[4];
            int n = image.Width * image.Height;
            for (int ch = 0; ch < image.NumberOfChannels; ch++)
            {
                double sum = 0;
                for (int r = 0; r < image.Height; r++)
                {
                    for (int c = 0; c < image.Width; c++)
                    {
                        sum += image.At(r, c, ch);
                    }
                }
                m[ch] = sum / n;
                double squares = 0;
                for (int r = 0; r < image.Height; r++)
                {
                    for (int c = 0; c < image.Width; c++)
                    {
                        double d = image.At(r, c, ch) - m[ch];
                        squares += d * d;
                    }
                }
                s[ch] = Math.Sqrt(squares / n);
            }
            mean = new MCvScalar { V0 = m[0], V1 = m[1], V2 = m[2], V3 = m[3] };
            stdDev = new MCvScalar { V0 = s[0], V1 = s[1], V2 = s[2], V3 = s[3] };
        }
    }
}
