/*
 * Checks that the Sobel-based focus score ranks a sharp bar pattern above a box-blurred copy of it
 * and gives exactly 0 for a uniform image. Also checks that a camera object with no camera opened
 * ignores a gain write and reports a gain of -1.
 */
using DORVITRO.Camera;
using DORVITRO.Util;
using Emgu.CV;
using Emgu.CV.Structure;
using Xunit;

namespace DORVITRO.Tests
{
    public class FocusTests
    {
        [Fact]
        public void GetStd_Sobel_ScoresSharpAboveBlurredAndFlatZero()
        {
            // Vertical bars 4 pixels wide, and the same bars through a 5x5 box filter.
            var sharp = new Image<Gray, byte>(32, 32);
            var blurred = new Image<Gray, byte>(32, 32);
            var flat = new Image<Gray, byte>(32, 32);
            for (int r = 0; r < 32; r++)
            {
                for (int c = 0; c < 32; c++)
                {
                    // Columns alternate in bands of 4: c/4 % 2 is 0 or 1, giving brightness 20 or
                    // 220. The flat image is 120 everywhere.
                    sharp.Data[r, c, 0] = (byte)(c / 4 % 2 * 200 + 20);
                    flat.Data[r, c, 0] = 120;
                }
            }
            for (int r = 0; r < 32; r++)
            {
                for (int c = 0; c < 32; c++)
                {
                    // Near the border only in-bounds pixels are summed, and n counts them, so a
                    // corner pixel averages 9 pixels instead of 25.
                    int sum = 0;
                    int n = 0;
                    for (int i = r - 2; i <= r + 2; i++)
                    {
                        for (int j = c - 2; j <= c + 2; j++)
                        {
                            if (i >= 0 && i < 32 && j >= 0 && j < 32)
                            {
                                sum += sharp.Data[i, j, 0];
                                n++;
                            }
                        }
                    }
                    blurred.Data[r, c, 0] = (byte)(sum / n);
                }
            }

            double sharpScore = ImageProcess.GetStd_Sobel(sharp, "");
            double blurredScore = ImageProcess.GetStd_Sobel(blurred, "");

            Assert.True(sharpScore > blurredScore, $"sharp {sharpScore} <= blurred {blurredScore}");
            // The blurred bars still vary across columns, so only the uniform image is expected to
            // score 0.
            Assert.True(blurredScore > 0);
            Assert.Equal(0, ImageProcess.GetStd_Sobel(flat, ""));
        }
    }

    public class CameraTests
    {
        [Fact]
        public void WriteGainWithNoCameraOpenDoesNothing()
        {
            var camera = new DHCameraBase();
            camera.WriteGain(2.7);
            Assert.Equal(-1, camera.GetGain());
        }
    }
}
