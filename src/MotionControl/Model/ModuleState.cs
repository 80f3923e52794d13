/*
 * Plain holder for one axis's speed, position, encoder position, error code, and enable, zero,
 * motion, limit, error and alarm flags.
 */
namespace DORVITRO.MotionControl.Model
{
    public class ModuleState
    {
        public int AxisId;
        public int AxisName;
        public int Speed;
        public int Position;
        public int EncPosition;
        public bool IsEnabled;
        public bool IsOnZero;
        public bool IsMoving;
        public bool IsOnPLim;
        public bool IsOnNLim;
        public string ErrCode;
        public bool IsError;
        public bool IsAlarm;
    }
}
