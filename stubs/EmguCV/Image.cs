// Stand-in for Emgu.CV (not served here): Image<TColor, TDepth> with OpenCV's 3x3 Sobel and Laplace, in managed code.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Emgu.CV
{
    /// <summary>
    /// An image of TDepth values (byte or float) held in Data[row, column, channel].
    /// </summary>
    public class Image<TColor, TDepth> : IDisposable
        where TColor : struct, IColor
        where TDepth : new()
    {
        // Sobel's 3-tap kernels for derivative order 0, 1 and 2.
        private static readonly double[][] sobelTaps = { new double[] { 1, 2, 1 }, new double[] { -1, 0, 1 }, new double[] { 1, -2, 1 } };

        public Image(int width, int height)
        {
            Data = new TDepth[height, width, new TColor().Dimension];
        }

        public TDepth[,,] Data { get; set; }

        public int Width { get { return Data.GetLength(1); } }

        public int Height { get { return Data.GetLength(0); } }

        public int NumberOfChannels { get { return Data.GetLength(2); } }

        internal double At(int row, int col, int ch)
        {
            var bytes = Data as byte[,,];
            return bytes != null ? bytes[row, col, ch] : (double)(Data as float[,,])[row, col, ch];
        }

        /// <summary>
        /// The Laplacian, aperture 3 only: the kernel [2 0 2; 0 -8 0; 2 0 2].
        /// </summary>
        public Image<TColor, float> Laplace(int apertureSize)
        {
            CheckAperture(apertureSize);
            return Filter(new double[,] { { 2, 0, 2 }, { 0, -8, 0 }, { 2, 0, 2 } });
        }

        /// <summary>
        /// The Sobel derivative of order xorder in x and yorder in y (each 0 to 2), aperture 3 only.
        /// </summary>
        public Image<TColor, float> Sobel(int xorder, int yorder, int apertureSize)
        {
            CheckAperture(apertureSize);
            var kernel = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    kernel[i, j] = sobelTaps[yorder][i] * sobelTaps[xorder][j];
                }
            }
            return Filter(kernel);
        }

        private static void CheckAperture(int apertureSize)
        {
            if (apertureSize != 3)
            {
                throw new NotSupportedException("Only aperture 3 is served by this stand-in.");
            }
        }

        /// <summary>
        /// Correlates each channel with a 3x3 kernel, the border reflected without repeating the
        /// edge pixel (OpenCV's default, reflect-101).
        /// </summary>
        private Image<TColor, float> Filter(double[,] kernel)
        {
            var result = new Image<TColor, float>(Width, Height);
            for (int ch = 0; ch < NumberOfChannels; ch++)
            {
                for (int r = 0; r < Height; r++)
                {
                    for (int c = 0; c < Width; c++)
                    {
                        double sum = 0;
                        for (int i = 0; i < 3; i++)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                sum += kernel[i, j] * At(Reflect(r + i - 1, Height), Reflect(c + j - 1, Width), ch);
                            }
                        }
                        result.Data[r, c, ch] = (float)sum;
                    }
                }
            }
            return result;
        }

        private static int Reflect(int i, int length)
        {
            if (length == 1)
            {
                return 0;
            }
            return i < 0 ? -i : i >= length ? 2 * length - 2 - i : i;
        }

        /// <summary>
        /// Saves as 8 bits per channel (values rounded and clamped to 0-255); the format follows the
        /// extension (.bmp, .jpg, .tif, else PNG).
        /// </summary>
        public void Save(string fileName)
        {
            bool gray = NumberOfChannels == 1;
            using (var bmp = new Bitmap(Width, Height, gray ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb))
            {
                if (gray)
                {
                    ColorPalette palette = bmp.Palette;
                    for (int i = 0; i < 256; i++)
                    {
                        palette.Entries[i] = Color.FromArgb(i, i, i);
                    }
                    bmp.Palette = palette;
                }
                BitmapData bits = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
                var row = new byte[bits.Stride];
                for (int r = 0; r < Height; r++)
                {
                    for (int c = 0; c < Width; c++)
                    {
                        for (int ch = 0; ch < NumberOfChannels; ch++)
                        {
                            // Bitmap rows hold blue, green, red.
                            row[c * NumberOfChannels + NumberOfChannels - 1 - ch] = (byte)Math.Max(0, Math.Min(255, Math.Round(At(r, c, ch))));
                        }
                    }
                    Marshal.Copy(row, 0, bits.Scan0 + r * bits.Stride, row.Length);
                }
                bmp.UnlockBits(bits);
                bmp.Save(fileName, FormatOf(fileName));
            }
        }

        private static ImageFormat FormatOf(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".bmp":
                    return ImageFormat.Bmp;
                case ".jpg":
                case ".jpeg":
                    return ImageFormat.Jpeg;
                case ".tif":
                case ".tiff":
                    return ImageFormat.Tiff;
                default:
                    return ImageFormat.Png;
            }
        }

        /// <summary>
        /// Releases the pixels; the image is not to be used afterwards.
        /// </summary>
        public void Dispose()
        {
            Data = null;
        }
    }
}
