// Stand-in for the servo drives on the serial line (not served here): four axis drives (slaves 1-4),
// the light board (slave 5) and the centrifuge/PWM board (slave 6), answering Modbus RTU on a pseudo-terminal.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ServoDrive
{
    /// <summary>
    /// Opens a pseudo-terminal, prints the path of its terminal end (the serial port to give the
    /// master; a link to it is made at the path given as argument, if any) and answers the requests
    /// on it until it is killed or its parent process ends.
    /// </summary>
    public static class Program
    {
        private class Axis
        {
            public ushort[] Holding = new ushort[64];
            public double Position;
            public bool Enabled, OnOrigin, Relative, Running;
            public DateTime Since;
        }

        private static readonly Axis[] axes = new Axis[5];
        private static readonly bool[] coils = new bool[16];
        private static readonly ushort[] centrifuge = new ushort[1100];

        public static void Main(string[] args)
        {
            for (int i = 1; i <= 4; i++)
            {
                axes[i] = new Axis();
                axes[i].Holding[31] = (ushort)i;          // axis number
                axes[i].Holding[34] = 4;                  // microstep index (16)
                axes[i].Holding[41] = (ushort)(100 + i);  // model, told apart per drive
            }
            // The ratios PPMode reads, low word first: 1310720 / 128 = 10240 and 2500 / 250 = 10.
            new ushort[] { 0, 20, 128, 0 }.CopyTo(centrifuge, 1030);
            new ushort[] { 2500, 0, 250, 0 }.CopyTo(centrifuge, 1038);

            int fd = OpenPty(out string path);
            if (args.Length > 0)
            {
                unlink(args[0]);
                symlink(path, args[0]);
            }
            Console.WriteLine(path);
            int parent = getppid();
            new Thread(() => { while (getppid() == parent) Thread.Sleep(300); Environment.Exit(0); }) { IsBackground = true }.Start();
            Serve(fd);
        }

        /// <summary>
        /// Opens a pseudo-terminal pair in raw mode and returns the controlling end; the terminal end
        /// (path) stays open here too, so the line holds while a master closes and reopens it.
        /// </summary>
        public static int OpenPty(out string path)
        {
            int fd = posix_openpt(O_RDWR | O_NOCTTY);
            if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0)
            {
                throw new InvalidOperationException("no pseudo-terminal");
            }
            path = Marshal.PtrToStringAnsi(ptsname(fd));
            int terminal = open(path, O_RDWR | O_NOCTTY);
            var termios = new byte[64];
            tcgetattr(terminal, termios);
            cfmakeraw(termios);
            tcsetattr(terminal, 0, termios);
            return fd;
        }

        /// <summary>
        /// Reads request frames and writes the replies; a frame with a bad CRC or an unknown function
        /// is dropped, as the line's drives would.
        /// </summary>
        private static void Serve(int fd)
        {
            var buffer = new byte[1024];
            var chunk = new byte[256];
            int count = 0;
            while (true)
            {
                int n = (int)read(fd, chunk, (IntPtr)chunk.Length);
                if (n <= 0)
                {
                    return;
                }
                Array.Copy(chunk, 0, buffer, count, Math.Min(n, buffer.Length - count));
                count = Math.Min(count + n, buffer.Length);
                while (count >= 2)
                {
                    byte function = buffer[1];
                    int length = function == 16 ? (count >= 7 ? 9 + buffer[6] : 0) : (Array.IndexOf(new byte[] { 1, 3, 4, 5, 6 }, function) >= 0 ? 8 : -1);
                    if (length < 0 || (length > 0 && count >= length && Crc(buffer, length - 2) != (buffer[length - 2] | buffer[length - 1] << 8)))
                    {
                        count = 0;
                    }
                    if (length <= 0 || count < length)
                    {
                        break;
                    }
                    var reply = Answer(buffer);
                    if (reply != null)
                    {
                        AppendCrc(reply);
                        write(fd, reply, (IntPtr)reply.Length);
                    }
                    Array.Copy(buffer, length, buffer, 0, count - length);
                    count -= length;
                }
            }
        }

        /// <summary>
        /// The reply to one request frame without its CRC, or null for a slave not on the line.
        /// </summary>
        private static byte[] Answer(byte[] f)
        {
            byte slave = f[0], function = f[1];
            int start = f[2] << 8 | f[3], value = f[4] << 8 | f[5];
            if (slave < 1 || slave > 6)
            {
                return null;
            }
            var axis = slave <= 4 ? axes[slave] : null;
            var table = axis != null ? axis.Holding : slave == 6 ? centrifuge : null;
            switch (function)
            {
                case 1:
                    if (slave != 5) return Error(f, 1);
                    if (start + value > coils.Length) return Error(f, 2);
                    var bits = new byte[3 + (value + 7) / 8 + 2];
                    bits[2] = (byte)((value + 7) / 8);
                    for (int i = 0; i < value; i++)
                    {
                        bits[3 + i / 8] |= (byte)((coils[start + i] ? 1 : 0) << (i % 8));
                    }
                    return Head(f, bits);
                case 3:
                case 4:
                    var registers = function == 3 ? table : axis != null ? Inputs(axis) : null;
                    if (registers == null) return Error(f, 1);
                    if (start + value > registers.Length) return Error(f, 2);
                    var words = new byte[3 + value * 2 + 2];
                    words[2] = (byte)(value * 2);
                    for (int i = 0; i < value; i++)
                    {
                        words[3 + i * 2] = (byte)(registers[start + i] >> 8);
                        words[4 + i * 2] = (byte)registers[start + i];
                    }
                    return Head(f, words);
                case 5:
                    if (slave != 5) return Error(f, 1);
                    if (start >= coils.Length) return Error(f, 2);
                    if (value != 0xFF00 && value != 0) return Error(f, 3);
                    coils[start] = value != 0;
                    return Head(f, new byte[8]);
                case 6:
                case 16:
                    int number = function == 6 ? 1 : value;
                    if (table == null) return Error(f, 1);
                    if (function == 16 && f[6] != number * 2) return Error(f, 3);
                    if (start + number > table.Length) return Error(f, 2);
                    for (int i = 0; i < number; i++)
                    {
                        table[start + i] = function == 6 ? (ushort)value : (ushort)(f[7 + i * 2] << 8 | f[8 + i * 2]);
                    }
                    if (axis != null && !Apply(axis, start, number)) return Error(f, 3);
                    return Head(f, new byte[8]);
            }
            return Error(f, 1);
        }

        /// <summary>
        /// Acts on a write to an axis: register 0 is a command, registers 1-2 the target (the low
        /// word, written last, starts the move). Moves end at once; a velocity run moves on with time.
        /// </summary>
        private static bool Apply(Axis a, int start, int number)
        {
            Advance(a);
            var h = a.Holding;
            if (start == 0)
            {
                switch (h[0])
                {
                    case 256: a.Enabled = false; break;                             // Disable
                    case 257: a.Enabled = true; break;                              // Enabled
                    case 512: a.Position = 0; break;                                // SetOrigin
                    case 768: a.Running = true; a.OnOrigin = false; break;         // MoveVel
                    case 769: case 770: a.Relative = h[0] == 770; a.Running = false; break; // MoveAbs, MoveRel
                    case 1024: case 1025: case 1536: a.Running = false; break;      // StopSlow, StopNow, StopOrign
                    case 1280: break;                                               // Save
                    case 1537: a.Running = false; a.Position = 0; a.OnOrigin = true; break; // ToOrigin
                    default: return false;
                }
            }
            if (start <= 2 && start + number > 2)
            {
                int target = h[1] << 16 | h[2];
                a.Position = a.Relative ? (int)a.Position + target : target;
                a.OnOrigin = false;
            }
            return true;
        }

        private static void Advance(Axis a)
        {
            var now = DateTime.UtcNow;
            if (a.Running)
            {
                a.Position += Speed(a) * (now - a.Since).TotalSeconds;
            }
            a.Since = now;
        }

        private static float Speed(Axis a)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(a.Holding[3] << 16 | a.Holding[4]), 0);
        }

        /// <summary>
        /// Input registers 0-5: speed (float) and position (int), high word first, the status word
        /// (bit 2 enabled, bit 8 on origin, bit 7 set while not moving) and a spare.
        /// </summary>
        private static ushort[] Inputs(Axis a)
        {
            Advance(a);
            int speed = BitConverter.ToInt32(BitConverter.GetBytes(a.Running ? Speed(a) : 0f), 0);
            int position = (int)a.Position;
            int status = (a.Enabled ? 1 << 2 : 0) | (a.OnOrigin ? 1 << 8 : 0) | (a.Running ? 0 : 1 << 7);
            return new ushort[] { (ushort)(speed >> 16), (ushort)speed, (ushort)(position >> 16), (ushort)position, (ushort)status, 0 };
        }

        /// <summary>
        /// Fills the slave and function into a reply laid out as the echo of the request (write
        /// replies take its first six bytes) or with the data already in place.
        /// </summary>
        private static byte[] Head(byte[] f, byte[] reply)
        {
            if (f[1] == 5 || f[1] == 6 || f[1] == 16)
            {
                Array.Copy(f, reply, 6);
            }
            reply[0] = f[0];
            reply[1] = f[1];
            return reply;
        }

        private static byte[] Error(byte[] f, byte code)
        {
            return new byte[] { f[0], (byte)(f[1] | 0x80), code, 0, 0 };
        }

        private static void AppendCrc(byte[] frame)
        {
            int crc = Crc(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
        }

        /// <summary>
        /// CRC-16/MODBUS over the first length bytes.
        /// </summary>
        private static int Crc(byte[] data, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            return crc;
        }

        private const int O_RDWR = 2, O_NOCTTY = 0x100;
        [DllImport("libc")] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern int symlink(string target, string link);
        [DllImport("libc")] private static extern int unlink(string path);
        [DllImport("libc")] private static extern int getppid();
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
    }
}
