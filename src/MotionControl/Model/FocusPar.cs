namespace DORVITRO.MotionControl.Model
{
    /// <summary>
    /// 对焦的深度，高度等特征值
    /// </summary>
    public class FocusPar
    {
        /// <summary>
        /// (邻近POS)焦深(um)，单位mm
        /// </summary>
        public double Deep;
        /// <summary>
        /// (邻近POS)步距(um)，单位mm
        /// </summary>
        public double Step;
        /// <summary>
        /// Exposure and gain for the camera at this focus setting.
        /// </summary>
        public int Exposure;  //曝光时间，单位ms
        public double Gain;     //增益

    }
}
