/*
 * Scan settings: the static fields are shared across the whole process, while Deep, Step, Exposure
 * and Gain belong to each ScanParam instance.
 */
namespace DORVITRO.Model
{
    public class ScanParam
    {
        /// <summary>
        /// 是否同步相机到触发扫描模式
        /// </summary>
        static public bool IsTriggerScan = false;
        static public int TriggerSource=0;

        static public int ScanMode = 0;

        /// <summary>
        /// The default grid is 3 by 3, nine fields.
        /// </summary>
        static public int XFieldNum = 3;
        static public int YFieldNum = 3;
        static public double FieldWidth = 0.6;
        static public double FieldHeight = 0.5;

        static public int Skip = 1;

        static public bool IsSaveImage = true;

        static public int SlideType = 0;

        public double Deep;

        public double Step;

        public int Exposure;

        public double Gain;
    }
}
