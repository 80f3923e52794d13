using Emgu.CV;
using Emgu.CV.Structure;
using System;

namespace DORVITRO.Util
{
    public static class ImageProcess
    {
        /// <summary>
        /// Sharpness of a grey image: the standard deviation of its Sobel gradient magnitude
        /// (aperture 3). A sharper image scores higher, a flat one 0. A non-empty savePath saves
        /// the gradient image there.
        /// </summary>
        public static double GetStd_Sobel(Image<Gray, byte> gray, string savePath)
        {
            using (Image<Gray, float> dx = gray.Sobel(1, 0, 3))
            using (Image<Gray, float> dy = gray.Sobel(0, 1, 3))
            using (var magnitude = new Image<Gray, float>(gray.Width, gray.Height))
            {
                float[,,] x = dx.Data;
                float[,,] y = dy.Data;
                float[,,] m = magnitude.Data;
                for (int r = 0; r < gray.Height; r++)
                {
                    for (int c = 0; c < gray.Width; c++)
                    {
                        m[r, c, 0] = (float)Math.Sqrt(x[r, c, 0] * x[r, c, 0] + y[r, c, 0] * y[r, c, 0]);
                    }
                }
                if (!string.IsNullOrEmpty(savePath))
                {
                    magnitude.Save(savePath);
                }
                var mean = new MCvScalar();
                var std = new MCvScalar();
                CvInvoke.MeanStdDev(magnitude, ref mean, ref std);
                return std.V0;
            }
        }
    }
}
