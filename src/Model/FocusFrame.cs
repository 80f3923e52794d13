/*
 * Holds one focus layer of a scan: its images, its height and a sharpness measure computed from
 * the gray image. The GetMeanStd variants write their result into the shared stdDev, and the
 * Laplace variant also writes mean. The async variants start the work on a pool thread and return
 * at once, so StdDev changes only when that task ends and nothing signals completion. Both values
 * start at -10 and keep it until a computation or the StdDev setter writes them.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using DORVITRO.Util;
using DORVITRO.Common;

namespace DORVITRO.Model
{
    public class FocusFrame
    {
        private double stdDev = -10;

        /// <summary>
        /// Public field behind the read-only Mean property; only GetMeanStd_Laplace writes it.
        /// </summary>
        public double mean = -10;

        /// <summary>
        /// 聚焦方差
        /// </summary>
        public double Variance;

        private Image<Gray, byte> grayImg;

        private Image<Rgb, byte> colorImg;

        public Image<Gray, float> GraySobelImg;
        public double StdDev
        {
            get
            {
                return stdDev;
            }
            set
            {
                stdDev = value;
            }
        }

        public double Mean { get { return mean; } }




        public Image<Gray, byte> GrayImg
        {
            get
            {
                return grayImg;
            }
            set
            {
                // A null value is refused with a message box, and the previous image is kept.
                if (value == null)
                {
                    MessageBox.Show("获取灰度图为空，请重试");
                    return;
                }
                grayImg = value;
            }
        }

        public Image<Rgb, byte> ColorImg
        {
            get
            {
                return colorImg;
            }
            set
            {
                if (value == null)
                {
                    MessageBox.Show("获取灰度图为空，请重试");
                    return;
                }
                colorImg = value;
            }
        }

        /// <summary>
        /// 层面的原始高度，单位：微米
        /// </summary>
        public double Position;

        public string ImagePath;

        public System.Windows.Media.ImageSource DisplayImage;

        public System.Drawing.Bitmap Bmp;

        /// <summary>
        /// 异步计算图像标准差
        /// </summary>
        public void GetMeanStdAsync()
        {
            // Reads the grayImg field when the task runs, not when it is queued, and never
            // disposes it.
            Task.Run(() =>
            {

                GetMeanStd(grayImg);
            });
        }

        public void GetMeanStdAsync(Image<Gray, byte> gray,bool isDispose=false)
        {
            Task.Run(() =>
            {
                
                GetMeanStd(gray, isDispose);
            });
        }

        /// <summary>
        /// Sets StdDev from the Sobel measure; disposes the image afterwards when isDispose is true.
        /// </summary>
        public void GetMeanStd(Image<Gray, byte> gray, bool isDispose=false)
        {
            try
            {
            // On an exception stdDev keeps its previous value, which is still -10 if nothing has
            // succeeded yet.
            stdDev = ImageProcess.GetStd_Sobel(gray, "");
            }
            catch(Exception ex)
            {
                Trace.OnException(ex, "在FocusFrame.GetMeanStd");
            }
            // Disposal comes after the try, so the image is released even when the measure failed.
            if (isDispose)
            {
                gray?.Dispose();
            }
        }

        public void GetMeanStd_Laplace(Image<Gray, byte> gray)
        {
            Task.Run(() =>
            {
                // Aperture size 3; the float result keeps the negative responses that a byte image
                // would clip.
                Image<Gray, float> g_Laplace = gray.Laplace(3);
                var m = new MCvScalar();
                var s = new MCvScalar();
                CvInvoke.MeanStdDev(g_Laplace, ref m, ref s);
                mean = m.V0;
                stdDev = s.V0;
                g_Laplace.Dispose();
                // The caller's image is disposed too, so gray must not be used after this call.
                gray.Dispose();
            });
        }
    }
}
