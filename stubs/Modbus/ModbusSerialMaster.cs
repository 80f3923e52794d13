// Stand-in for NModbus4's Modbus.Device master (not served here): Modbus RTU over a SerialPort,
// with the calls ModbusBase makes.
using System;
using System.IO;
using System.IO.Ports;
using System.Threading.Tasks;

namespace Modbus.Device
{
    public interface IModbusMaster
    {
        bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        Task<ushort[]> ReadInputRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);
        void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);
        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    /// <summary>
    /// Sends one request at a time and reads the whole reply, each read within the port's
    /// ReadTimeout; no reply throws the port's TimeoutException, an exception reply or a bad
    /// frame throws IOException.
    /// </summary>
    public class ModbusSerialMaster : IModbusMaster
    {
        private readonly SerialPort port;
        private readonly object sync = new object();

        private ModbusSerialMaster(SerialPort serialPort)
        {
            port = serialPort;
        }

        /// <summary>
        /// Unlike NModbus4, whose CreateRtu throws ArgumentNullException for a null port, this stub
        /// accepts null and fails only at the first request, with a NullReferenceException from the
        /// port call.
        /// </summary>
        public static ModbusSerialMaster CreateRtu(SerialPort serialPort)
        {
            return new ModbusSerialMaster(serialPort);
        }

        /// <summary>
        /// NModbus4 throws ArgumentException when numberOfPoints lies outside 1 to 2000 for coils
        /// (1 to 125 for registers); this stub checks no range.
        /// </summary>
        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            var reply = Request(slaveAddress, 1, Words(startAddress, numberOfPoints), 5 + (numberOfPoints + 7) / 8);
            var coils = new bool[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
            {
                coils[i] = (reply[3 + i / 8] >> (i % 8) & 1) == 1;
            }
            return coils;
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(3, slaveAddress, startAddress, numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(4, slaveAddress, startAddress, numberOfPoints);
        }

        public Task<ushort[]> ReadInputRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return Task.Run(() => ReadInputRegisters(slaveAddress, startAddress, numberOfPoints));
        }

        public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
        {
            Request(slaveAddress, 5, Words(coilAddress, (ushort)(value ? 0xFF00 : 0)), 8);
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            Request(slaveAddress, 6, Words(registerAddress, value), 8);
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            var header = Words(startAddress, (ushort)data.Length);
            var payload = new byte[5 + data.Length * 2];
            header.CopyTo(payload, 0);
            payload[4] = (byte)(data.Length * 2);
            Words(data).CopyTo(payload, 5);
            Request(slaveAddress, 16, payload, 8);
        }

        private ushort[] ReadRegisters(byte function, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            var reply = Request(slaveAddress, function, Words(startAddress, numberOfPoints), 5 + numberOfPoints * 2);
            var registers = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
            {
                registers[i] = (ushort)(reply[3 + i * 2] << 8 | reply[4 + i * 2]);
            }
            return registers;
        }

        private byte[] Request(byte slave, byte function, byte[] payload, int replyLength)
        {
            var frame = new byte[payload.Length + 4];
            frame[0] = slave;
            frame[1] = function;
            payload.CopyTo(frame, 2);
            AppendCrc(frame);
            lock (sync)
            {
                port.DiscardInBuffer();
                port.Write(frame, 0, frame.Length);
                // An exception reply is 5 bytes long, every normal reply longer.
                var reply = new byte[replyLength];
                ReadFully(reply, 0, 5);
                // An exception reply throws IOException here, while NModbus4 throws its
                // SlaveException. NModbus4's transport also retries a failed request (three times
                // by default), but this stub makes a single attempt.
                if (reply[1] == (function | 0x80))
                {
                    CheckFrame(reply, 5, slave, reply[1]);
                    throw new IOException($"Modbus slave {slave} function {function}: exception code {reply[2]}");
                }
                ReadFully(reply, 5, replyLength - 5);
                CheckFrame(reply, replyLength, slave, function);
                return reply;
            }
        }

        private void ReadFully(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = port.Read(buffer, offset, count);
                offset += n;
                count -= n;
            }
        }

        private static void CheckFrame(byte[] reply, int length, byte slave, byte function)
        {
            if (reply[0] != slave || reply[1] != function || Crc(reply, length - 2) != (reply[length - 2] | reply[length - 1] << 8))
            {
                throw new IOException($"Modbus slave {slave} function {function}: bad reply");
            }
        }

        private static byte[] Words(params ushort[] words)
        {
            var bytes = new byte[words.Length * 2];
            for (int i = 0; i < words.Length; i++)
            {
                bytes[i * 2] = (byte)(words[i] >> 8);
                bytes[i * 2 + 1] = (byte)words[i];
            }
            return bytes;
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
    }
}
