namespace DORVITRO.MotionControl.Model
{
    public class IMCConfig
    {
        /// <summary>
        /// 轴卡使能
        /// </summary>
        public int Enabled;
        /// <summary>
        /// 脉冲宽度
        /// </summary>
        public uint PulWidth;
        /// <summary>
        /// 脉冲极性
        /// </summary>
        public int PulPolar;
        /// <summary>
        /// 方向极性
        /// </summary>
        public int DirPolar;
        /// <summary>
        /// 速度上限
        /// </summary>
        public double VelLim;
        /// <summary>
        /// 加速度上限
        /// </summary>
        public double Acclim;
        /// <summary>
        /// 正负限位是否有效
        /// </summary>
        public int Plimitena;
        /// <summary>
        /// 正负限位极性
        /// </summary>
        public int Plimitpolar;
        /// <summary>
        /// 负负限位是否有效
        /// </summary>
        public int Nlimitena;
        /// <summary>
        /// 负负限位极性
        /// </summary>
        public int Nlimitpolar;
        /// <summary>
        /// 使能报警是否有效
        /// </summary>
        public int Almena;
        /// <summary>
        /// 使能报警极性
        /// </summary>
        public int Almpolar;
        /// <summary>
        /// 伺服就绪信号是否有效
        /// </summary>
        public int INPena;
        /// <summary>
        /// 伺服就绪信号极性
        /// </summary>
        public int INPpolar;
        /// <summary>
        /// 编码器使能信号是否有效
        /// </summary>
        public int Encpena;
        /// <summary>
        /// 编码器使能信号模式
        /// </summary>
        public int Encpmode;
        /// <summary>
        /// 编码器模式方向
        /// </summary>
        public int Encpdir;
    }
}
