/*
 * WPF helpers: FindWindow returns the first open window whose title matches exactly, or null, and
 * GetControlSize shrinks a size to fit a bounding size while keeping its aspect ratio.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows;

namespace DORVITRO.Common
{
    public class ControlUtil
    {
        /// <summary>
        /// Reads Application.Current.Windows, so it must run on the UI thread.
        /// </summary>
        public static Window FindWindow(string title)
        {
            WindowCollection ws = Application.Current.Windows;
            for (int i = 0; i < ws.Count; i++)
            {
                if (ws[i].Title == title) return ws[i];
            }
            return null;
        }

        /// <summary>
        /// Sizes that already fit keep scaleLevel 1. For 2000 × 1000 into 800 × 600, the wider side
        /// scales by 0.4 to give 800 × 400. The second test rescales by height when the result is
        /// still too tall: 2000 × 1600 into 800 × 600 gives 0.375 and 750 × 600.
        /// </summary>
        public static Size GetControlSize(Size size, Size maxSize, out double scaleLevel)
        {
            int maxWidth = (int)maxSize.Width;
            int maxHeight = (int)maxSize.Height;
            int iwidth = (int)size.Width;
            int iheight = (int)size.Height;
            scaleLevel = 1;
            if (iwidth > iheight)
            {
                if (iwidth > maxWidth)
                {
                    scaleLevel = maxWidth / (double)iwidth;
                    iwidth = maxWidth;
                    iheight = (int)(iheight * scaleLevel);
                }
                if (size.Height * scaleLevel > maxHeight)
                {
                    scaleLevel = maxHeight / size.Height;
                    iheight = maxHeight;
                    iwidth = (int)(size.Width * scaleLevel);
                }
            }
            else
            {
                if (iheight > maxHeight)
                {
                    scaleLevel = maxHeight / size.Height;
                    iheight = maxHeight;
                    iwidth = (int)(iwidth * scaleLevel);
                }    
                if (size.Width * scaleLevel > maxWidth)
                {
                    scaleLevel = maxWidth / size.Width;
                    iwidth = maxWidth;
                    iheight = (int)(size.Height * scaleLevel);
                }
            }
            return new Size(iwidth, iheight);
        }
    }
}
