/*
 * Static entry point for motion control that forwards every call to one lazily created IMCControl,
 * so all callers share the same cards and axis numbering. It adds millimetre and angle moves on
 * top of the pulse-level calls, and these need the axis's Mince and Lead from the axisInfos cache,
 * which AddOrUpdate fills. It also offers multi-axis moves and homing that run the axes in
 * parallel and wait for all of them. Other helpers are a homing routine that first leaves an
 * active zero sensor and moves to the stored A, B and C points.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using DORVITRO.Common;
using DORVITRO.DataBase;
using DORVITRO.MotionControl.Model;
using DORVITRO.Util;

namespace DORVITRO.MotionControl.IMC
{
    public static class IMCControler
    {
        /// <summary>
        /// Lazy&lt;T&gt; builds the instance on first use; its default mode is thread-safe, so
        /// concurrent first calls share one object.
        /// </summary>
        private static Lazy<IMCControl> instance =
            new Lazy<IMCControl>(() => new IMCControl());

        #region 运动控制
        /// <summary>
        /// Axis settings keyed by axis number; empty until AddOrUpdate is called, and GetAxis
        /// returns null for any axis not stored here.
        /// </summary>
        private static ConcurrentDictionary<int, Axis> axisInfos = new ConcurrentDictionary<int, Axis>();
        /// <summary>
        ///     设置卡的数量
        /// </summary>
        /// <param name="num"></param>
        public static void SetCardNum(int num)
        {
            instance.Value.SetCardNum(num);
        }

        public static int GetCardNum()
        {
            return instance.Value.cardNum;
        }

        /// <summary>
        ///     查找连接到本地的Card
        /// </summary>
        /// <returns></returns>
        public static bool FindPort()
        {
            return instance.Value.FindPort();
        }

        public static List<string> GetPort()
        {
            return instance.Value.GetPort();
        }

        /// <summary>
        ///     运动控制卡是否打开成功
        /// </summary>
        /// <returns></returns>
        public static bool Open()
        {
            return instance.Value.Open();
        }

        public static bool Init()
        {
            return instance.Value.Init();
        }

        /// <summary>
        ///     运动控制卡是否打开成功
        /// </summary>
        /// <returns></returns>
        public static bool IsOpen()
        {
            return instance.Value.IsOpen();
        }

        /// <summary>
        ///     清除运动控制过程中的运动错误
        /// </summary>
        /// <param name="axis">轴编号</param>
        public static void ClearError(int axis)
        {
            instance.Value.ClearError(axis);
        }

        /// <summary>
        ///     急停
        /// </summary>
        public static void StopAll()
        {
            instance.Value.StopAll();
        }

        /// <summary>
        ///     获取轴状态
        /// </summary>
        /// <param name="axisIdx"></param>
        /// <returns></returns>
        public static ModuleState GetState(int axisIdx)
        {
            return instance.Value.GetState(axisIdx);
        }

        /// <summary>
        ///     速度模式
        /// </summary>
        /// <param name="axisNO"></param>
        /// <param name="startVel"></param>
        /// <param name="tgVel"></param>
        /// <returns></returns>
        public static bool MoveVel(int axisNO, double startVel, double tgVel)
        {
            return instance.Value.MoveVel(axisNO, startVel, tgVel);
        }

        /// <summary>
        ///     获取单个模块的轴数
        /// </summary>
        /// <returns></returns>
        public static int GetAxisNum()
        {
            return instance.Value.GetAxisNum();
        }

        /// <summary>
        ///     IMC卡断开
        /// </summary>
        public static void OnIMCDisconnected()
        {
            instance.Value.OnIMCClose();
        }

        /// <summary>
        ///     卡断开
        /// </summary>
        /// <returns></returns>
        public static bool Close()
        {
            return instance.Value.Close();
        }

        /// <summary>
        ///     轴相对移动，单位：脉冲
        /// </summary>
        /// <param name="axisNO"></param>
        /// <param name="pulse"></param>
        /// <param name="tagVel"></param>
        /// <param name="isWait"></param>
        /// <param name="startVel"></param>
        public static void MoveRel_Pulse(int axisNO, int pulse, double tagVel = 5, bool isWait = false, int startVel = 1)
        {
            // startVel is an int here and is widened to double for the controller.
            instance.Value.MoveRel(axisNO, pulse, tagVel, isWait, startVel);
        }

        /// <summary>
        ///     轴绝对移动,单位：脉冲
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="pulse"></param>
        /// <param name="tagVel"></param>
        /// <param name="isWait"></param>
        /// <param name="startVel"></param>
        public static void MoveAbs_Pulse(int axis, int pulse, double tagVel = 5, bool isWait = false,
            double startVel = 1)
        {
            instance.Value.MoveAbs(axis, pulse, tagVel, isWait, startVel);
        }


        /// <summary>
        ///     轴相对运动
        /// </summary>
        /// <param name="axisNO"></param>
        /// <param name="posMM"></param>
        /// <param name="tagVel"></param>
        /// <param name="isWait"></param>
        /// <param name="startVel"></param>
        public static void MoveRel(int axisNO, double posMM, double tagVel = 5, bool isWait = false,
            double startVel = 1)
        {
            var axisInfo = GetAxis(axisNO);
            // Millimetres become whole pulses through the axis's Mince and Lead, so GetAxis must
            // hold a record for this axis.
            var pos = UnitConverter.MMtoPulse(posMM, axisInfo.Mince, axisInfo.Lead);
            instance.Value.MoveRel(axisNO, pos, tagVel, isWait, startVel);
        }

        /// <summary>
        ///     轴绝对运动
        /// </summary>
        /// <param name="axisNO"></param>
        /// <param name="posMM"></param>
        /// <param name="tagVel"></param>
        /// <param name="isWait"></param>
        /// <param name="startVel"></param>
        public static void MoveAbs(int axisNO, double posMM, double tagVel = 5, bool isWait = false,
            double startVel = 1)
        {
            var axisInfo = GetAxis(axisNO);
            var pos = UnitConverter.MMtoPulse(posMM, axisInfo.Mince, axisInfo.Lead);

            // Gives the same result as MoveRel's direct call; this path simply goes through
            // MoveAbs_Pulse.
            MoveAbs_Pulse(axisNO, pos, tagVel, isWait, startVel);
        }

        public static void MoveAngle(int axisNO, double angle, double tagVel = 5, bool isWait = false, int startVel = 1)
        {
            var axisInfo = GetAxis(axisNO);
            double pos;
            // Axis 23 scales by Lead as well as Mince, every other axis by Mince alone: with Mince
            // 3600 and angle 90 another axis moves 3600*90/360 = 900 pulses, and axis 23 with Lead
            // 2 moves 1800.
            if (axisNO == 23)
                pos = axisInfo.Lead * axisInfo.Mince * angle / 360.0;
            else
                pos = axisInfo.Mince * angle / 360.0;

            // The cast truncates toward zero, so 900.7 pulses become 900; the move is relative to
            // the current position.
            instance.Value.MoveRel(axisNO, (int)pos, tagVel, isWait, startVel);
        }

        /// <summary>
        /// 同步指到指定位置
        /// </summary>
        /// <param name="axisArr"></param>
        /// <param name="posArr"></param>
        /// <param name="tgVels"></param>
        /// <param name="startVels"></param>
        /// <returns></returns>
        public static bool ToPositionSync(int[] axisArr, double[] posArr, double[] tgVels = null,
                                            double[] startVels = null)
        {
            // Every array given must match axisArr in length; a null axis or position array, or
            // any length mismatch, returns false before anything moves.
            if (axisArr == null || posArr == null)
                return false;
            if (axisArr.Length != posArr.Length)
                return false;
            if ((tgVels != null && axisArr.Length != tgVels.Length)
                || (startVels != null && startVels.Length != axisArr.Length))
            {
                return false;
            }
            // Each axis runs MoveAbs with isWait true on its own worker, and Parallel.For blocks
            // until all finish, so the call returns only after every move has ended; an exception
            // in one move surfaces as an AggregateException.
            return Parallel.For(0, axisArr.Length, i =>
            {
                var watch = Stopwatch.StartNew();
                // Without speed arrays each axis uses start speed 1 and target speed 5, the same
                // values as MoveAbs's defaults.
                var startVel = startVels == null ? 1 : startVels[i];
                var tgVel = tgVels == null ? 5 : tgVels[i];
                MoveAbs(axisArr[i], posArr[i], tgVel, true, startVel);
                watch.Stop();
                Console.WriteLine(axisArr[i] + "轴运动耗时: " + watch.ElapsedMilliseconds);
            }).IsCompleted;
        }

        /// <summary>
        /// 两个轴回归到零位
        /// </summary>
        /// <param name="axis1"></param>
        /// <param name="axis2"></param>
        /// <param name="tagVel1"></param>
        /// <param name="tagVel2"></param>
        /// <param name="startVel1"></param>
        /// <param name="startVel2"></param>
        /// <returns></returns>
        public static bool ToOriginSync(int axis1, int axis2, double tagVel1, double tagVel2,
            double startVel1 = 1, double startVel2 = 1)
        {
            double[] startVels = null;
            // Custom start speeds are passed on when either differs from 1.
            if (startVel1 != 1 || startVel2 != 1)
            {
                startVels = new double[2] { startVel1, startVel2 };
            }
            // Passing null when both are 1 gives each axis start speed 1 in the array overload,
            // which is the same value.
            return ToOriginSync(new int[2] { axis1, axis2 }, new double[2] { tagVel1, tagVel2 }, startVels);
        }

        /// <summary>
        /// 多个轴回归到零位
        /// </summary>
        /// <param name="axisArr"></param>
        /// <param name="tgVels"></param>
        /// <param name="startVels"></param>
        /// <returns></returns>
        public static bool ToOriginSync(int[] axisArr, double[] tgVels, double[] startVels = null)
        {
            if (axisArr == null || tgVels == null)
            {
                return false;
            }
            if (axisArr.Length != tgVels.Length
                || (startVels != null && startVels.Length != axisArr.Length))
            {
                // Unlike ToPositionSync, a length mismatch is also shown to the user.
                MessageBox.Show("归零传递的数组数不相等，请检查参数并重试");
                return false;
            }
            // The return value reflects the loop running to completion, not the bool that each
            // ToOrigin returns.
            return Parallel.For(0, axisArr.Length, i =>
            {
                var startVel = startVels == null ? 1 : startVels[i];
                ToOrigin(axisArr[i], tgVels[i], true, startVel);
            }).IsCompleted;
        }

        /// <summary>
        /// 轴单独回归到零位
        /// </summary>
        /// <param name="axisNO"></param>
        /// <param name="tagVel"></param>
        /// <param name="isWait"></param>
        /// <param name="startVel"></param>
        /// <returns></returns>
        public static bool ToOrigin(int axisNO, double tagVel = 5, bool isWait = false, double startVel = 1)
        {
            if (!IsOpen())
                return false;
            // Defaults used when no config exists: positive direction and edge value 1, as the
            // message below tells the user.
            var temDir = 1;
            var edge = 1;
            //判断dir是否与config如有差异，一般不会不相符,先默认是正向
            var axisCfg = GetAxis(axisNO);
            if (axisCfg == null)
            {
                MessageBox.Show("未找到轴配置信息，将按默认正向和上升沿信号归零");
            }
            else
            {
                temDir = axisCfg.ZeroDir;
                edge = axisCfg.ZeroEdge;

                //假如在零位，回归零位的类型是零位负向，则会回归了第一次零位还会负向负向进入下一个零位
                //所以要先判断是否在零位，如果在零位，需要先跑出零位，再跑回零位
                if (IsOnZero(axisNO))
                {
                    // The escape distance starts in millimetres: 5, or 2 for axis 8, positive when
                    // ZeroDir is 1 and negative otherwise. It is then converted in place to pulses
                    // and run at speed 10, waiting until done.
                    var len = axisCfg.ZeroDir == 1 ? 5 : -5;
                    if (axisNO == 8)
                    {
                        len = axisCfg.ZeroDir == 1 ? 2 : -2;
                    }
                    len = UnitConverter.MMtoPulse(len, axisCfg.Mince, axisCfg.Lead);
                    MoveRel_Pulse(axisNO, len, 10, true);
                }
            }
            if (axisNO == 27)
            {
                //伺服轴需要等待
                isWait = true;
            }
            // The controller splits axisNO into its card and in-card axis before homing.
            var res = instance.Value.HomeORG(axisNO, tagVel, temDir, edge, isWait, startVel);
            if (axisNO == 27)
            {
                // After axis 27 has homed and waited, it moves -3 mm at speed 3 without waiting;
                // the HomeORG result is still what is returned.
                MoveRel(axisNO, -3, 3, false, 1);
            }

            return res;
        }


        /// <summary>
        ///     获取轴参数
        /// </summary>
        /// <param name="axisIdx"></param>
        /// <returns></returns>
        public static AxisConfig GetConfig(int axisIdx)
        {
            return instance.Value.GetConfig(axisIdx);
        }

        /// <summary>
        ///     清除所有轴的错误
        /// </summary>
        /// <param name="axis"></param>
        public static bool ClearIMC(int axis)
        {
            return instance.Value.ClearIMC(axis);
        }

        /// <summary>
        ///     清除所有轴的错误
        /// </summary>
        public static void ClearAllAxis()
        {
            instance.Value.ClearAllIMC();
        }

        /// <summary>
        ///     清除单个轴的错误
        /// </summary>
        /// <param name="axis"></param>
        public static bool ClearAxis(int axis)
        {
            return instance.Value.ClearAxis(axis);
        }

        public static bool SetOut(int port, int data)
        {
            if (!IsOpen())
            {
                return false;
            }
            else
            {
                // port is zero-based here while the card call takes port + 1, so port 0 becomes 1;
                // the output always goes to the first card in the list.
                var res = instance.Value.SetOut(0, port + 1, data);
                if (!res)
                {
                    MessageBox.Show("设置输出口失败,请检查连接或电源并重试。");
                }
                return res;
            }
        }

        /// <summary>
        ///     获取模拟量值
        /// </summary>
        /// <param name="cardIdx"></param>
        /// <returns></returns>
        public static ushort[] GetAin(int cardIdx)
        {
            return instance.Value.GetAins(cardIdx);
        }

        public static ushort[] GetGin(int cardIdx)
        {
            return instance.Value.GetGin(cardIdx);
        }

        public static ushort[] GetGout(int cardIdx)
        {
            return instance.Value.GetGout(cardIdx);
        }

        /// <summary>
        /// 根据IMC设定的比例因子获取脉冲对应的毫米数
        /// </summary>
        /// <param name="axisNO">轴编号</param>
        /// <param name="pos">指向的位置=脉冲数/比例因子=脉冲当量数*细分数</param>
        /// <returns>获取成功返回true</returns>
        public static bool GetPos(int axisNO, out double pos)
        {
            pos = -1;
            var cardIdx = instance.Value.GetCardIndex(axisNO);
            // -1 means axisNO lies beyond every card.
            if (cardIdx == -1)
            {
                MessageBox.Show("获取位置失败");
                return false;
            }
            var imc = instance.Value.GetIMC(axisNO);
            if (imc.IsOpened())
            {
                var temAxis = GetAxis(axisNO);
                // The encoder count from GetState is converted back to millimetres with the same
                // Mince and Lead that the moves use.
                pos = UnitConverter.PulseToMM(GetState(axisNO).EncPosition, temAxis.Mince, temAxis.Lead);
                return true;
            }
            else return false;
        }

        public static List<IMCAPI> GetIMCS()
        {
            return instance.Value.GetAllIMC();
        }

        public static IMCAPI GetIMC(int axis)
        {
            return instance.Value.GetIMC(axis);
        }

        public static void SetCard1(string card1)
        {
            instance.Value.SetCard1(card1);
        }

        public static int GetAxisIdx(int axisNO)
        {
            return instance.Value.GetAxisIdx(axisNO);
        }

        /// <summary>
        ///     轴是否指到原位状态
        /// </summary>
        /// <param name="axisNO"></param>
        /// <returns></returns>
        public static bool IsOnZero(int axisNO)
        {
            return instance.Value.IsOnZero(axisNO);
        }

        /// <summary>
        /// 设置PWM输出
        /// </summary>
        /// <param name="ena">PWM使能 0：关，1：开</param>
        /// <param name="polar">电平有效类型：0：高电平有效，1：低电平有效</param>
        /// <param name="ch">PWM通道：1：PWM1，2：PWM2</param>
        public static bool SetPWMEna(int ena, int polar, int ch)
        {
            return instance.Value.SetPWMEna(ena, polar, ch);
        }

        /// <summary>
        /// 设置脉宽比
        /// </summary>
        /// <param name="prop">脉宽比</param>
        /// <param name="ch">PWM通道</param>
        public static int SetPWMProp(double prop, int ch)
        {
            return instance.Value.SetPWMProp(prop, ch);
        }

        /// <summary>
        /// 设置脉冲频率
        /// </summary>
        /// <param name="freq">脉冲频率</param>
        /// <param name="ch">PWM通道</param>
        public static int SetPWMFreq(double freq, int ch)
        {
            return instance.Value.SetPWMFreq(freq, ch);
        }

        /// <summary>
        /// 设置DA
        /// </summary>
        /// <param name="ena">DA使能 0：关，1：开</param>
        /// <param name="ch">DA通道：1：DA1，2：DA2</param>
        public static int SetDAEna(int ena, int ch)
        {
            return instance.Value.SetDAEna(ena, ch);
        }
        /// <summary>
        /// 设置DA数值
        /// </summary>
        /// <param name="data">DA数值,设置范围：-4095~4095</param>
        /// <param name="ch">DA通道：1：DA1，2：DA2</param>
        public static int SetDAout(int data, int ch)
        {
            return instance.Value.SetDAout(data, ch);
        }

        #region 点位移动

        /// <summary>
        /// 指向A
        /// </summary>
        /// <param name="axisNO"></param>
        public static void ToPointA(int axisNO, double tagVel = 5, bool isWait = false, int startVel = 1)
        {
            var info = GetAxis(axisNO);
            // A stored value of 0 counts as not configured, so these point moves can never target
            // 0 mm.
            if (info.APoint == 0)
            {
                MessageBox.Show(axisNO + "轴A点未配置，无法移动到该位置，请重新配置。");
                return;
            }
            // Absolute move in millimetres, converted to pulses inside MoveAbs.
            MoveAbs(axisNO, info.APoint, tagVel, isWait, startVel);
        }

        /// <summary>
        ///     指向B
        /// </summary>
        /// <param name="axisNO"></param>
        public static void ToPointB(int axisNO, double tagVel = 5, bool isWait = false, int startVel = 1)
        {
            var info = GetAxis(axisNO);
            if (info.BPoint == 0)
            {
                MessageBox.Show(axisNO + "轴B点未配置，无法移动到该位置，请重新配置B点。");
                return;
            }
            MoveAbs(axisNO, info.BPoint, tagVel, isWait, startVel);
        }

        public static void ToPointC(int axisNO, double tagVel = 5, bool isWait = false, int startVel = 1)
        {
            var info = GetAxis(axisNO);
            if (info.CPoint == 0)
            {
                MessageBox.Show(axisNO + "轴C点未配置，无法移动到该位置，请重新配置C点。");
                return;
            }
            MoveAbs(axisNO, info.CPoint, tagVel, isWait, startVel);
        }

        public static Axis GetAxis(int axisNO)
        {
            if (axisInfos.ContainsKey(axisNO))
            {
                return axisInfos[axisNO];
            }
            else
                return null;
        }

        public static void AddOrUpdate(int axisNO, Axis info)
        {
            // An existing entry is replaced by info outright.
            axisInfos.AddOrUpdate(axisNO, info, (key, oldValue) => info);
        }

        public static double GetPointA(int axisNO)
        {
            // Returns 0 for an unknown axis, the same value that ToPointA treats as not
            // configured.
            if (axisInfos.ContainsKey(axisNO))
            {
                return axisInfos[axisNO].APoint;
            }
            else
                return 0;
        }

        public static double GetPointB(int axisNO)
        {
            if (axisInfos.ContainsKey(axisNO))
            {
                return axisInfos[axisNO].BPoint;
            }
            else
                return 0;
        }

        public static double GetPointC(int axisNO)
        {
            if (axisInfos.ContainsKey(axisNO))
            {
                return axisInfos[axisNO].CPoint;
            }
            else
                return 0;
        }
        #endregion
        #endregion
    }
}
