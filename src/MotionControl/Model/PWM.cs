/*
 * Settings for one PWM output; Polar starts at zero.
 */
namespace DORVITRO.MotionControl.Model
{
    public class PWM
    {
        public bool IsEnabled;
        public int Polar = 0x00;
        public int Chanel;
        public int Freq;
        public int Prop;
    }
}
