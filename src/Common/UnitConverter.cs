/*
 * Static conversions between a mince value and its index, between millimetres and pulse counts for
 * a given mince and lead, and from a type index to a display brush. The variants without the _IMC
 * suffix include an extra factor of 200 alongside mince.
 */
using System.Windows.Media;

namespace DORVITRO.Common
{
    /// <summary>
    /// 单位换算器
    /// </summary>
    public static class UnitConverter
    {
        /// <summary>
        /// 分细度转换为索引
        /// </summary>
        /// <param name="mince">分细度</param>
        /// <returns></returns>
        public static ushort MinceToIndex(int mince)
        {
            // Maps 1, 2, 4, 8, 16 and 32 to 0 through 5, the exponent of two. Any other mince,
            // such as 3 or 64, also maps to 0, the same as 1.
            switch (mince)
            {
                case 32: return 5;
                case 16: return 4;
                case 8: return 3;
                case 4: return 2;
                case 2: return 1;
                case 1: return 0;
            }
            return 0;

        }


        /// <summary>
        /// 分细度从索引转换
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public static ushort IndexToMince(int idx)
        {
            // Inverse of MinceToIndex for 0 through 5. Any other index gives 32, not 1, so
            // IndexToMince(MinceToIndex(64)) is 1 while IndexToMince(9) is 32.
            switch (idx)
            {
                case 5: return 32;
                case 4: return 16;
                case 3: return 8;
                case 2: return 4;
                case 1: return 2;
                case 0: return 1;
                default: return 32;
            }
        }

        /// <summary>
        /// 将mm转换为外部脉冲数
        /// </summary>
        /// <param name="mm"></param>
        /// <param name="mince"></param>
        /// <param name="lead"></param>
        /// <returns></returns>
        public static int MMtoPulse_IMC(double mm, int mince, double lead)
        {
            // Truncates toward zero: mm 10, mince 16 and lead 5 give 160 / 5 = 32 pulses.
            return (int)((mince * mm) / lead);
        }

        /// <summary>
        /// 将外部脉冲数转换为尺寸
        /// </summary>
        /// <param name="pulse"></param>
        /// <param name="mince"></param>
        /// <param name="lead"></param>
        /// <returns></returns>
        public static double PulseToMM_IMC(int pulse, int mince, double lead)
        {
            // Inverse of MMtoPulse_IMC without truncation: pulse 32, mince 16 and lead 5 give 10.
            return (pulse * lead) / mince;
        }

        /// <summary>
        /// 将电机脉冲数(驱动器脉冲数)转换为尺寸尺寸
        /// </summary>
        /// <param name="pulse"></param>
        /// <param name="mince"></param>
        /// <param name="lead"></param>
        /// <returns></returns>
        public static double PulseToMM(int pulse, int mince, double lead)
        {
            // Uses 200 × mince pulses per lead: pulse 6400, mince 16 and lead 5 give 6400 × 5 /
            // 3200 = 10.
            return (pulse * lead) / (200 * mince);
        }

        /// <summary>
        /// 电机脉冲数(驱动器脉冲数)转换为电机导程 (accur=0.001)
        /// </summary>
        /// <param name="pulse"></param>
        /// <param name="distMM"></param>
        /// <param name="mince"></param>
        /// <returns></returns>
        public static double PulseToLead(int pulse, double distMM, int mince)
        {
            // Solves PulseToMM for lead: pulse 6400, distMM 10 and mince 16 give 10 / 2 = 5. A
            // pulse of 0 makes the divisor 0 and the result infinite for a non-zero distMM.
            return distMM / ((double)pulse / (200 * mince));
        }

        /// <summary> 
        /// 将尺寸尺寸转换为电机脉冲数(驱动器脉冲数)  (《=2147483647)
        /// </summary>
        /// <param name="distMM"></param>
        /// <param name="mince"></param>
        /// <param name="lead"></param>
        /// <returns></returns>
        public static int MMtoPulse(double distMM, int mince, double lead)
        {
            // Same scale as PulseToMM but truncated toward zero: distMM 10, mince 16 and lead 5
            // give 32000 / 5 = 6400.
            return (int)(200 * mince * distMM / lead);
        }

        #region 颜色画刷处理
        /// <summary>
        /// Returns a new brush on every call. Index 200 is green, 0 through 15 each have their own
        /// colour, and any other index gets LightSlateGray.
        /// </summary>
        public static System.Windows.Media.Brush TypeToBrush(int typeIdx)
        {
            switch (typeIdx)
            {
                case 200:
                    return new SolidColorBrush(Colors.Green);
                case 0:
                    return new SolidColorBrush(Colors.LawnGreen);
                case 1:
                    return new SolidColorBrush(Colors.LightBlue);
                case 2:
                    return new SolidColorBrush(Colors.OrangeRed);
                case 3:
                    return new SolidColorBrush(Colors.MediumPurple);

                case 4:
                    return new SolidColorBrush(Colors.LimeGreen);
                case 5:
                    return new SolidColorBrush(Colors.DarkOrange);
                case 6:
                    return new SolidColorBrush(Colors.Cyan);
                case 7:
                    return new SolidColorBrush(Colors.SteelBlue);
                case 8:
                    return new SolidColorBrush(Colors.DeepPink);
                case 9:
                    return new SolidColorBrush(Colors.CornflowerBlue);
                case 10:
                    return new SolidColorBrush(Colors.Indigo);
                case 11:
                    return new SolidColorBrush(Colors.Peru);
                case 12:
                    return new SolidColorBrush(Colors.Teal);
                case 13:
                    return new SolidColorBrush(Colors.Thistle);
                case 14:
                    return new SolidColorBrush(Colors.Khaki);
                case 15:
                    return new SolidColorBrush(Colors.Silver);
            }
            return new SolidColorBrush(Colors.LightSlateGray);
        }

        #endregion
    }
}
