/*
 * Manages one or more IMC motion cards as a single pool of numbered axes. Setup must run in order:
 * SetCardNum sets how many cards are expected, FindPort lists the network card names and creates
 * the card list, Open opens cards until that many succeed, and Init loads each card's parameters
 * and sets NAxis. After setup, each per-axis method splits a global axis number into a card
 * through GetCardIndex and an in-card axis through GetAxisIdx, then calls that card's IMCAPI. The
 * PWM and DA calls go to whichever card sits first in the list, and SetCard1 can change which card
 * that is.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DORVITRO.Common;
using DORVITRO.DataBase;
using DORVITRO.MotionControl.Model;
using DORVITRO.Util;

namespace DORVITRO.MotionControl.IMC
{
    public class IMCControl
    {
        /// <summary>
        /// Passed by ref to FindNetCard, which overwrites it with the count found; Open then loops
        /// over the names read for them.
        /// </summary>
        private int findCardNum = 2;
        /// <summary>
        /// Card names filled by FindPort; Open uses their list positions as the indices it opens.
        /// </summary>
        private List<string> portNames = new List<string>();
        public string card1;
        public bool CardOPEN = false;
        public bool CardON = false;

        //获取当前的速度百分比

        public uint CurSpeed = 0;
        /// <summary>
        /// Axes per card, set by Init; one value serves the numbering of every card.
        /// </summary>
        public int NAxis;
        public int cardNum;
        /// <summary>
        /// Cards in the order Open added them, reordered only by SetCard1; null until FindPort
        /// runs.
        /// </summary>
        private List<IMCAPI> imcList;

        /// <summary>
        /// Replaced with a fresh bag by Init and by every GetStates call.
        /// </summary>
        private ConcurrentBag<ModuleState> states;

        public IMCControl() { }

        /// <summary>
        ///     设置卡的数量
        /// </summary>
        /// <param name="_cardNum"></param>
        public void SetCardNum(int _cardNum)
        {
            cardNum = _cardNum;
        }


        public List<IMCAPI> GetAllIMC()
        {
            return imcList;
        }

        /// <summary>
        ///     获取EPCIO轴对应的API接口
        /// </summary>
        /// <param name="axisNO"></param>
        /// <returns></returns>
        public IMCAPI GetIMC(int axisNO)
        {
            // Uses the card index as the list position; GetCardIndex gives -1 for an axis beyond
            // all cards, and List indexing with -1 throws ArgumentOutOfRangeException.
            return imcList[GetCardIndex(axisNO)];
        }

        /// <summary>
        ///     查找连接到本地的Card
        /// </summary>
        /// <returns></returns>
        public bool FindPort()
        {
            // Replaces any earlier card list, so FindPort must run before Open, which adds to this
            // list.
            imcList = new List<IMCAPI>(cardNum);
            var imc1 = new IMCAPI();
            // 4096 bytes; FindNetCard writes each card name into its own 256-byte slot.
            var name = new byte[1024 * 4];
            var res = imc1.FindNetCard(name, ref findCardNum);
            // A zero result leaves portNames as any earlier call left it.
            if (res != 0)
            {
                portNames.Clear();
                for (var i = 0; i < findCardNum; i++)
                {
                    // Slot i starts at byte i*256, so the second name starts at byte 256; the NUL
                    // padding is stripped after decoding.
                    var s = Encoding.Default.GetString(name, i * 256, 256);
                    portNames.Add(s.Replace("\0", ""));
                }
            }

            return portNames.Count > 0;
        }

        public List<string> GetPort()
        {
            return portNames;
        }

        /// <summary>
        ///     打开端口，依次打开IMC运动控制卡
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            var cardIdx = 0;
            var isSuccess = false;
            // Tries the ports in order; a port that fails to open is skipped and does not use up a
            // card index.
            for (var i = 0; i < portNames.Count; i++)
            {
                var imc = new IMCAPI();
                // A zero handle means the card did not open.
                if (imc.Open(i, 0) != IntPtr.Zero)
                {
                    imc.CardON = imc.CardOpen = true;
                    imc.CardIdx = cardIdx;
                    imc.PortName = portNames[i];
                    imcList.Add(imc);
                    cardIdx++;
                    // Success needs exactly cardNum open cards; with fewer, the loop ends, the
                    // opened cards stay in imcList and false is returned.
                    if (cardIdx == cardNum)
                    {
                        isSuccess = true;
                        break;
                    }
                }
            }

            return isSuccess;
        }

        public bool IsOpen()
        {
            // False before FindPort (null list) and when no card opened.
            if (imcList == null || imcList.Count < 1)
                return false;
            // One closed card makes the whole controller count as closed.
            foreach (var imcItem in imcList)
                if (!imcItem.IsOpened())
                    return false;
            return true;
        }

        public bool Init()
        {
            if (IsOpen())
            {
                foreach (var imc in imcList)
                {
                    if (!imc.InitParam())
                        return false;
                    // Overwritten by each card, so NAxis ends as the last card's count.
                    NAxis = imc.NAxis;
                }

                states = new ConcurrentBag<ModuleState>();
            }
            else
            {
                // Init needs every card open; nothing is initialised otherwise.
                return false;
            }

            return true;
        }

        /// <summary>
        ///     根据轴编号获取卡序号
        /// </summary>
        /// <param name="axisNO"></param>
        /// <returns></returns>
        public int GetCardIndex(int axisNO)
        {
            // Finds the first card whose axis range covers axisNO. With NAxis 16 and two cards,
            // axis 20 fails 1*16>20 but passes 2*16>20, so the card with CardIdx 1 is returned;
            // axis 32 or higher, or a card missing from the list, gives -1.
            for (var i = 1; i <= cardNum; i++)
                if (i * NAxis > axisNO)
                    foreach (var item in imcList)
                        if (item.CardIdx == i - 1)
                            return item.CardIdx;
            return -1;
        }

        /// <summary>
        ///     根据轴编号获取轴序号
        /// </summary>
        /// <param name="axisNO"></param>
        /// <returns></returns>
        public int GetAxisIdx(int axisNO)
        {
            // Axis within its card, for example 20 % 16 = 4; it falls back to 0 before Init sets
            // NAxis.
            return NAxis < 1 ? 0 : axisNO % NAxis;
        }


        public ConcurrentBag<ModuleState> GetStates()
        {
            states = new ConcurrentBag<ModuleState>();
            // Axis numbers run card by card in list order: axis j of imcList[i] is i * NAxis + j.
            for (var i = 0; i < imcList.Count; i++)
                if (imcList[i].IsOpened())
                    for (var j = 0; j < imcList[i].NAxis; j++)
                    {
                        var st = GetState(i * NAxis + j);
                        if (st != null) states.Add(st);
                    }

            // ConcurrentBag keeps no order, so callers should not rely on the sequence of the
            // states.
            return states;
        }

        public ModuleState GetState(int axisNO)
        {
            var st = new ModuleState();
            var imc = imcList[GetCardIndex(axisNO)];
            if (imc.IsOpened())
            {
                var axisCnt = imc.NAxis;

                #region 获取编码器位置

                // Each read fills an array for all axes of the card, and the one axis is picked
                // out afterwards; a 0 return from any of the first four reads ends the method with
                // null.
                var intArray = new int[axisCnt];
                if (imc.GetPos(intArray) == 0)
                    return null;
                var imcAxisIdx = GetAxisIdx(axisNO);
                st.AxisId = imcAxisIdx;
                st.EncPosition = intArray[imcAxisIdx];

                #endregion

                #region 逻辑速度

                var doubArry = new double[axisCnt];
                if (imc.GetLogicVel(doubArry) == 0)
                    return null;
                st.Speed = (int)doubArry[imcAxisIdx];

                #endregion

                #region 轴运动状态

                //获取当前值
                var moveState = new ushort[axisCnt];
                var moveRes = imc.GetMoving(moveState);
                if (moveRes == 0) return null;
                // Only a value of 1 counts as moving.
                st.IsMoving = moveState[imcAxisIdx] == 1 ? true : false;

                #endregion

                #region 正/负限位，原点信号，急停状态及报警信号

                // Six signal columns per axis; columns 0, 1, 2 and 4 are read as positive limit,
                // negative limit, zero and alarm, and each counts as active when it is 0.
                var axisSignalStates = new ushort[imc.NAxis, 6];
                if (imc.GetAin(axisSignalStates) == 0) return null;
                st.IsOnPLim = axisSignalStates[imcAxisIdx, 0] == 0 ? true : false;
                st.IsOnNLim = axisSignalStates[imcAxisIdx, 1] == 0 ? true : false;
                st.IsOnZero = axisSignalStates[imcAxisIdx, 2] == 0 ? true : false;
                st.IsAlarm = axisSignalStates[imcAxisIdx, 4] == 0 ? true : false;

                #endregion

                #region 轴错误状态

                // Reuses the moveState buffer for the error register; if this read returns 0,
                // IsError is left unset.
                if (imc.GetAxisErrorReg(moveState) != 0)
                {
                    var tempCode = moveState[imcAxisIdx];
                    if (tempCode > 0)
                    {
                        st.IsError = true;
                        var desc = imc.GetRegErrorStrA(tempCode).TrimEnd().Replace("，", "");

                        // A code of 26 becomes 0x001A, then a full-width colon, then the card's
                        // description with trailing spaces and full-width commas removed.
                        st.ErrCode = "0x" + tempCode.ToString("X4")
                                     + "：" + desc;
                    }
                    else
                    {
                        st.IsError = false;
                    }
                }

                #endregion

                #region Set Enable

                // Enabled comes from the card's stored config; a null config leaves IsEnabled
                // unset.
                var cfg = imc.GetConfig(imcAxisIdx);
                if (cfg != null)
                    st.IsEnabled = cfg.Enabled == 1 ? true : false;

                #endregion

                return st;
            }
            return null;
        }

        public ushort[] GetAins(int cardIdx)
        {
            var imc = imcList[cardIdx];
            if (imc.IsOpened())
            {
                //获取模拟量信息
                var ains = new ushort[imc.NAxis, 6];
                // Only a return of exactly 1 counts as success here, whereas GetState accepts any
                // nonzero result.
                if (imcList[cardIdx].GetAin(ains) == 1)
                {
                    var vol = new ushort[imc.NAxis];
                    // Returns column 2 of each axis's signal row, the column that GetState reads
                    // as the zero signal.
                    for (var i = 0; i < imc.NAxis; i++) vol[i] = ains[i, 2];
                    return vol;
                }
            }
            return null;
        }

        public ushort[] GetGin(int cardIdx)
        {
            var distIn = new ushort[32];
            // On a failed read the array is still returned, with its first entry set to 10 and the
            // rest 0.
            if (imcList[cardIdx].GetGin(distIn) == 0) distIn[0] = 10;
            return distIn;
        }

        public ushort[] GetGout(int cardIdx)
        {
            var distOut = new ushort[48];
            // The same failure marking applies to the 48 output entries.
            if (imcList[cardIdx].GetGOut(distOut) == 0) distOut[0] = 10;
            return distOut;
        }

        /// <summary>
        /// 轴是否指到原位状态,默认sensor状态为1，根据实际情况修改取反
        /// </summary>
        /// <param name="axisNO"></param>
        /// <returns></returns>
        public bool IsOnZero(int axisNO)
        {
            //获取当前状态
            var state = GetState(axisNO);
            return state.IsOnZero;
        }

        /// <summary>
        /// 设置PWM输出
        /// </summary>
        /// <param name="ena">PWM使能 0：关，1：开。顺时针0 逆时针1</param>
        /// <param name="polar">电平有效类型：0：高电平有效，1：低电平有效</param>
        /// <param name="ch">PWM通道：1：PWM1，2：PWM2</param>
        public bool SetPWMEna(int ena, int polar, int ch)
        {
            // Goes through the static IMCControler, whose IsOpen forwards to its own lazily
            // created IMCControl.
            if (IMCControler.IsOpen())
                return imcList[0].SetPWMena(ena, polar, ch) == 1 ? true : false;

            return false;
        }

        /// <summary>
        /// 设置脉宽比
        /// </summary>
        /// <param name="prop">脉宽比</param>
        /// <param name="ch">PWM通道</param>
        public int SetPWMProp(double prop, int ch)
        {
            if (IMCControler.IsOpen())
                return imcList[0].SetPWMProp(prop, ch);

            return -1;
        }

        /// <summary>
        /// 设置脉冲频率
        /// </summary>
        /// <param name="freq">脉冲频率</param>
        /// <param name="ch">PWM通道</param>
        public int SetPWMFreq(double freq, int ch)
        {
            // Unlike SetPWMEna and SetPWMProp, this makes no open check before the call.
            return imcList[0].SetPWMFreq(freq, ch);
        }

        /// <summary>
        /// 设置DA
        /// </summary>
        /// <param name="ena">DA使能 0：关，1：开</param>
        /// <param name="ch">DA通道：1：DA1，2：DA2</param>
        public int SetDAEna(int ena, int ch)
        {
            return imcList[0].SetDAena(ena, ch);
        }

        /// <summary>
        /// 设置DA数值
        /// </summary>
        /// <param name="da">DA数值,设置范围：-4095~4095</param>
        /// <param name="ch">DA通道：1：DA1，2：DA2</param>
        public int SetDAout(int da, int ch)
        {
            return imcList[0].SetDAout(da, ch);
        }

        /// <summary>
        ///     找原点
        /// </summary>
        /// <param name="axisNO"></param>

        /// <param name="isWait"></param>
        public bool HomeORG(int axisNO, double tagVel, int dir, int edge, bool isWait, double startVel)
        {
            var cardIdx = GetCardIndex(axisNO);
            var axisNoInCard = GetAxisIdx(axisNO);
            // isWait is passed to the card as 1 or 0, and only a return of 1 counts as success.
            return imcList[cardIdx].HomeORG(0, dir, 0, edge, 1, 1, 0, tagVel, startVel, isWait ? 1 : 0, axisNoInCard) == 1 ? true : false;
        }

        /// <summary>
        ///     急停
        /// </summary>
        public void StopAll()
        {
            // Runs in the background and returns at once: every card gets an emergency stop, and
            // 600 ms later every card's emergency stop is lifted.
            Task.Run(() =>
            {
                foreach (var imc in imcList) imc.EmStop();
                Thread.Sleep(600);
                foreach (var imc in imcList) imc.LiftEmStop();
            });
        }

        public void StopHomeORG(int axisNO)
        {
            imcList[GetCardIndex(axisNO)].StopHomeORG(GetAxisIdx(axisNO));
        }

        /// <summary>
        ///     相对运动
        /// </summary>
        /// <param name="axisNO"></param>
        /// <param name="pulse">脉冲值</param>
        /// <param name="tagVel"></param>
        /// <param name="isWait"></param>
        public void MoveRel(int axisNO, int pulse, double tagVel, bool isWait, double startVel)
        {
            var cardIdx = GetCardIndex(axisNO);
            var axisNoInCard = GetAxisIdx(axisNO);
            imcList[cardIdx].MoveRel(axisNoInCard, pulse, tagVel, isWait, startVel);
        }

        /// <summary>
        ///     绝对运动
        /// </summary>
        /// <param name="axisNO"></param>
        /// <param name="pos"></param>
        /// <param name="tagVel"></param>
        /// <param name="isWait"></param>
        public void MoveAbs(int axisNO, int pos, double tagVel, bool isWait, double startVel)
        {
            var cardIdx = GetCardIndex(axisNO);
            var axisNoInCard = GetAxisIdx(axisNO);
            imcList[cardIdx].MoveAbs(axisNoInCard, pos, tagVel, isWait, startVel);
        }

        /// <summary>
        /// 速度模式
        /// </summary>
        /// <param name="axisNO">目标轴</param>
        /// <param name="startSpeed">起始速度</param>
        /// <param name="targetSpeed">目标速度</param>
        /// <returns></returns>
        public bool MoveVel(int axisNO, double startSpeed, double targetSpeed)
        {
            var cardIdx = GetCardIndex(axisNO);
            var axisNoInCard = GetAxisIdx(axisNO);
            return imcList[cardIdx].MoveVel(axisNoInCard, startSpeed, targetSpeed) == 1;
        }

        public void SetSpeed(int axisNO, int speed)
        {
            var cardIdx = GetCardIndex(axisNO);
            var axisNoInCard = GetAxisIdx(axisNO);
            imcList[cardIdx].SetSpeed(axisNoInCard, speed);
        }

        public int GetAxisNum()
        {
            return NAxis;
        }

        public bool SetOut(int cardIdx, int port, int data)
        {
            return imcList[cardIdx].SetOut(port, data, 1) == 1;
        }

        public void SetCard1(string portName)
        {
            // Moves the card with this port name to the front, which makes it the target of the
            // PWM and DA calls and of IMCControler.SetOut; nothing changes when the card is
            // already first or is not found.
            var idx = imcList.FindIndex(it => it.PortName == portName);
            if (idx == 0) return;
            if (idx > -1)
            {
                var imc1 = imcList[idx];
                imcList.RemoveAt(idx);
                imcList.Insert(0, imc1);
            }
        }

        /// <summary>
        ///     运动学错误清除
        /// </summary>
        /// <param name="axisNO"></param>
        /// <returns></returns>
        public bool ClearError(int axisNO)
        {
            var cardIdx = GetCardIndex(axisNO);
            var axisNoInCard = GetAxisIdx(axisNO);

            return imcList[cardIdx].ClearError(axisNoInCard) == 1;
        }

        public AxisConfig GetConfig(int axisNO)
        {
            var cardIdx = GetCardIndex(axisNO);
            var axisNoInCard = GetAxisIdx(axisNO);

            return imcList[cardIdx].GetConfig(axisNoInCard);
        }


        public bool ClearIMC(int axisNO)
        {
            var cardIdx = GetCardIndex(axisNO);
            return imcList[cardIdx].ClearIMC() == 1;
        }

        public bool ClearAllIMC()
        {
            var res = true;
            // Clears every card even after one fails; the result is false if any card returned 0.
            foreach (var item in imcList)
                if (item.ClearIMC() == 0)
                    res = false;
            return res;
        }

        public bool ClearAxis(int axisNO)
        {
            var cardIdx = GetCardIndex(axisNO);
            return imcList[cardIdx].ClearAxis(GetAxisIdx(axisNO)) == 1;
        }

        public void OnIMCClose()
        {
            foreach (var imc in imcList)
                imc.OnIMCClosed();
        }

        public bool Close()
        {
            var res = true;
            foreach (var imc in imcList)
                if (!imc.Close())
                    res = false;
            // The list is emptied even if a close failed, so IsOpen then returns false; Open can
            // refill it from the names FindPort kept.
            imcList.Clear();
            return res;
        }
    }
}
