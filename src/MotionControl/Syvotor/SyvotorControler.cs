/*
 * Drives a group of Modbus devices through one lazily created ModbusBase. Each motion axis is
 * addressed as its own slave number: register 0 takes a command code, register 1 the position, and
 * registers 3, 5 and 7 speed, acceleration and deceleration. Positions in mm become pulses through
 * the axis's Mince and Lead from Axes. Waits poll ReadState until the reported position equals the
 * target pulse count exactly. Every register and coil access goes through the wrapper region,
 * which logs exceptions through Trace.OnException and returns null or nothing, so a failed write
 * is invisible to callers. Lights are coils on slave 5, and the centrifuge and PWM outputs sit on
 * slave 6.
 */
using System;
using System.Collections.Generic;
using DORVITRO.MotionControl.Model;
using System.IO.Ports;
using DORVITRO.Common;
using DORVITRO.Util;
using System.Windows;

namespace DORVITRO.MotionControl.Syvotor
{
    public static class SyvotorControler
    {
        /// <summary>
        /// Lazy defers creating the shared ModbusBase until the first Instance.Value access. Every
        /// method here then reaches that same object, and this class adds no locking of its own
        /// around it.
        /// </summary>
        private static readonly Lazy<ModbusBase> instance = new Lazy<ModbusBase>(() => new ModbusBase());

        /// <summary>
        /// Invoked from ReadState with each successfully decoded state, on the thread that called
        /// ReadState, including every pass of the polling loops. It stays null until a caller
        /// assigns it.
        /// </summary>
        public static System.Action<MotorState> NewStateAction= null;

        /// <summary>
        /// Exposes the Lazy wrapper itself, so callers can reach ModbusBase directly and bypass the
        /// logging wrappers below.
        /// </summary>
        public static Lazy<ModbusBase> Instance => instance;

       #region 串口
        public static bool IsOpen
        {
            get
            {
                var curPort = Instance.Value.CurPort;
                // Both checks read the same ModbusBase.CurPort; the result is true only when a
                // port object exists and reports open.
                if (CurPort != null && curPort.IsOpen)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// FindAndOpen runs this only after a successful open.
        /// </summary>
        public static void InitPort()
        {
            Instance.Value.InitPort();
        }
        /// <summary>
        /// Returns ModbusBase's list of serial port names; FindAndOpen tries only the first.
        /// </summary>
        public static List<string> FindPort()
        {
            return Instance.Value.FindSerielPort();
        }

        /// <summary>
        /// 根据传入的串口名打开串口
        /// </summary>
        /// <param name="portName"></param>
        /// <returns></returns>
        public static bool OpenPort(string portName, byte slave)
        {
            // slave is passed to ModbusBase unchanged; FindAndOpen passes 0x01.
            return Instance.Value.OpenPort(portName, slave);
        }

        /// <summary>
        /// 搜索串口并打开
        /// </summary>
        public static bool FindAndOpen()
        {
            var foundPort = FindPort();
            // An empty port list shows a message box and returns false without trying to open
            // anything.
            if (foundPort.Count < 1)
            {
                MessageBox.Show("找不到端口，请检查连接");
                return false;
            }
            //只打开找到的第一个端口
            string portName = foundPort[0];
            // Only the first name is tried, so with several ports the order returned by
            // FindSerielPort decides which one is used.
            if (OpenPort(portName, 0x01))
            {
                // InitPort runs only after OpenPort reports success.
                InitPort();
                return true;
            }
            else
            {
                MessageBox.Show("打开端口失败，请检查连接并重试");
                return false;
            }
        }

        /// <summary>
        /// 开关串口
        /// </summary>
        /// <returns></returns>
        public static bool OpenCloseDevice()
        {
            if (IsOpen)
            {
                ClosePort();
                // Returns true after closing as well as after opening, so true does not tell the
                // caller which state the port is now in.
                return true;
            }
            else
            {
                return FindAndOpen();
            }
        }

        /// <summary>
        /// The same ModbusBase.CurPort that IsOpen checks.
        /// </summary>
        public static SerialPort CurPort
        {
            get
            {
                return Instance.Value.CurPort;
            }
        }
        /// <summary>
        /// 关闭串口
        /// </summary>
        public static void ClosePort()
        {
            Instance.Value.ClosePort();
        }
       
        #endregion

        #region 轴控

        public static int GetMaxAxis()
        {
            return Instance.Value.MaxAxis;
        }

        public static byte GetAxisIdx(string axisName)
        {
            // The name lookup is delegated to ModbusBase's Axis map.
            return Instance.Value.Axis[axisName];
        }

        public static string GetAxisName(byte id)
        {
            // Ids 1 to 4 map to X, Y, Z and Y2. Any other id, including 0, falls to the default
            // and also returns X, so the name cannot tell id 1 from an unknown id.
            switch (id)
            {
                case 1:
                    return "X";
                case 2:
                    return "Y";
                case 3:
                    return "Z";
                case 4:
                    return "Y2";
                default:
                    return "X";
            }
        }


        /// <summary>
        /// 轴使能
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="isEnabled"></param>
        public static void SetEnable(int axis, bool isEnabled)
        {
            // Enable and disable are two codes written to the same command register 0.
            var value = (ushort)(isEnabled ? Command.Enabled : Command.Disable);
            // The axis number is used directly as the Modbus slave address.
            WriteRegister(axis, 0, value);
        }
        /// <summary>
        /// 轴置零
        /// </summary>
        /// <param name="axis"></param>
        public static void SetOrigin(int axis)
        {
            // Only the SetOrigin command code is sent; no position value goes with it.
            WriteRegister(axis, 0, (ushort)Command.SetOrigin);
        }

        /// <summary>
        /// 设置速度
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="speed"></param>
        public static void SetSpeed(int axis, float speed)
        {
            // ByteConverter.Split turns the float into registers, written from register 3. MoveVel
            // uses the same start for its speed.
            var data = ByteConverter.Split(speed);
            WriteRegisters(axis, 3, data);
        }

        /// <summary>
        /// 设置加速度
        /// </summary>
        public static void SetAcc(int axis, float speed)
        {
            // Acceleration is written from register 5, between the speed at 3 and the deceleration
            // at 7.
            var data = ByteConverter.Split(speed);
            WriteRegisters(axis, 5, data);
        }
        /// <summary>
        /// 设置减速度
        /// </summary>
        public static void SetDec(int axis, float speed)
        {
            // Deceleration is written from register 7; like SetSpeed and SetAcc, this sends no
            // mode code.
            var data = ByteConverter.Split(speed);
            WriteRegisters(axis, 7, data);
        }

        /// <summary>
        /// 轴运动速度<0：逆时针运动；>0：顺时针运动
        /// </summary>
        public static void MoveVel(int axis, float speed)
        {
            //设置模式
            WriteRegister(axis, 0, (ushort)Command.MoveVel);
            //设置速度
            var data = ByteConverter.Split(speed);
            // The mode code goes out before the speed, so velocity mode is selected before the
            // speed value is written. The sign of speed is passed on as is.
            WriteRegisters(axis, 3, data);
        }

        /// <summary>
        /// 轴绝对运动模式
        /// </summary>
        /// <param name="axis"></param>
        public static void SetAbs(int axis)
        {
            // Only switches the command register to absolute mode; the target comes from a
            // separate write to register 1.
            WriteRegister(axis, 0, (ushort)Command.MoveAbs);
        }

        /// <summary>
        /// 轴保存参数
        /// </summary>
        /// <param name="axis"></param>
        public static void Save(int axis)
        {
            // Save is issued through the same command register 0 as the motion codes.
            WriteRegister(axis, 0, (ushort)Command.Save);
        }

        /// <summary>
        /// 绝对运动
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="pos"></param>
        public static void MoveAbs(int axis, int pos)
        {
            // Mode first, then position: the target is written only after the absolute-mode code
            // has been sent.
            SetAbs(axis);
            // pos is already in pulses here; the double overload below converts from mm before
            // calling this one.
            var posRegisters = ByteConverter.Split(pos);
            WriteRegisters(axis, 1, posRegisters);
        }

        /// <summary>
        /// 绝对运动带等待(同步模式)
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="pos"></param>
        /// <param name="isWait"></param>
        /// <param name="timeout"></param>
        public static bool MoveAbs(int axis, double pos, bool isWait = false, int timeout = 10000)
        {
            // This axis's Mince and Lead turn the mm target into a pulse count.
            var curAxis = Axes.Get(axis);
            // The integer from MMtoPulse is what both the move and the later wait compare against.
            var posInt = UnitConverter.MMtoPulse(pos, curAxis.Mince, curAxis.Lead);
            // Explicit call to the int overload with the converted pulse count.
            SyvotorControler.MoveAbs(axis, posInt);
            // Waiting polls every 5 ms instead of the default 50, so a 10000 ms timeout allows up
            // to 2000 reads, each looking for an exact pulse match.
            if (isWait)
            {
                //等待到位
                return PositionCheck(axis, pos, 5, timeout);
            }
            // Without waiting the result is true even if the writes failed, because the wrappers
            // log and swallow errors.
            return true;
        }

        /// <summary>
        /// 绝对运动带等待(同步模式)
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="pos"></param>
        /// <param name="isWait"></param>
        /// <param name="timeout"></param>
        public static bool MoveAbs(int[] axisArr, double[] posArr, bool isWait = false, int timeout = 10000)
        {
            try
            {
                // Null arrays, or arrays of different length, return false before any axis moves.
                if (axisArr == null || posArr == null) return false;
                if (axisArr.Length != posArr.Length) return false;
                for (int i = 0; i < axisArr.Length; i++)
                {
                    // Each axis is started in turn without waiting, so all of them move together
                    // and are checked afterwards.
                    MoveAbs(axisArr[i], posArr[i]);
                }
                if (isWait)
                {
                    // One shared check loop for all axes, polling every 5 ms.
                    return SyvotorControler.PositionCheck(axisArr, posArr, 5, timeout);
                }
                return true;
            }
            catch(Exception ex)
            {
                // Exceptions from any step, including the position conversion, are shown to the
                // user and turned into false.
                MessageBox.Show(ex.Message);
                return false;
            }

        }

        /// <summary>
        /// 切换成相对运动模式
        /// </summary>
        /// <param name="axis"></param>
        public static void SetRel(int axis)
        {
            // Switches register 0 to relative mode; MoveRel then supplies the distance through
            // SetPos.
            WriteRegister(axis, 0, (ushort)Command.MoveRel);
        }

        /// <summary>
        /// 设置位置
        /// </summary>
        public static void SetPos(int axis, int pos_pulse)
        {
            // Writes only the position registers from 1; unlike MoveAbs and MoveRel, no mode code
            // is sent first.
            var posRegisters = ByteConverter.Split(pos_pulse);
            WriteRegisters(axis, 1, posRegisters);
        }

        /// <summary>
        /// 设置位置,支持单位转换。设置位置即为相对运动
        /// </summary>
        public static bool SetPos(int axis, double pos, bool isWait = false, int interval = 50, int timeout = 10000)
        {
            //指定轴的脉冲密度
            var curAxis = Axes.Get(axis);
            //开环系统 
            int posInt = UnitConverter.MMtoPulse(pos, curAxis.Mince, curAxis.Lead);
            // As in MoveRel, the wait target is the start position plus the offset.
            int posTemp = isWait ? SyvotorControler.ReadState(axis).Position : 0;
            //指定脉冲数            
            SetPos(axis, posInt);

            // Example: a start position of 1000 pulses and an offset of 400 make the wait look for
            // exactly 1400.
            if (isWait)
            {
                //等待到位
                return PositionCheck(axis, posTemp + posInt, interval, timeout);
            }
            return true;
        }
        /// <summary>
        /// 设置位置,支持单位转换。设置位置即为相对运动,
        /// </summary>
        public static bool SetPos(int[] axisArr, double[] posArr, bool isWait = false, int interval = 50, int timeout = 10000)
        {
            // Null or mismatched arrays return false before any write.
            if (axisArr == null || posArr == null) return false;
            if (axisArr.Length != posArr.Length) return false;
            for (int i = 0; i < axisArr.Length; i++)
            {
                // Each call uses the double overload without waiting, and the wait below runs once
                // for all axes.
                SetPos(axisArr[i], posArr[i]);
            }

            // Unlike the single-axis overload, this wait compares each axis against posArr
            // converted to pulses, not against start position plus offset.
            if (isWait)
            {
                //等待到位
                return PositionCheck(axisArr, posArr, interval, timeout);
            }
            return true;
        }

        public static void MoveRel(int axis, int pos)
        {
            // Relative mode is set before the pulse distance is written through SetPos.
            SyvotorControler.SetRel(axis);
            SetPos(axis, pos);
        }

        /// <summary>
        /// Converts mm to pulses, records the start position when waiting, and then waits for start
        /// plus distance.
        /// </summary>
        public static bool MoveRel(int axis, double pos, bool isWait = false, int interval = 50, int timeout = 10000)
        {
            //指定轴的脉冲密度
            var curAxis = Axes.Get(axis);
            //开环系统 
            int posInt = UnitConverter.MMtoPulse(pos, curAxis.Mince, curAxis.Lead);

            // Stays 0 when not waiting, since it is used only to build the wait target.
            int posTemp = 0;
            if (isWait)
            {
                //读取轴当前位置
                var motorState = SyvotorControler.ReadState(axis);
                // If ReadState fails it returns null, and this line then throws
                // NullReferenceException, which this method does not catch.
                posTemp = motorState.Position;
            }
            SyvotorControler.MoveRel(axis, posInt);
            // Example: a start of 2000 pulses and a move of -500 pulses make the wait look for
            // exactly 1500.
            if (isWait)
            {
                //等待到位
                return PositionCheck(axis, posTemp + posInt, interval, timeout);

            }
            return true;
        }


        public static void ToOrigin(int axis)
        {
            // Homing is a single command code on register 0; completion is seen as IsOnZero in
            // ReadState.
            WriteRegister(axis, 0, (ushort)Command.ToOrigin);
        }
        public static void StopToOrigin(byte axis)
        {
            // Stop also sends this StopOrign code, right after StopNow.
            WriteRegister(axis, 0, (ushort)Command.StopOrign);
        }

        public static bool ToScanPos(bool isWait = false, int timeout = 10000)
        {
            try
            {
                // A points are read for axes 1 to 4, which this method treats as x, y, z and y2.
                var x = Axes.GetPointA(1);
                var y = Axes.GetPointA(2);
                var z = Axes.GetPointA(3);
                var y2 = Axes.GetPointA(4);
                // An unset point reads as 0. Only x, y and z are checked, so a zero y2 passes and
                // axis 4 is sent to 0.
                if (x==0 || y == 0 || z == 0)
                {
                    MessageBox.Show("x,y,z轴A点未配置，请到设置页完成配置再操作");
                    return false;
                }
                // Each call uses the non-waiting mm overload; the optional wait checks all four
                // axes together.
                MoveAbs(1, x);
                MoveAbs(2, y);
                MoveAbs(3, z);
                MoveAbs(4, y2);
                if (isWait)
                {
                    // Polls every 50 ms until all four axes match.
                    return PositionCheck(new int[] { 1, 2, 3, 4 }, new double[] { x, y, z, y2 }, 50, timeout);
                }
                return true;
            }
            catch(Exception ex)
            {
                // Any exception is shown in a message box and the method returns false.
                MessageBox.Show(ex.Message);
                return false;
            }
            
        }

        /// <summary>
        /// 指定一组轴，回原点
        /// </summary>
        /// <param name="isWait">是否等待到位</param>
        /// <param name="axis"></param>
        public static bool ToOrigin(int[] axisArr, bool isWait = false, int interval = 50, int timeout = 10000)
        {
            // A null array returns false. An empty array sends nothing and, when waiting, succeeds
            // on the first pass.
            if (axisArr == null)
                return false;
            for (int i = 0; i < axisArr.Length; i++)
            {
                ToOrigin(axisArr[i]);
            }
            if (isWait)
            {
                int overtime = 0;
                // overtime counts only the sleeps. Time spent on the reads is not included, so the
                // real wait can run longer than timeout.
                while (overtime < timeout)
                {
                    bool found = true;
                    for (int i = 0; i < axisArr.Length; i++)
                    {
                        var state = ReadState(axisArr[i]);
                        // Success needs every listed axis on its zero flag in the same pass; a
                        // failed read counts as not there yet.
                        found = found && state != null && state.IsOnZero;
                    }
                    if (found)
                        return true;
                    // Example: an interval of 50 and a timeout of 10000 allow at most 200 passes.
                    System.Threading.Thread.Sleep(interval);
                    overtime += interval;
                }
                return false;
            }
            else
                return true;
            
        }

        /// <summary>
        /// 所有轴回原点
        /// </summary>
        public static void ToOrigin_All()
        {
            var axises = Axes.GetAll();
            // A null or empty list shows a message but does not return. The loop below then runs
            // zero times, because the null-conditional length makes the comparison false.
            if (axises == null || axises.Length < 1)
            {
                MessageBox.Show("归零失败，轴配置参数为空");
            }
            for (int i = 0; i < axises?.Length; i++)
            {
                // Homing is only started; this method does not wait for it.
                ToOrigin(axises[i].AxisNO);
            }
        }

        /// <summary>
        /// 到达指定轴的B点
        /// </summary>
        /// <param name="axis"></param>
        public static bool ToPointB(int axis,bool isWait=false)
        {
            // The B point comes from Axes for this axis and is handed to MoveAbs in mm.
            var bPoint = Axes.GetPointB(axis);
            // Without waiting, MoveAbs returns true, so the timeout message appears only when
            // isWait is set and the check runs out.
            if (!SyvotorControler.MoveAbs(axis, bPoint, isWait, 10000))
            {
                MessageBox.Show(axis+"轴 运动超时,请检查轴状态并重试");
                return false;
            }
            return true;
        }

        public static bool ToPointA(int axis,bool isWait=false)
        {
            var a = Axes.GetPointA(axis);
            // Same flow as ToPointB, using the A point.
            if (!SyvotorControler.MoveAbs(axis, a, isWait, 10000))
            {
                MessageBox.Show(axis+"轴 运动超时,请检查轴状态并重试");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 到达指定点A，B,C。pointId范围[1,3]
        /// </summary>
        public static bool ToPoint(int[] axisArr, ushort pointIdx, bool isWait=false)
        {
            // axisArr must not be null: its length is read here, before the index check, and a
            // null array throws.
            var posArr = new double[axisArr.Length];
            // Only 1, 2 and 3 are accepted, meaning A, B and C; 0 or anything above 3 shows a
            // message and returns false.
            if(pointIdx<1 || pointIdx > 3)
            {
                MessageBox.Show("到达指定点失败，输入的点索引错误："+ pointIdx);
                return false;
            }
            for (int i = 0; i < axisArr.Length; i++)
            {
                //根据轴索引获取轴的坐标
                double posA = 0;
                // Example: pointIdx 2 with axes {1, 3} fills posArr with the B points of axes 1
                // and 3.
                switch (pointIdx)
                {
                    case 1:
                        posA = Axes.GetPointA(axisArr[i]);
                        break;
                    case 2:
                        posA = Axes.GetPointB(axisArr[i]);
                        break;
                    case 3:
                        posA = Axes.GetPointC(axisArr[i]);
                        break;
                }
                posArr[i] = posA;
            }
            // All axes move together and share one 10000 ms wait when isWait is set.
            if (!SyvotorControler.MoveAbs(axisArr, posArr, isWait, 10000))
            {
                MessageBox.Show("运动超时,请检查轴状态并重试");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查位置,默认超时10000ms
        /// </summary>
        /// <param name="axisArr">轴id数组</param>
        /// <param name="posArr">位置数组，单位mm</param>
        public static bool PositionCheck(int[] axisArr, double[] posArr, int interval = 50, int timeout = 10000)
        {

            // overtime grows by interval on each pass. With the defaults that is at most 200
            // passes; an interval of 0 never advances it, so the loop then ends only on a match.
            for (int overtime = 0; overtime < timeout; overtime += interval)
            {
                bool found = true;
                for (byte i = 0; i < axisArr.Length; i++)
                {
                    var axis = axisArr[i];
                    var curAxis = Axes.Get(axis);
                    var motorState = ReadState(axis);
                    // The target is converted on every pass with the same MMtoPulse call and the
                    // same Mince and Lead as the move.
                    var posInt = UnitConverter.MMtoPulse(posArr[i], curAxis.Mince, curAxis.Lead);
                    // Exact equality: a position one pulse off counts as not arrived, and so does
                    // a failed read.
                    var curFound = motorState != null && posInt == motorState.Position;
                    if (!curFound)
                    {
                        found = false;
                        // The first axis not yet in place ends the pass, so later axes are not
                        // read in that pass.
                        break;
                    }
                }
                if (found)
                {
                    return true;
                }
                System.Threading.Thread.Sleep(interval);
            }
            // false means some axis missed its target on every pass until the timeout.
            return false;
        }

        /// <summary>
        /// 检查位置,默认超时10000ms
        /// </summary>
        public static bool PositionCheck(int axis, double pos, int interval = 50, int timeout = 10000)
        {
            //轴实际脉冲数，表达的是距离起始点的偏移量，所以设置的是绝对运动
            var curAxis = Axes.Get(axis);
            // Converts once, then polls with the pulse overload.
            var posInt = UnitConverter.MMtoPulse(pos, curAxis.Mince, curAxis.Lead);

            return PositionCheck(axis, posInt, interval, timeout);
        }

        /// <summary>
        /// 检查脉冲数
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="posPulse"></param>
        /// <param name="interval"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static bool PositionCheck(int axis, int posPulse, int interval, int timeout = 10000)
        {
            // Each pass makes one ReadState call, which also fires NewStateAction.
            for (int overtime = 0; overtime < timeout; overtime += interval)
            {
                //读取轴当前是否已到位
                var motorState = SyvotorControler.ReadState(axis);

                // A null state from a failed read counts as not yet in place, and polling
                // continues.
                if (motorState != null && posPulse == motorState.Position)
                {
                    return true;
                }
                System.Threading.Thread.Sleep(interval);
            }
            return false;
        }

        /// <summary>
        /// 读取各个轴当前状态
        /// </summary>
        public static MotorState[] ReadAllStates()
        {
            // Axes.GetAll is used here without a null check.
            var axises = Axes.GetAll();
            // No configured axes returns null, the same value a failed read gives.
            if (axises.Length < 1) return null;
            var retData = new MotorState[axises.Length];
            for (int i = 0; i < retData.Length; i++)
            {
                // Entries with an AxisNO of 0 or less are skipped and leave a null slot in the
                // returned array.
                if (axises[i].AxisNO > 0)
                {
                    var data = SyvotorControler.ReadState(axises[i].AxisNO);
                    // One failed read discards the states already read and returns null for the
                    // whole set.
                    if (data == null) return null;
                    retData[i] = data;
                }

            }
            return retData;
        }

        /// <summary>
        /// 读取单个轴的状态
        /// </summary>
        /// <param name="axisId"></param>
        public static MotorState ReadState(int axisId)
        {
            try
            {
                // Six input registers starting at 0 hold the speed, position and status values
                // decoded below.
                var registers = ReadStateBuffer(axisId);
                if (registers == null) 
                    return null;
                // ByteConverter.BigEndian turns register 4 into the status array indexed below.
                var status = ByteConverter.BigEndian(registers[4]);//SYS_STATUS高8位
                // Speed is a float in registers 0 and 1, truncated to int; position is an int32 in
                // registers 2 and 3. S1Flag, S2Flag and IsEnabled are true only for exactly 1, and
                // IsOnZero and IsError for any nonzero value. IsMoving and IsToZeroPoint are true
                // for anything except 1.
                var data = new MotorState()
                {
                    AxisId = (byte)axisId,
                    Speed =(int)BitConverter.ToSingle(ByteConverter.BigEndian(registers[0], registers[1], 0), 0),
                    Position= BitConverter.ToInt32(ByteConverter.BigEndian(registers[2], registers[3], 0), 0),
                    S1Flag = status[0] == 0x01 ? true : false,
                    S2Flag = status[1] == 0x01 ? true : false,
                    IsOnZero = status[7] == 0 ? false : true,
                    IsError = status[6] == 0 ? false : true,
                    IsToZeroPoint=status[14]==1?false:true,
                    IsEnabled = status[13] == 0x01? true : false,
                    IsMoving = status[8] == 0x01 ? false : true,
                };
                // Listeners see every successful read, including each pass of the polling loops.
                NewStateAction?.Invoke(data);
                return data;
            }
            catch(Exception err)
            {
                // Any failure, such as indexing a null or short buffer, is logged and reported as
                // null.
                Trace.OnException(err, "SyvotorControler.ReadState()");
                return null;
            }
        }
        public static ushort[] ReadStateBuffer(int axisId)
        {
            try
            {
                // ReadInputRegisters already logs and returns null on failure, so null here means
                // the read failed.
                return ReadInputRegisters(axisId, 0, 6);
            }
            catch (Exception err)
            {
                Trace.OnException(err, "SyvotorControler.ReadStateBuffer()");
                return null;
            }

        }

        /// <summary>
        /// 设置脉冲转换单位,通过单位的索引方式
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="minceIdx"></param>
        public static void SetMinceByIndex(int axis, ushort minceIdx)
        {
            // Register 34 takes an index value, not the Mince number itself.
            WriteRegisters(axis, 34, new ushort[] { minceIdx });
        }

        /// <summary>
        /// 设置脉冲转换单位,通过单位的数值方式
        /// </summary>
        public static void SetMince(int axis, int mince)
        {
            // Same register 34 as SetMinceByIndex; UnitConverter.MinceToIndex first turns the
            // Mince number into that index.
            WriteRegisters(axis, 34, new ushort[] { UnitConverter.MinceToIndex(mince) });
        }

        /// <summary>
        /// 设置传感器参数
        /// </summary>
        /// <param name="axisId"></param>
        /// <param name="risingEdgeIdx"></param>
        /// <param name="fallingEdgeIdx"></param>
        /// <param name="sensor"></param>
        public static void SetSensor(byte axisId, int risingEdgeIdx, int fallingEdgeIdx, int sensor)
        {
            // Each sensor has its own register at 0x10 plus the sensor number; Convert.ToUInt16
            // throws on a negative sum.
            var adr = Convert.ToUInt16(0x10 + sensor);
            // Convert.ToByte throws OverflowException for values outside 0 to 255. This happens
            // before the guarded write, so the exception reaches the caller.
            byte[] data = new byte[] { Convert.ToByte(risingEdgeIdx), Convert.ToByte(fallingEdgeIdx) };
            // BitConverter follows the machine byte order. On a little-endian PC the rising index
            // is the low byte, so 2 and 3 give 0x0302.
            var value = BitConverter.ToUInt16(data, 0);
            WriteRegister(axisId, adr, value);
        }

        /// <summary>
        /// 灯光开关
        /// </summary>
        public static void LightSwitch(byte id, bool isChecked)
        {
            // Lights are coils on slave 5, with the light id as the coil address.
            WriteCoil(5, id, isChecked);
        }

        public static bool CheckLight(byte lightId)
        {
            // Reads one coil at the light id on slave 5.
            var bools = ReadCoils(5, lightId, 1);
            // A failed read gives null, and the light counts as off.
            return bools != null && bools[0];
        }

        /// <summary>
        /// 取消所有命令
        /// </summary>
        public static void Stop(int axis)
        {
            // StopNow is sent first and StopOrign second, so both plain motion and homing get a
            // stop code.
            WriteRegister(axis, 0, (ushort)Command.StopNow);
            WriteRegister(axis, 0, (ushort)Command.StopOrign);
        }

        /// <summary>
        /// 所有轴停止
        /// </summary>
        public static void StopAllAxis()
        {
            var axises = Axes.GetAll();
            // No null check on GetAll here; axes are stopped one after another in list order.
            for (int i = 0; i < axises.Length; i++)
            {
                Stop(axises[i].AxisNO);
            }
        }
        #endregion

        #region ModbusBase安全接口
        /// <summary>
        /// 读取功能码0x03 保持寄存器
        /// </summary>
        public static ushort[] ReadHoldingRegisters(int slave, ushort startAddr, ushort length)
        {
            try
            {
                // The catch blocks in this region log slave, address and size through
                // Trace.OnException, then return null or return quietly. Callers see only the
                // null.
                return Instance.Value?.ReadHoldingRegisters(slave, startAddr, length);
            }
            catch (Exception err)
            {
                Trace.OnException(err, $"读保存寄存器 slave:{slave} startAddr:{startAddr} length:{length}");
                return null;
            }
        }
        /// <summary>
        ///读取功能码0x04 输入寄存器
        /// </summary>
        public static ushort[] ReadInputRegisters(int slave, ushort startAddr, ushort length)
        {
            try
            {
                // Function code 0x04; ReadState gets its status block through this.
                return Instance.Value.ReadInputRegisters(slave, startAddr, length);
            }
            catch (Exception err)
            {
                Trace.OnException(err, $" 读输入寄存器 slave:{slave} startAddr:{startAddr} length:{length}");
                return null;
            }
        }

        /// <summary>
        ///读取功能码0x01 输出线圈
        /// </summary>
        public static bool[] ReadCoils(int slave, ushort startAddr, ushort length)
        {
            try
            {
                // CheckLight calls this with a length of 1.
                return Instance.Value.ReadCoils(slave, startAddr, length);
            }
            catch (Exception err)
            {
                Trace.OnException(err, $"读取继电器 slave:{slave} startAddr:{startAddr} length:{length}");
                return null;
            }
        }
        /// <summary>
        ///写单个功能码0x06 保持寄存器
        /// </summary>
        public static void WriteRegister(int slave, ushort startAddr, ushort value)
        {
            try
            {
                // Function code 0x06 writes one register; every axis command code goes through
                // here.
                Instance.Value.WriteRegister(slave, startAddr, value);
            }
            catch (Exception err)
            {
                Trace.OnException(err, $"写保存寄存器 slave:{slave} startAddr:{startAddr} value:{value}");
            }
        }
        /// <summary>
        /// 写多个功能码16 保持寄存器
        /// </summary>
        public static void WriteRegisters(int slave, ushort startAddr, ushort[] data)
        {
            try
            {
                // Function code 16 writes consecutive registers starting at startAddr; errors are
                // logged and not rethrown.
                Instance.Value.WriteRegisters(slave, startAddr, data);
            }
            catch (Exception err)
            {
                Trace.OnException(err, $"写多个寄存器 slave:{slave} startAddr:{startAddr} data:{data}");
            }
        }

        /// <summary>
        /// 写单个功能码0x05 输出线圈
        /// </summary>
        public static void WriteCoil(int slave, ushort startAddr, bool flag)
        {
            try
            {
                // Function code 0x05; LightSwitch uses this.
                Instance.Value.WriteCoil(slave, startAddr, flag);
            }
            catch (Exception err)
            {
                Trace.OnException(err, $"写单个线圈 slave:{slave} startAddr:{startAddr} flag:{flag}");
            }
        }
        #endregion

        #region 离心机
        /// <summary>
        /// PWM and centrifuge commands both go to slave 6.
        /// </summary>
        private static int PWMAddr = 0x06; 
        private static int CentrifugeAddr = 0x06; 
        /// <summary>
        /// 设置PID参数
        /// </summary>
        public static void SetCentrifugePID(ushort SpeedLoopGain,ushort SpdLoopIntegrTime,ushort PosLoopGain)
        {
            //速度环
            WriteRegister(CentrifugeAddr, 376, SpeedLoopGain);  
            
            //速度环积分时间常量
            WriteRegister(CentrifugeAddr, 377, SpdLoopIntegrTime); 

            //位置环
            WriteRegister(CentrifugeAddr, 378, PosLoopGain);
        }

        /// <summary>
        /// PWM脉冲输出
        /// </summary>
        public static void PWMOuput(int Freq1,ushort Prop1,int Freq2,ushort Prop2)
        {
            // Six registers from 582: slots 0 and 1 hold Freq1, slot 2 Prop1, slots 3 and 4 Freq2,
            // and slot 5 Prop2.
            var data = new ushort[] { 0x0000, 0x0000, Prop1 ,
                                      0x0000, 0x0000, Prop2 };            
            // The Split2BigEndion output replaces the zero placeholders at the start of the array.
            ByteConverter.Split2BigEndion(Freq1).CopyTo(data, 0);
            ByteConverter.Split2BigEndion(Freq2).CopyTo(data, 3);
            // All six values go out in one multi-register write.
            WriteRegisters(PWMAddr, 582, data);
        }


        /// <summary>
        /// 停止当前位置清除
        /// </summary>
        public static void CurrentLocationClr()
        {
            // Register 896 gets 6 and then 7, then register 883 is set to 1 and back to 0. Each
            // change is its own write, with a 1 ms sleep between the two writes to the same
            // register.
            WriteRegister(CentrifugeAddr, 896, 6);
            System.Threading.Thread.Sleep(1);
            WriteRegister(CentrifugeAddr, 896, 7);
            WriteRegister(CentrifugeAddr, 883, 1);
            System.Threading.Thread.Sleep(1);
            WriteRegister(CentrifugeAddr, 883, 0);
        }

        /// <summary>
        /// 停止PP模式
        /// </summary>
        public static void PP_Stop()
        {
            // Writes 2 to register 896 and 1 to register 959; PPMode calls this before setting up
            // a new move.
            WriteRegister(CentrifugeAddr, 896, 2);
            WriteRegister(CentrifugeAddr, 959, 1);
        }

        /// <summary>
        /// 离心机下位机PP模式
        /// </summary>
        public static void PPMode(int motortSpeed,int motorLocation)
        {
            try
            {
                // Any move in progress is stopped before the mode and target are written.
                PP_Stop();

                //PP模式运动
                WriteRegister(CentrifugeAddr, 177, 0);

                //绝对模式
                WriteRegister(CentrifugeAddr, 962, 0x0001);
                // The target location is split big-endian into two registers, written from 999.
                var data = new ushort[2];
                ByteConverter.Split2BigEndion(motorLocation).CopyTo(data, 0);
                WriteRegisters(CentrifugeAddr, 999, data);

                //运行速度                        
                int denominator, encoder, numerator;    //分母，位置，分子

                // The pairs at 1030 and 1032 are read, combined with their words swapped ([1]
                // before [0]), and divided as int32 values.
                var calFrac1 = ReadHoldingRegisters(CentrifugeAddr, 1030, 2);
                var calFrac2 = ReadHoldingRegisters(CentrifugeAddr, 1032, 2);
                // Integer division, so 3 over 2 gives 1. A zero divisor or a failed read (null
                // array) throws into the catch, after the mode and target writes above have
                // already been sent.
                denominator = BitConverter.ToInt32(ByteConverter.BigEndian(calFrac1[1], calFrac1[0], 0), 0) / BitConverter.ToInt32(ByteConverter.BigEndian(calFrac2[1], calFrac2[0], 0), 0);

                var calFrac1_1 = ReadHoldingRegisters(CentrifugeAddr, 1038, 2);
                var calFrac2_1 = ReadHoldingRegisters(CentrifugeAddr, 1040, 2);
                // encoder is built the same way from the pairs at 1038 and 1040.
                encoder = BitConverter.ToInt32(ByteConverter.BigEndian(calFrac1_1[1], calFrac1_1[0], 0), 0) / BitConverter.ToInt32(ByteConverter.BigEndian(calFrac2_1[1], calFrac2_1[0], 0), 0);

                // Example: motortSpeed 600, denominator 10000 and encoder 1 give 600 * 10000 / 60
                // = 100000. This is int arithmetic, so it truncates and wraps silently past int
                // range; encoder 0 throws.
                numerator = motortSpeed * denominator / (encoder * 60);

                var writedata = new ushort[2];
                ByteConverter.Split2BigEndion(numerator).CopyTo(writedata, 0);
                // The computed value is written big-endian from register 1016, before the
                // control-word sequence.
                WriteRegisters(CentrifugeAddr, 1016, writedata);

                //停止位置清零
                WriteRegister(CentrifugeAddr, 896, 6);
                // Register 896 is stepped through 6, 7, 47 and 63 with 1 ms sleeps between writes.
                System.Threading.Thread.Sleep(1);
                WriteRegister(CentrifugeAddr, 896, 7);
                System.Threading.Thread.Sleep(1);

                //闭环控制
                WriteRegister(CentrifugeAddr, 896, 47);
                System.Threading.Thread.Sleep(1);

                //触发
                WriteRegister(CentrifugeAddr, 896, 63);
            }
            catch(Exception err)
            {
                // Errors from any step are only logged; writes made before the failure are not
                // undone here.
                Trace.OnException(err, "PPMode");
            }
        }
        #endregion

        /// <summary>
        /// Command codes for each axis's register 0, cast to ushort before writing; all of them fit
        /// in 16 bits.
        /// </summary>
        private enum Command : int
        {
            Disable = 256,
            Enabled = 257,
            SetOrigin = 512,
            MoveVel = 768,
            MoveAbs = 769,
            MoveRel = 770,
            StopSlow = 1024,
            StopNow = 1025,
            Save = 1280,
            StopOrign = 1536,
            ToOrigin = 1537,
        }
    }
}
