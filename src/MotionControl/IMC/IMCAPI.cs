/*
 * Wraps the imcpkg IMC_Pkg motion-card calls in one class that holds the card handle, the axis
 * count and the open/on flags. Open stores the handle. InitParam then reads the axis count and
 * configures every axis in a fixed order. The motion, I/O, FIFO and event methods all pass that
 * same Handle to the package. Many motion and analog-output methods check CardOpen and CardON
 * first and return 0 without calling the package when either is false; no method here sets those
 * flags true. Close, CloseImc and OnIMCClosed are three shutdown paths that differ in what state
 * they clear.
 */
using DORVITRO.MotionControl.Model;
using imcpkg;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace DORVITRO.MotionControl.IMC
{
    public class IMCAPI
    {

        /// <summary>
        /// Package handle shared by every call; IntPtr.Zero means no card, which IsOpened tests.
        /// Only the two-argument Open assigns it, and Close and OnIMCClosed reset it to zero.
        /// </summary>
        protected IntPtr Handle;
        /// <summary>
        /// Axis count read from the card in InitParam; the bulk readers pass it as the element
        /// count, so their buffers need at least NAxis entries. It stays 0 until InitParam runs, so
        /// the loops in CloseImc do nothing before then.
        /// </summary>
        public int NAxis;
        /// <summary>
        /// Together with CardON, this gates the guarded motion methods; the caller must set both
        /// true after a successful Open, since nothing in this class does.
        /// </summary>
        public bool CardOpen { get; set; } = false;
        public bool CardON { get; set; } = false;
        public bool OriginOK { get; set; } = false;
        public bool OrigingingON { get; protected set; } = false;

        /// <summary>
        /// 回位最少计数
        /// </summary>
        protected int _leastIncreCnt = 6;
        protected const int MOING_TRY_LIM = 10;
        protected int _TryCount = 0;

        //当前位置
        public int[] m_error;
        public int[] m_encp;
        public int[] m_targetpos;
        public int[] m_curpos;
        public int[] m_curvel;

        //实际位置和理论位
        public int[] m_poserr;

        //运动信号
        public int[] m_motion;
        public int[] m_gin;
        public int[] m_gout;

        public int[] m_axisIO;
        public int[] PRO, ORG, LIM1, LIM2, ALM, INP;

        #region 属性

        /// <summary>
        /// Per-axis arrays created with six entries regardless of NAxis; being virtual with
        /// protected setters, a subclass can override them or replace the arrays.
        /// </summary>
        public virtual int[] AxisError { get; protected set; } = new int[6];

        public virtual int[] AxisErrorPolar { get; protected set; } = new int[6];

        public virtual int[] AxisPLimit { get; protected set; } = new int[6];

        public virtual int[] AxisNLimit { get; protected set; } = new int[6];
        #endregion

        #region 指令描述符
        public WR_MUL_DES[] m_encpDes;
        public WR_MUL_DES[] m_curposDes;//轴实际位置描述符
        public WR_MUL_DES[] m_errorDes;
        public WR_MUL_DES[] m_curvelDes;
        public WR_MUL_DES[] m_motionDes;
        public WR_MUL_DES[] m_axisIODes;
        public WR_MUL_DES[] m_ginDes;
        public WR_MUL_DES[] m_goutDes;
        public WR_MUL_DES[] m_poserrDes;
        public WR_MUL_DES[] m_curposerrorDes;

        //获取各轴当前指令位置
        public WR_MUL_DES[] m_curvelmotionDes;

        //获取各轴当前目标位置
        public WR_MUL_DES[] m_targetposDes;
        #endregion


        protected int _fifo;
        protected SpinWait Sw { get; set; } = new SpinWait();

        public int CardIdx;
        public long _contiCheckCnt = 0;
        protected int _contiCheckThre = 2;
        public long _cardCheckCount = 0;
        protected int _refreshInterval = 5;
        protected int _transFailCount = 0;
        public string PortName;
        public IMCAPI()
        {

        }


        /// <summary>
        /// Reads the axis count, resets the card, then applies the same fixed configuration to each
        /// axis in turn, stopping at the first call that returns 0. It shows the package's error
        /// text and returns false when the last result was 0, and returns true otherwise.
        /// </summary>
        public bool InitParam()
        {
            NAxis = this.GetAxisNum();
            int ret = 0;
            // A zero count only shows a message; the method goes on, the loop is skipped, and the
            // outcome then rests on ClearIMC's return alone.
            if (NAxis == 0)
            {
                string s = this.GetFunErr();
                MessageBox.Show("获取轴为零。" + s);
            }

            // This result is overwritten by the first ClearAxis when there are axes, so it only
            // decides the outcome when NAxis is 0.
            ret = this.ClearIMC();

            // Per axis, the order is: clear, stop and exit filters, pulse width and polarity,
            // encoder off and mode, limits, velocity and acceleration limits, acceleration, a
            // 16-bit parameter, alarm, and enable. A break ends the loop, so a failure at SetAccel
            // on axis 1 leaves axis 0 fully set, axis 1 set up to its velocity limits, and axes 2
            // onward untouched.
            for (int i = 0; i < NAxis; ++i)
            {
                ret = ClearAxis(i);
                if (ret == 0)
                {
                    break;
                }
                //0xfff0代表16位二进制1111 1111 1111 0000前12位1代表有效不想看的--1 1000 0000 0000，后4位全0代表停止返回值都无
                ret = IMC_Pkg.PKG_IMC_SetStopfilt(Handle, 0xfff0, i);
                if (ret == 0)
                {
                    break;
                }
                //突停返回值特征置false相当于停
                ret = IMC_Pkg.PKG_IMC_SetExitfilt(Handle, 0, i);
                if (ret == 0)
                {
                    break;
                }
                ret = SetPulWidth(2500, i);
                if (ret == 0)
                {
                    break;
                }
                ret = SetPulPolar(1, 1, i);
                if (ret == 0)
                {
                    break;
                }
                ret = SetEncpEna(0, i);
                if (ret == 0)
                {
                    break;
                }
                ret = IMC_Pkg.PKG_IMC_SetEncpMode(Handle, 0, 0, i);
                if (ret == 0)
                {
                    break;
                }
                // Called as (1, 0, 1, 0, axis): both limit enables set to 1, both limit polarities
                // set to 0.
                ret = Setlimit(1, 0, 1, 0, i);
                if (ret == 0)
                {
                    break;
                }
                ret = SetVelAccLim(6000.0, 5000.0, i);
                if (ret == 0)
                {
                    break;
                }
                ret = SetAccel(1.0, 1.0, i);
                if (ret == 0)
                {
                    break;
                }
                ret = SetParam16(0x84, 0, i, 0);//  轴到位自动清报警
                if (ret == 0)
                {
                    break;
                }
                ret = SetAlm(0, 0, i);//  Alm低电平有效
                if (ret == 0)
                {
                    break;
                }
                // Enable is the last step, so an axis is only switched on after every other
                // setting on it has returned nonzero.
                ret = SetEna(1, i);
                if (ret == 0)
                {
                    break;
                }
            }
            // ret holds the last call's result, which is 0 only when a step broke the loop or,
            // with no axes, when ClearIMC returned 0.
            if (ret == 0)
            {

                string err = GetFunErr();
                MessageBox.Show("初始化参数异常 \n" + err);
                return false;
            }
            else
            {
                return true;
            }
        }

        public IntPtr GetHandle()
        {
            return Handle;
        }

        public bool IsOpened()
        {
            return Handle != IntPtr.Zero;
        }

        /// <summary>
        /// Passes each AxisConfig field by reference to a single package call and returns null when
        /// that call returns 0, so callers must check for null before reading the settings.
        /// </summary>
        public AxisConfig GetConfig(int axisIdx)
        {
            AxisConfig conf = new AxisConfig();
            int ret = IMC_Pkg.PKG_IMC_GetConfig(Handle, ref conf.PulWidth, ref conf.PulPolar, ref conf.DirPolar, ref conf.Encpena, ref conf.Encpmode, ref conf.Encpdir, ref conf.VelLim, ref conf.Acclim, ref conf.Enabled, ref conf.Plimitena, ref conf.Plimitpolar,
                          ref conf.Nlimitena, ref conf.Nlimitpolar, ref conf.Almena, ref conf.Almpolar, ref conf.INPena, ref conf.INPpolar, axisIdx);

            return ret == 0 ? null : conf;
        }

        public int GetAxisNum()
        {
            return IMC_Pkg.PKG_IMC_GetNaxis(Handle);
        }

        /// <summary>
        /// Relative move with an end velocity of 0 that returns nothing. When CardOpen or CardON is
        /// false it makes no call at all, and otherwise the package result is not passed back.
        /// isWait becomes 1 or 0 for the package.
        /// </summary>
        public void MoveRel(int axis, int pulse, double tgvel, bool isWait, double startVel)
        {
            if (!CardOpen || !CardON)
            {
            }
            else
            {
                int ret = IMC_Pkg.PKG_IMC_MoveDist(Handle, pulse, startVel, 0, tgvel, isWait ? 1 : 0, axis);
                if (ret == 0)
                {
                    string s = GetFunErr();
                }
            }

        }

        /// <summary>
        /// Absolute move with end velocity 0. Like MoveRel, it does nothing when the card flags are
        /// off and discards the package result; the int-returning MoveAbs overload takes an
        /// explicit end velocity and wait flag instead.
        /// </summary>
        public void MoveAbs(int axis, int pos, double tarVel, bool isWait, double startVel)
        {
            if (!CardOpen || !CardON)
            {
            }
            else
            {
                IMC_Pkg.PKG_IMC_MoveAbs(Handle, pos, startVel, 0, tarVel, isWait ? 1 : 0, axis);
            }
        }

        /// <summary>
        /// Sends the point-to-point speed without checking the card flags.
        /// </summary>
        public void SetSpeed(int axis, int speed)
        {
            IMC_Pkg.PKG_IMC_P2Pvel(Handle, speed, axis);
        }



        /// <summary>
        /// Clears both flags and drops the handle without calling the package; afterwards IsOpened
        /// returns false and every guarded method returns 0.
        /// </summary>
        public void OnIMCClosed()
        {
            CardON = false;
            CardOpen = false;
            Handle = IntPtr.Zero;
        }

        /// <summary>
        /// Returns true only when the close call returns exactly 1. CardOpen and the handle are
        /// cleared whatever the result; the handle is the package's, released by its close call.
        /// </summary>
        public bool Close()
        {
            int ret = IMC_Pkg.PKG_IMC_Close(Handle);
            // CardON is left as it was; only CardOpen and the handle are reset here.
            CardOpen = false;
            bool b = ret == 1 ? true : false;
            Handle = IntPtr.Zero;
            return b;
        }

        /// <summary>
        /// Clears CardON first, so guarded methods called meanwhile return 0. It then resets the
        /// config, clears each axis, disables each axis and closes the card. Unlike Close, it
        /// clears CardOpen only when the close call returns nonzero and never resets Handle, so
        /// IsOpened stays true afterwards.
        /// </summary>
        public void CloseImc()
        {
            if (IsOpened())
            {
                CardON = false;
                IMC_Pkg.PKG_IMC_InitCfg(Handle);
                // Both loops use NAxis from InitParam; with NAxis 0 no axis is cleared or
                // disabled.
                for (int i = 0; i < NAxis; ++i)
                {
                    IMC_Pkg.PKG_IMC_ClearAxis(Handle, i);
                }
                //关闭轴使能
                for (int i = 0; i < NAxis; ++i)
                {
                    IMC_Pkg.PKG_IMC_SetEna(Handle, 0, i);
                }

                int ret = IMC_Pkg.PKG_IMC_Close(Handle);
                if (ret != 0) CardOpen = false;
            }
        }

        /// <summary>
        /// Converts the pointer the package returns into a string as ANSI text; InitParam reads it
        /// right after a call returns 0.
        /// </summary>
        public string GetFunErr()
        {
            IntPtr ptr = IMC_Pkg.PKG_IMC_GetFunErrStrA();
            return Marshal.PtrToStringAnsi(ptr);

        }

        /// <summary>
        /// NAxis is passed as the count, so err must hold at least NAxis entries.
        /// </summary>
        public int GetAxisErrorReg(UInt16[] err)
        {
            return IMC_Pkg.PKG_IMC_GetErrorReg(Handle, err, NAxis);
        }

        public string GetRegErrorStrA(UInt16 code)
        {
            IntPtr ptr = IMC_Pkg.PKG_IMC_GetRegErrorStrA(code);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public int FindNetCard(byte[] info, ref int num)
        {
            return IMC_Pkg.PKG_IMC_FindNetCard(info, ref num);
        }

        /// <summary>
        /// Stores the returned handle in Handle, so every later instance call targets this card; a
        /// zero handle leaves IsOpened false.
        /// </summary>
        public IntPtr Open(int netcardsel, int imcid)
        {
            Handle = IMC_Pkg.PKG_IMC_Open(netcardsel, imcid);

            return Handle;
        }

        /// <summary>
        /// Returns the package's handle without assigning Handle, so the instance methods keep
        /// using whatever Handle held before; a caller of this overload must keep the returned
        /// value itself.
        /// </summary>
        public IntPtr Open(int netcardsel, int imcid, int timeout, int openMode)
        {
            return IMC_Pkg.PKG_IMC_OpenX(netcardsel, imcid, timeout, openMode);
        }

        public int InitCfg()
        {
            return IMC_Pkg.PKG_IMC_InitCfg(Handle);
        }

        public int SetEna(int ena, int axis)
        {
            return IMC_Pkg.PKG_IMC_SetEna(Handle, ena, axis);
        }

        /// <summary>
        /// Guarded: returns 0 without any package call when CardOpen or CardON is false, which is
        /// the same value InitParam treats as a failed call.
        /// </summary>
        public int MoveAbs(int pos, double startvel, double endvel, double tgvel, int wait, int axis)
        {
            if (!CardOpen || !CardON)
            {
                return 0;
            }
            else
            {
                return IMC_Pkg.PKG_IMC_MoveAbs(Handle, pos, startvel, endvel, tgvel, wait, axis);
            }

        }

        /// <summary>
        /// Continuous velocity move, guarded by the same card flags as the other motion calls.
        /// </summary>
        public int MoveVel(int axis, double startvel, double tgvel)
        {
            if (!CardOpen || !CardON)
            {
                return 0;
            }
            else
            {
                return IMC_Pkg.PKG_IMC_MoveVel(Handle, startvel, tgvel, axis) ;
            }
        }

        public void StopP2P(int axis)
        {
            IMC_Pkg.PKG_IMC_P2Pstop(Handle, axis);

        }

        /// <summary>
        /// EmStop and LiftEmStop call the same package function with 1 and 0, and neither checks
        /// the card flags, so they still run after CardON has been cleared.
        /// </summary>
        public void EmStop()
        {
            IMC_Pkg.PKG_IMC_Emstop(Handle, 1);
        }

        public void LiftEmStop()
        {
            IMC_Pkg.PKG_IMC_Emstop(Handle, 0);
        }

        public int SetAccel(double accel, double decel, int axis)
        {
            return IMC_Pkg.PKG_IMC_SetAccel(Handle, accel, decel, axis);
        }

        /// <summary>
        /// Homing call guarded by the card flags; every mode argument is handed to the package
        /// unchanged.
        /// </summary>
        public int HomeORG(int orgSW, int dir, int stopmode, int riseEdge, int edir, int reducer, int pos, double hightvel, double lowvel, int wait, int axis)
        {
            if (!CardOpen || !CardON)
            {
                return 0;
            }
            else
            {
                return IMC_Pkg.PKG_IMC_HomeORG(Handle, orgSW, dir, stopmode, riseEdge, edir, reducer, pos, hightvel, lowvel, wait, axis);
            }
        }

        public int StopHomeORG(int axis)
        {
            return (IMC_Pkg.PKG_IMC_HomeStop(Handle, axis));
        }

        public int SetADena(int ena, int ch)
        {
            if (!CardOpen || !CardON)
            {
                return 0;
            }
            else
            {
                return (IMC_Pkg.PKG_IMC_SetADena(Handle, ena, ch));
            }
        }

        /// <summary>
        /// Passes the first element of a one-element array by reference, copies it out to ADdata,
        /// and returns the package result unchanged.
        /// </summary>
        public int GetADdata(ref double ADdata, int ch)
        {
            double[] ad = { 0 };
            int n = IMC_Pkg.PKG_IMC_GetADdata(Handle, ref ad[0], ch);
            ADdata = ad[0];
            return n;
        }

        public int SetDAena(int ena, int ch)
        {
            if (!CardOpen || !CardON)
            {
                return 0;
            }
            else
            {
                return (IMC_Pkg.PKG_IMC_SetDAena(Handle, ena, ch));
            }
        }

        public int SetDAout(double da, int ch)
        {
            if (!CardOpen || !CardON)
            {
                return 0;
            }
            else
            {
                return IMC_Pkg.PKG_IMC_SetDAout(Handle, da, ch);
            }

        }

        public int GetNaxis()
        {
            return IMC_Pkg.PKG_IMC_GetNaxis(Handle);
        }

        public UInt32 GetIMCType()
        {
            return IMC_Pkg.PKG_IMC_GetType(Handle);
        }

        /// <summary>
        /// The bulk readers pass NAxis as the count, so each buffer needs at least NAxis entries:
        /// with NAxis 3, a three-element array. Before InitParam, NAxis is 0.
        /// </summary>
        private int GetEncp(int[] pos)
        {
            return IMC_Pkg.PKG_IMC_GetEncp(Handle, pos, NAxis);
        }

        public int GetCurpos(int[] pos)
        {
            return IMC_Pkg.PKG_IMC_GetCurpos(Handle, pos, NAxis);
        }

        public int GetLogicVel(double[] vel)
        {
            return IMC_Pkg.PKG_IMC_GetLogicVel(Handle, vel, NAxis);
        }

        public int GetMoving(UInt16[] moving)
        {
            return IMC_Pkg.PKG_IMC_GetMoving(Handle, moving, NAxis);
        }

        public int GetAin(UInt16[,] ain)
        {
            return IMC_Pkg.PKG_IMC_GetAin(Handle, ain, NAxis);
        }

        /// <summary>
        /// Sets the stop filter to 0, blocks the calling thread for one second, and clears the
        /// error only if that first call returned 1. It then always restores the 0xfff0 filter that
        /// InitParam applies. It returns the filter call's result when the clear was skipped and
        /// the clear's result otherwise; the restore's result is not checked.
        /// </summary>
        public int ClearError(int axis)
        {
            int ret = IMC_Pkg.PKG_IMC_SetStopfilt(Handle, 0, axis);
            Thread.Sleep(1000);
            if (ret == 1)
            {
                ret = IMC_Pkg.PKG_IMC_ClearError(Handle, axis);
            }
            IMC_Pkg.PKG_IMC_SetStopfilt(Handle, 0xfff0, axis);
            return ret;
        }

        public int SetRecoupRange(int range, int axis)
        {
            if (!CardOpen || !CardON)
            {
                return 0;
            }
            else
            {
                return IMC_Pkg.PKG_IMC_SetRecoupRange(Handle, range, axis);
            }

        }

        /// <summary>
        /// Guarded relative move that, unlike MoveRel, passes an explicit end velocity and returns
        /// the package result.
        /// </summary>
        public int MoveDist(int dist, double startvel, double endvel, double tgvel, int wait, int axis)
        {
            if (!CardOpen || !CardON)
            {
                return 0;
            }
            else
            {
                return IMC_Pkg.PKG_IMC_MoveDist(Handle, dist, startvel, endvel, tgvel, wait, axis);
            }


        }

        public int SetPWMena(int ena, int polar, int ch)
        {
            return IMC_Pkg.PKG_IMC_SetPWMena(Handle, ena, polar, ch);
        }

        public int SetPWMProp(double prop, int ch)
        {
            return IMC_Pkg.PKG_IMC_SetPWMprop(Handle, prop, ch);
        }

        public int SetPWMFreq(double freq, int ch)
        {
            return IMC_Pkg.PKG_IMC_SetPWMfreq(Handle, freq, ch);
        }

        public int SetParamBit(short paramloc, short bit, short val, int axis, int fifo)
        {
            return IMC_Pkg.PKG_IMC_SetParamBit(Handle, paramloc, bit, val, axis, fifo);
        }

        /// <summary>
        /// InitParam calls this with paramloc 0x84, data 0 and fifo 0 for each axis.
        /// </summary>
        public int SetParam16(short paramloc, short data, int axis, int fifo)
        {
            return IMC_Pkg.PKG_IMC_SetParam16(Handle, paramloc, data, axis, fifo);
        }

        public int EnaCapture(int ena, int only, int axis)
        {
            return IMC_Pkg.PKG_IMC_EnaCapture(Handle, ena, only, axis);
        }

        public int Setlimit(int plimEna, int plimPolar, int nlimEna, int nlimPolar, int axis)
        {
            return IMC_Pkg.PKG_IMC_Setlimit(Handle, plimEna, plimPolar, nlimEna, nlimPolar, axis);
        }

        public int SetAlm(int ena, int polar, int axis)
        {
            return IMC_Pkg.PKG_IMC_SetAlm(Handle, ena, polar, axis);
        }

        public int SetINP(int ena, int polar, int axis)
        {
            return IMC_Pkg.PKG_IMC_SetINP(Handle, ena, polar, axis);
        }

        public int SetEmstopPolar(int polar, int axis)
        {
            return IMC_Pkg.PKG_IMC_SetEmstopPolar(Handle, polar, axis);
        }

        public int SetInPolar(int polar, int inPort)
        {
            return IMC_Pkg.PKG_IMC_SetInPolar(Handle, polar, inPort);
        }

        public int SetSmooth(short smooth, int aixs)
        {
            return IMC_Pkg.PKG_IMC_SetSmooth(Handle, smooth, aixs);
        }

        public int SetVelAccLim(double vellim, double acclim, int axis)
        {
            return IMC_Pkg.PKG_IMC_SetVelAccLim(Handle, vellim, acclim, axis);
        }

        public int SetEncpMode(int mode, int dir, int axis)
        {
            return IMC_Pkg.PKG_IMC_SetEncpMode(Handle, mode, dir, axis);
        }

        public int SetEncpEna(int ena, int axis)
        {
            return IMC_Pkg.PKG_IMC_SetEncpEna(Handle, ena, axis);
        }

        public int SetPulPolar(int pul, int dir, int axis)
        {
            return IMC_Pkg.PKG_IMC_SetPulPolar(Handle, pul, dir, axis);
        }

        /// <summary>
        /// InitParam passes 2500 for every axis.
        /// </summary>
        public int SetPulWidth(UInt32 ns, int axis)
        {
            return IMC_Pkg.PKG_IMC_SetPulWidth(Handle, ns, axis);
        }

        public int ClearAxis(int axis)
        {
            return IMC_Pkg.PKG_IMC_ClearAxis(Handle, axis);
        }

        public int ClearIMC()
        {
            return IMC_Pkg.PKG_IMC_ClearIMC(Handle);
        }

        /// <summary>
        /// Same package call as SetRecoupRange, but without the card-flag guard and with its result
        /// discarded.
        /// </summary>
        public void SetErrorRange(int errorMax, int axis)
        {
            IMC_Pkg.PKG_IMC_SetRecoupRange(Handle, errorMax, axis);
        }

        /// <summary>
        /// Unlike the axis readers, no NAxis count is passed for the digital input and output
        /// reads.
        /// </summary>
        public int GetGin(UInt16[] gIn)
        {
            return IMC_Pkg.PKG_IMC_GetGin(Handle, gIn);
        }

        public int GetGOut(UInt16[] gOut)
        {
            return IMC_Pkg.PKG_IMC_GetGout(Handle, gOut);
        }

        /// <summary>
        /// Reads encoder positions with the same package call as the private GetEncp.
        /// </summary>
        public int GetPos(int[] pos)
        {
            return IMC_Pkg.PKG_IMC_GetEncp(Handle, pos, NAxis);
        }

        /// <summary>
        /// Same read as GetADdata, but the package result is dropped, so the caller gets whatever
        /// is left in the freshly zeroed array with no status.
        /// </summary>
        public double GetADval(int index)
        {
            double[] value = new double[1];
            IMC_Pkg.PKG_IMC_GetADdata(Handle, ref value[0], index);
            return value[0];
        }

        /// <summary>
        /// The FIFO control methods take a fifo index and do not check the card flags; only the
        /// Line and MulLine moves are guarded.
        /// </summary>
        public int PFIFOclear(int fifo)
        {
            return IMC_Pkg.PKG_IMC_PFIFOclear(Handle, fifo);
        }

        public int PFIFOstop(int fifo)
        {
            return IMC_Pkg.PKG_IMC_PFIFOstop(Handle, fifo);
        }

        /// <summary>
        /// Guarded like the single-axis moves; the arrays, axisNum, segNum and the fifo index are
        /// handed to the package unchanged.
        /// </summary>
        public int MulLine_Dist(int[] dist, int axisNum, int segNum, double tgvel, double endvel, int wait, int fifo)
        {
            if (!CardOpen || !CardON)
            {
                return 0;
            }
            else
            {
                return IMC_Pkg.PKG_IMC_MulLine_Dist(Handle, dist, axisNum, segNum, tgvel, endvel, wait, fifo);
            }

        }

        public int MulLine_Pos(int[] pos, int axisNum, int segNum, double tgvel, double endvel, int wait, int fifo)
        {
            if (!CardOpen || !CardON)
            {
                return 0;
            }
            else
            {
                return IMC_Pkg.PKG_IMC_MulLine_Pos(Handle, pos, axisNum, segNum, tgvel, endvel, wait, fifo);
            }
        }

        public int Line_Dist(int[] dist, int axisNum, double tgvel, double endvel, int wait, int fifo)
        {
            if (!CardOpen || !CardON)
            {
                return 0;
            }
            else
            {
                return IMC_Pkg.PKG_IMC_Line_Dist(Handle, dist, axisNum, tgvel, endvel, wait, fifo);
            }
        }

        public int Line_Pos(int[] pos, int axisNum, double tgvel, double endvel, int wait, int fifo)
        {
            if (!CardOpen || !CardON)
            {
                return 0;
            }
            else
            {
                return IMC_Pkg.PKG_IMC_Line_Pos(Handle, pos, axisNum, tgvel, endvel, wait, fifo);
            }

        }

        public int SetPFIFOvelMode(int mode, int fifo)
        {
            return IMC_Pkg.PKG_IMC_SetPFIFOvelMode(Handle, mode, fifo);
        }

        public int SetPFIFOaccel(double accel, int fifo)
        {
            return IMC_Pkg.PKG_IMC_SetPFIFOaccel(Handle, accel, fifo);
        }

        public int PFIFOrun(int fifo)
        {
            return IMC_Pkg.PKG_IMC_PFIFOrun(Handle, fifo);
        }

        public int AxisMap(int[] axis, int num, int fifo)
        {
            return IMC_Pkg.PKG_IMC_AxisMap(Handle, axis, num, fifo);
        }

        public int SetOut(int outPort, int data, int fifo)
        {
            return IMC_Pkg.PKG_IMC_SetOut(Handle, outPort, data, fifo);
        }

        /// <summary>
        /// The Fill wrappers take no handle and pass the EventInfo by reference so the package call
        /// can fill it in; InstallEvent is the method here that sends an EventInfo array together
        /// with the handle.
        /// </summary>
        public int AND16i(ref EventInfo info, Int16 EventType, Int16 Src1, Int16 Src1_axis, Int16 data, Int16 dest, Int16 dest_axis)
        {
            return IMC_Pkg.PKG_Fill_AND16i(ref info, EventType, Src1, Src1_axis, data, dest, dest_axis);
        }


        public int SET16(ref EventInfo info, Int16 EventType, Int16 data, Int16 dest, Int16 dest_axis)
        {
            return IMC_Pkg.PKG_Fill_SET16(ref info, EventType, data, dest, dest_axis);
        }

        public int SET32(ref EventInfo info, Int16 EventType, Int32 data, Int16 dest, Int16 dest_axis)
        {
            return IMC_Pkg.PKG_Fill_SET32(ref info, EventType, data, dest, dest_axis);
        }

        public int COP32(ref EventInfo info, Int16 EventType, Int16 Src1, Int16 Src1_axis, Int16 dest, Int16 dest_axis)
        {
            return IMC_Pkg.PKG_Fill_COP32(ref info, EventType, Src1, Src1_axis, dest, dest_axis);
        }

        public int CMP32i(ref EventInfo info, Int16 EventType, Int16 Src1, Int16 Src1_axis, Int32 data, Int16 dest, Int16 dest_axis)
        {
            return IMC_Pkg.PKG_Fill_CMP32i(ref info, EventType, Src1, Src1_axis, data, dest, dest_axis);
        }

        public int COP16(ref EventInfo info, Int16 EventType, Int16 Src1, Int16 Src1_axis, Int16 dest, Int16 dest_axis)
        {
            return IMC_Pkg.PKG_Fill_COP16(ref info, EventType, Src1, Src1_axis, dest, dest_axis);
        }

        public int COP48(ref EventInfo info, Int16 EventType, Int16 Src1, Int16 Src1_axis, Int16 dest, Int16 dest_axis)
        {
            return IMC_Pkg.PKG_Fill_COP48(ref info, EventType, Src1, Src1_axis, dest, dest_axis);
        }

        /// <summary>
        /// EventNum is passed separately from the array, so it must not exceed pEvent.Length.
        /// </summary>
        public int InstallEvent(EventInfo[] pEvent, UInt16 EventNum)
        {
            return IMC_Pkg.PKG_IMC_InstallEvent(Handle, pEvent, EventNum);
        }

        public int StopEvent()
        {
            return IMC_Pkg.PKG_IMC_StopEvent(Handle);
        }

        /// <summary>
        /// 读取控制卡轴状态 paramloc为相应状态区块ADParamX（X为数据起始地址）
        /// </summary>
        /// <param name="paramloc"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public int GetADParam16(short paramloc, ref short data, int axis)
        {
            return IMC_Pkg.PKG_IMC_GetADParam16(Handle, paramloc, ref data, axis);
        }

        public int GetADParam32(short paramloc, ref Int32 data, int axis)
        {
            return IMC_Pkg.PKG_IMC_GetADParam32(Handle, paramloc, ref data, axis);
        }

        /// <summary>
        /// The value comes back through the ref argument, and the return value is the package
        /// status.
        /// </summary>
        public int GetParam16(short paramloc, ref short data, int axis)
        {
            return IMC_Pkg.PKG_IMC_GetParam16(Handle, paramloc, ref data, axis);
        }

        public int GetParam32(short paramloc, ref Int32 data, int axis)
        {
            return IMC_Pkg.PKG_IMC_GetParam32(Handle, paramloc, ref data, axis);
        }

        public int EnaCompen(int ena, int axis)
        {
            return IMC_Pkg.PKG_IMC_EnaCompen(Handle, ena, axis);
        }

        public int SetCompenInfo(double startvel, double endvel, double tgvel, double acc, double dec, int dist, int axis)
        {
            return IMC_Pkg.PKG_IMC_SetCompenInfo(Handle, startvel, endvel, tgvel, acc, dec, dist, axis);
        }

        /// <summary>
        /// 点位运动停止和突停特征值设置
        /// </summary>
        /// <param name="stop"></param>
        /// <param name="axis"></param>
        /// <returns></returns>
        public int SetStopFlit(int stop, int axis)
        {
            return IMC_Pkg.PKG_IMC_SetStopfilt(Handle, stop, axis);
        }

        public int SetExitFlit(int exit, int axis)
        {
            return IMC_Pkg.PKG_IMC_SetExitfilt(Handle, exit, axis);
        }


        /// <summary>
        /// Nested in IMCAPI, so other code refers to it as IMCAPI.OrgStatus; the explicit values 0
        /// to 2 matter when it is cast to or from int.
        /// </summary>
        public enum OrgStatus
        {
            OrgSuccess = 0,
            OrgFail = 1,
            OtherError = 2,
        }
    }
}
