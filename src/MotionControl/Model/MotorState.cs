namespace DORVITRO.MotionControl.Model
{
    /// <summary>
    /// Filled by ReadState. Position is in pulses, and S3Flag and S4Flag are never set there.
    /// </summary>
    public class MotorState
    {
        public byte AxisId;
        public int AxisName;
        /// <summary>
        /// 当前速度
        /// </summary>
        public int Speed;
        /// <summary>
        /// 当前绝对位置
        /// </summary>
        public int Position;
        /// <summary>
        /// 是否错误
        /// </summary>
        public bool IsError;
        /// <summary>
        /// 是否使能
        /// </summary>
        public bool IsEnabled;
        /// <summary>
        /// 是否在原点
        /// </summary>
        public bool IsOnZero;
        /// <summary>
        /// 是否在运动
        /// </summary>
        public bool IsMoving;
        /// <summary>
        /// 是否停止到位
        /// </summary>
        public bool IsToZeroPoint;
        /// <summary>
        /// 总状态位s1-s4
        /// </summary>
        public bool S1Flag;
        public bool S2Flag;
        public bool S3Flag;
        public bool S4Flag;
    }
}
