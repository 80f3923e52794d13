// Stand-in for imcpkg (the IMC network motion-card SDK, not served here): two simulated cards of 4 axes each.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

// The two structs sit in the global namespace: there IMCAPI finds EventInfo before its usings, where
// System.Reflection.EventInfo would make the name ambiguous.

/// <summary>Multi-read descriptor; no caller reads its fields.</summary>
public struct WR_MUL_DES
{
}

/// <summary>Event entry built by the PKG_Fill_* calls; no caller reads its fields.</summary>
public struct EventInfo
{
}

namespace imcpkg
{
    /// <summary>
    /// The card calls IMCAPI makes. Each call takes a handle from PKG_IMC_Open: an unknown handle or
    /// axis fails with 0 and leaves its text for PKG_IMC_GetFunErrStrA. Moves end at once.
    /// </summary>
    public static class IMC_Pkg
    {
        private const int CardCount = 2, NAxes = 4, NIn = 32, NOut = 48;
        /// <summary>Error register bits set when a move is refused.</summary>
        private const ushort ErrDisabled = 0x0001, ErrEmstop = 0x0002;

        private class Cfg
        {
            public uint PulWidth;
            public int PulPolar, DirPolar, Encpena, Encpmode, Encpdir, Enabled, Plimitena, Plimitpolar,
                Nlimitena, Nlimitpolar, Almena, Almpolar, INPena, INPpolar;
            public double VelLim, Acclim;
        }

        private class Axis
        {
            public Card Card;
            public Cfg Cfg = new Cfg();
            /// <summary>The origin switch sits 1000 pulses below where the axis powers up.</summary>
            public int Pos, Org = -1000;
            public double Vel;
            public bool Moving;
            public ushort Err;
            public Dictionary<short, short> Param = new Dictionary<short, short>();
        }

        private class Card
        {
            public Axis[] Axes = new Axis[NAxes];
            public ushort[] Gin = new ushort[NIn], Gout = new ushort[NOut];
            public bool Emstop;
            public double[] DA = new double[3], PWMprop = new double[3], PWMfreq = new double[3];
            public int[] DAena = new int[3], PWMena = new int[3], PWMpolar = new int[3];
            public Dictionary<int, int[]> Map = new Dictionary<int, int[]>();

            public Card()
            {
                for (int i = 0; i < NAxes; i++)
                {
                    Axes[i] = new Axis { Card = this };
                }
            }
        }

        private static readonly Card[] cards = { new Card(), new Card() };
        private static readonly ConcurrentDictionary<IntPtr, Card> open = new ConcurrentDictionary<IntPtr, Card>();
        private static readonly ConcurrentDictionary<string, IntPtr> texts = new ConcurrentDictionary<string, IntPtr>();
        private static int found;
        private static string lastError = "no error";

        private static int Fail(string text)
        {
            lastError = text;
            return 0;
        }

        /// <summary>The text as a kept-alive ANSI string: one allocation per distinct text.</summary>
        private static IntPtr Ansi(string text) => texts.GetOrAdd(text, Marshal.StringToHGlobalAnsi);

        private static Card C(IntPtr h)
        {
            Card c;
            if (open.TryGetValue(h, out c))
            {
                return c;
            }
            Fail("invalid card handle 0x" + h.ToString("X"));
            return null;
        }

        private static Axis A(IntPtr h, int axis)
        {
            var c = C(h);
            if (c != null && (axis < 0 || axis >= NAxes))
            {
                Fail("axis " + axis + " out of range");
                return null;
            }
            return c?.Axes[axis];
        }

        private static int Do(IntPtr h, Action<Card> act)
        {
            var c = C(h);
            if (c == null) return 0;
            act(c);
            return 1;
        }

        private static int Do(IntPtr h, int axis, Action<Axis> act)
        {
            var a = A(h, axis);
            if (a == null) return 0;
            act(a);
            return 1;
        }

        private static int Read<T>(IntPtr h, T[] dest, int naxis, Func<Axis, T> get)
        {
            return Do(h, c =>
            {
                for (int i = 0; i < Math.Min(naxis, NAxes); i++) dest[i] = get(c.Axes[i]);
            });
        }

        /// <summary>Stops the axis, then runs the move if the axis is enabled and no emergency stop holds.</summary>
        private static int Move(IntPtr h, int axis, Action<Axis> act)
        {
            var a = A(h, axis);
            if (a == null) return 0;
            var why = a.Cfg.Enabled == 0 ? ErrDisabled : a.Card.Emstop ? ErrEmstop : (ushort)0;
            if (why != 0)
            {
                a.Err |= why;
                return Fail("axis " + axis + ": " + RegText(why));
            }
            a.Moving = false;
            a.Vel = 0;
            act(a);
            return 1;
        }

        /// <summary>Moves the axes mapped to the FIFO segment by segment (to positions, or by distances).</summary>
        private static int Line(IntPtr h, int[] v, int num, int seg, bool dist, int fifo)
        {
            var c = C(h);
            int[] map;
            if (c == null) return 0;
            if (!c.Map.TryGetValue(fifo, out map) || map.Length < num) return Fail("fifo " + fifo + " has no axis map");
            for (int s = 0; s < seg; s++)
                for (int k = 0; k < num; k++)
                    if (Move(h, map[k], a => a.Pos = dist ? a.Pos + v[s * num + k] : v[s * num + k]) == 0) return 0;
            return 1;
        }

        private static string RegText(ushort code)
        {
            var s = new StringBuilder();
            if ((code & ErrDisabled) != 0) s.Append("axis not enabled ");
            if ((code & ErrEmstop) != 0) s.Append("emergency stop ");
            if ((code & ~(ErrDisabled | ErrEmstop)) != 0) s.Append("unknown error ");
            return s.ToString().TrimEnd();
        }

        private static short P(Axis a, int loc)
        {
            short v;
            return a.Param.TryGetValue((short)loc, out v) ? v : (short)0;
        }

        /// <summary>Writes the card names in 256-byte slots of info and their count to num.</summary>
        public static int PKG_IMC_FindNetCard(byte[] info, ref int num)
        {
            Array.Clear(info, 0, Math.Min(info.Length, CardCount * 256));
            for (int i = 0; i < CardCount; i++)
            {
                var name = Encoding.ASCII.GetBytes("IMC-SIM-" + i);
                Array.Copy(name, 0, info, i * 256, name.Length);
            }
            found = num = CardCount;
            return 1;
        }

        /// <summary>A new handle to found card netcardsel, or IntPtr.Zero.</summary>
        public static IntPtr PKG_IMC_Open(int netcardsel, int imcid)
        {
            if (netcardsel < 0 || netcardsel >= found)
            {
                Fail("no card " + netcardsel);
                return IntPtr.Zero;
            }
            var h = Marshal.AllocHGlobal(1);
            open[h] = cards[netcardsel];
            return h;
        }

        public static IntPtr PKG_IMC_OpenX(int netcardsel, int imcid, int timeout, int openMode) => PKG_IMC_Open(netcardsel, imcid);

        /// <summary>Forgets the handle and frees it.</summary>
        public static int PKG_IMC_Close(IntPtr h)
        {
            Card c;
            if (!open.TryRemove(h, out c)) return Fail("invalid card handle 0x" + h.ToString("X"));
            Marshal.FreeHGlobal(h);
            return 1;
        }

        public static IntPtr PKG_IMC_GetFunErrStrA() => Ansi(lastError);
        public static IntPtr PKG_IMC_GetRegErrorStrA(ushort code) => Ansi(RegText(code));
        public static int PKG_IMC_GetNaxis(IntPtr h) => C(h) == null ? 0 : NAxes;
        /// <summary>The simulated cards give their axis count as their type.</summary>
        public static uint PKG_IMC_GetType(IntPtr h) => C(h) == null ? 0u : NAxes;

        /// <summary>Resets every axis's configuration (disabling it).</summary>
        public static int PKG_IMC_InitCfg(IntPtr h) => Do(h, c => Array.ForEach(c.Axes, a => a.Cfg = new Cfg()));
        public static int PKG_IMC_ClearIMC(IntPtr h) => Do(h, c => Array.ForEach(c.Axes, a => { a.Err = 0; a.Moving = false; a.Vel = 0; }));
        public static int PKG_IMC_ClearAxis(IntPtr h, int axis) => Do(h, axis, a => { a.Err = 0; a.Moving = false; a.Vel = 0; });
        public static int PKG_IMC_ClearError(IntPtr h, int axis) => Do(h, axis, a => a.Err = 0);

        public static int PKG_IMC_GetConfig(IntPtr h, ref uint pulWidth, ref int pulPolar, ref int dirPolar, ref int encpena, ref int encpmode, ref int encpdir,
            ref double velLim, ref double accLim, ref int enabled, ref int plimitena, ref int plimitpolar, ref int nlimitena, ref int nlimitpolar,
            ref int almena, ref int almpolar, ref int inpena, ref int inppolar, int axis)
        {
            var a = A(h, axis);
            if (a == null) return 0;
            var f = a.Cfg;
            pulWidth = f.PulWidth; pulPolar = f.PulPolar; dirPolar = f.DirPolar;
            encpena = f.Encpena; encpmode = f.Encpmode; encpdir = f.Encpdir;
            velLim = f.VelLim; accLim = f.Acclim; enabled = f.Enabled;
            plimitena = f.Plimitena; plimitpolar = f.Plimitpolar; nlimitena = f.Nlimitena; nlimitpolar = f.Nlimitpolar;
            almena = f.Almena; almpolar = f.Almpolar; inpena = f.INPena; inppolar = f.INPpolar;
            return 1;
        }

        public static int PKG_IMC_SetEna(IntPtr h, int ena, int axis) => Do(h, axis, a => a.Cfg.Enabled = ena);
        public static int PKG_IMC_SetPulWidth(IntPtr h, uint ns, int axis) => Do(h, axis, a => a.Cfg.PulWidth = ns);
        public static int PKG_IMC_SetPulPolar(IntPtr h, int pul, int dir, int axis) => Do(h, axis, a => { a.Cfg.PulPolar = pul; a.Cfg.DirPolar = dir; });
        public static int PKG_IMC_SetEncpEna(IntPtr h, int ena, int axis) => Do(h, axis, a => a.Cfg.Encpena = ena);
        public static int PKG_IMC_SetEncpMode(IntPtr h, int mode, int dir, int axis) => Do(h, axis, a => { a.Cfg.Encpmode = mode; a.Cfg.Encpdir = dir; });
        public static int PKG_IMC_SetVelAccLim(IntPtr h, double vellim, double acclim, int axis) => Do(h, axis, a => { a.Cfg.VelLim = vellim; a.Cfg.Acclim = acclim; });
        public static int PKG_IMC_Setlimit(IntPtr h, int plimEna, int plimPolar, int nlimEna, int nlimPolar, int axis)
            => Do(h, axis, a => { a.Cfg.Plimitena = plimEna; a.Cfg.Plimitpolar = plimPolar; a.Cfg.Nlimitena = nlimEna; a.Cfg.Nlimitpolar = nlimPolar; });
        public static int PKG_IMC_SetAlm(IntPtr h, int ena, int polar, int axis) => Do(h, axis, a => { a.Cfg.Almena = ena; a.Cfg.Almpolar = polar; });
        public static int PKG_IMC_SetINP(IntPtr h, int ena, int polar, int axis) => Do(h, axis, a => { a.Cfg.INPena = ena; a.Cfg.INPpolar = polar; });

        // Settings nothing reads back: the handle and axis are checked.
        public static int PKG_IMC_SetAccel(IntPtr h, double accel, double decel, int axis) => Do(h, axis, a => { });
        public static int PKG_IMC_SetStopfilt(IntPtr h, int stop, int axis) => Do(h, axis, a => { });
        public static int PKG_IMC_SetExitfilt(IntPtr h, int exit, int axis) => Do(h, axis, a => { });
        public static int PKG_IMC_SetSmooth(IntPtr h, short smooth, int axis) => Do(h, axis, a => { });
        public static int PKG_IMC_SetRecoupRange(IntPtr h, int range, int axis) => Do(h, axis, a => { });
        public static int PKG_IMC_SetEmstopPolar(IntPtr h, int polar, int axis) => Do(h, axis, a => { });
        public static int PKG_IMC_EnaCapture(IntPtr h, int ena, int only, int axis) => Do(h, axis, a => { });
        public static int PKG_IMC_EnaCompen(IntPtr h, int ena, int axis) => Do(h, axis, a => { });
        public static int PKG_IMC_SetCompenInfo(IntPtr h, double startvel, double endvel, double tgvel, double acc, double dec, int dist, int axis) => Do(h, axis, a => { });
        public static int PKG_IMC_SetInPolar(IntPtr h, int polar, int inPort) => Do(h, c => { });
        public static int PKG_IMC_SetPFIFOvelMode(IntPtr h, int mode, int fifo) => Do(h, c => { });
        public static int PKG_IMC_SetPFIFOaccel(IntPtr h, double accel, int fifo) => Do(h, c => { });
        public static int PKG_IMC_PFIFOclear(IntPtr h, int fifo) => Do(h, c => { });
        public static int PKG_IMC_PFIFOstop(IntPtr h, int fifo) => Do(h, c => { });
        public static int PKG_IMC_PFIFOrun(IntPtr h, int fifo) => Do(h, c => { });
        public static int PKG_IMC_InstallEvent(IntPtr h, EventInfo[] pEvent, ushort eventNum) => Do(h, c => { });
        public static int PKG_IMC_StopEvent(IntPtr h) => Do(h, c => { });

        /// <summary>Parameters: 16-bit words per axis; a 32-bit value is the word at paramloc (low) and the next.</summary>
        public static int PKG_IMC_SetParam16(IntPtr h, short paramloc, short data, int axis, int fifo) => Do(h, axis, a => a.Param[paramloc] = data);
        public static int PKG_IMC_SetParamBit(IntPtr h, short paramloc, short bit, short val, int axis, int fifo)
            => Do(h, axis, a => a.Param[paramloc] = (short)(val != 0 ? (ushort)P(a, paramloc) | 1 << bit : P(a, paramloc) & ~(1 << bit)));
        public static int PKG_IMC_GetParam16(IntPtr h, short paramloc, ref short data, int axis)
        {
            var a = A(h, axis);
            if (a == null) return 0;
            data = P(a, paramloc);
            return 1;
        }
        public static int PKG_IMC_GetParam32(IntPtr h, short paramloc, ref int data, int axis)
        {
            var a = A(h, axis);
            if (a == null) return 0;
            data = (ushort)P(a, paramloc) | P(a, paramloc + 1) << 16;
            return 1;
        }

        /// <summary>The status area is not simulated: it reads 0.</summary>
        public static int PKG_IMC_GetADParam16(IntPtr h, short paramloc, ref short data, int axis)
        {
            data = 0;
            return A(h, axis) == null ? 0 : 1;
        }
        public static int PKG_IMC_GetADParam32(IntPtr h, short paramloc, ref int data, int axis)
        {
            data = 0;
            return A(h, axis) == null ? 0 : 1;
        }

        public static int PKG_IMC_MoveAbs(IntPtr h, int pos, double startvel, double endvel, double tgvel, int wait, int axis) => Move(h, axis, a => a.Pos = pos);
        public static int PKG_IMC_MoveDist(IntPtr h, int dist, double startvel, double endvel, double tgvel, int wait, int axis) => Move(h, axis, a => a.Pos += dist);
        public static int PKG_IMC_MoveVel(IntPtr h, double startvel, double tgvel, int axis) => Move(h, axis, a => { a.Moving = true; a.Vel = tgvel; });
        /// <summary>Changes the speed of a running move.</summary>
        public static int PKG_IMC_P2Pvel(IntPtr h, int tgvel, int axis) => Do(h, axis, a => a.Vel = a.Moving ? tgvel : 0);
        public static int PKG_IMC_P2Pstop(IntPtr h, int axis) => Do(h, axis, a => { a.Moving = false; a.Vel = 0; });
        /// <summary>Goes to the origin switch, which then reads active (low), and sets the position there to pos.</summary>
        public static int PKG_IMC_HomeORG(IntPtr h, int orgSW, int dir, int stopmode, int riseEdge, int edir, int reducer, int pos, double hightvel, double lowvel, int wait, int axis)
            => Move(h, axis, a => a.Pos = a.Org = pos);
        public static int PKG_IMC_HomeStop(IntPtr h, int axis) => Do(h, axis, a => { a.Moving = false; a.Vel = 0; });
        /// <summary>stop 1 stops every axis and refuses moves until stop 0.</summary>
        public static int PKG_IMC_Emstop(IntPtr h, int stop) => Do(h, c =>
        {
            c.Emstop = stop != 0;
            if (c.Emstop) Array.ForEach(c.Axes, a => { a.Moving = false; a.Vel = 0; });
        });

        public static int PKG_IMC_AxisMap(IntPtr h, int[] axis, int num, int fifo) => Do(h, c => c.Map[fifo] = (int[])axis.Clone());
        public static int PKG_IMC_Line_Pos(IntPtr h, int[] pos, int axisNum, double tgvel, double endvel, int wait, int fifo) => Line(h, pos, axisNum, 1, false, fifo);
        public static int PKG_IMC_Line_Dist(IntPtr h, int[] dist, int axisNum, double tgvel, double endvel, int wait, int fifo) => Line(h, dist, axisNum, 1, true, fifo);
        public static int PKG_IMC_MulLine_Pos(IntPtr h, int[] pos, int axisNum, int segNum, double tgvel, double endvel, int wait, int fifo) => Line(h, pos, axisNum, segNum, false, fifo);
        public static int PKG_IMC_MulLine_Dist(IntPtr h, int[] dist, int axisNum, int segNum, double tgvel, double endvel, int wait, int fifo) => Line(h, dist, axisNum, segNum, true, fifo);

        /// <summary>The encoder follows the command position.</summary>
        public static int PKG_IMC_GetEncp(IntPtr h, int[] pos, int naxis) => Read(h, pos, naxis, a => a.Pos);
        public static int PKG_IMC_GetCurpos(IntPtr h, int[] pos, int naxis) => Read(h, pos, naxis, a => a.Pos);
        public static int PKG_IMC_GetLogicVel(IntPtr h, double[] vel, int naxis) => Read(h, vel, naxis, a => a.Vel);
        public static int PKG_IMC_GetMoving(IntPtr h, ushort[] moving, int naxis) => Read(h, moving, naxis, a => (ushort)(a.Moving ? 1 : 0));
        public static int PKG_IMC_GetErrorReg(IntPtr h, ushort[] err, int naxis) => Read(h, err, naxis, a => a.Err);

        /// <summary>6 inputs per axis, active low (0 +limit, 1 -limit, 2 origin, 4 alarm): only the origin switch is ever on.</summary>
        public static int PKG_IMC_GetAin(IntPtr h, ushort[,] ain, int naxis) => Do(h, c =>
        {
            for (int i = 0; i < Math.Min(naxis, NAxes); i++)
                for (int k = 0; k < 6; k++)
                    ain[i, k] = (ushort)(k == 2 && c.Axes[i].Pos == c.Axes[i].Org ? 0 : 1);
        });

        public static int PKG_IMC_GetGin(IntPtr h, ushort[] gIn) => Do(h, c => Array.Copy(c.Gin, gIn, Math.Min(NIn, gIn.Length)));
        public static int PKG_IMC_GetGout(IntPtr h, ushort[] gOut) => Do(h, c => Array.Copy(c.Gout, gOut, Math.Min(NOut, gOut.Length)));
        /// <summary>outPort counts from 1.</summary>
        public static int PKG_IMC_SetOut(IntPtr h, int outPort, int data, int fifo)
        {
            var c = C(h);
            if (c == null) return 0;
            if (outPort < 1 || outPort > NOut) return Fail("output " + outPort + " out of range");
            c.Gout[outPort - 1] = (ushort)(data != 0 ? 1 : 0);
            return 1;
        }

        private static int Ch(IntPtr h, int ch, Action<Card> act)
        {
            if (C(h) == null) return 0;
            return ch < 0 || ch > 2 ? Fail("channel " + ch + " out of range") : Do(h, act);
        }

        public static int PKG_IMC_SetPWMena(IntPtr h, int ena, int polar, int ch) => Ch(h, ch, c => { c.PWMena[ch] = ena; c.PWMpolar[ch] = polar; });
        public static int PKG_IMC_SetPWMprop(IntPtr h, double prop, int ch) => Ch(h, ch, c => c.PWMprop[ch] = prop);
        public static int PKG_IMC_SetPWMfreq(IntPtr h, double freq, int ch) => Ch(h, ch, c => c.PWMfreq[ch] = freq);
        public static int PKG_IMC_SetDAena(IntPtr h, int ena, int ch) => Ch(h, ch, c => c.DAena[ch] = ena);
        public static int PKG_IMC_SetDAout(IntPtr h, double da, int ch) => Ch(h, ch, c => c.DA[ch] = da);
        public static int PKG_IMC_SetADena(IntPtr h, int ena, int ch) => Ch(h, ch, c => { });
        /// <summary>No analog source is wired to the simulated inputs: they read 0.</summary>
        public static int PKG_IMC_GetADdata(IntPtr h, ref double data, int ch)
        {
            data = 0;
            return Ch(h, ch, c => { });
        }

        // Event entries are only built in memory: nothing to fill.
        public static int PKG_Fill_AND16i(ref EventInfo info, short eventType, short src1, short src1Axis, short data, short dest, short destAxis) => 1;
        public static int PKG_Fill_SET16(ref EventInfo info, short eventType, short data, short dest, short destAxis) => 1;
        public static int PKG_Fill_SET32(ref EventInfo info, short eventType, int data, short dest, short destAxis) => 1;
        public static int PKG_Fill_COP32(ref EventInfo info, short eventType, short src1, short src1Axis, short dest, short destAxis) => 1;
        public static int PKG_Fill_CMP32i(ref EventInfo info, short eventType, short src1, short src1Axis, int data, short dest, short destAxis) => 1;
        public static int PKG_Fill_COP16(ref EventInfo info, short eventType, short src1, short src1Axis, short dest, short destAxis) => 1;
        public static int PKG_Fill_COP48(ref EventInfo info, short eventType, short src1, short src1Axis, short dest, short destAxis) => 1;
    }
}
