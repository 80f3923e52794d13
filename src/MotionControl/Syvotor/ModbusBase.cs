/*
 * Talks Modbus RTU over one serial port. It lists USB serial ports through WMI, opens a port and
 * probes a slave, scans slaves for their model registers, and passes register and coil reads and
 * writes to the master. OpenPort must succeed first, since every transfer goes through the master
 * it stores. Serial settings are static fields shared by all instances and read when OpenPort
 * builds the port.
 */
using Modbus.Device;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;

namespace DORVITRO.MotionControl.Syvotor
{
    public class ModbusBase
    {
        // 串口状态
        public delegate void PortMessage(string meg);
        public PortMessage PortMsg;

        public delegate void ErrorMessageDel(string msg);
        public ErrorMessageDel ErrorMsg;
        /// <summary>
        /// 当前的串口
        /// </summary>
        public SerialPort CurPort;
        /// <summary>
        /// 串口参数
        /// </summary>
        public static int baudRate = 115200;
        public static int dataBits = 8;
        public static StopBits stopbits = StopBits.One;
        public static Parity parity = Parity.None;
        public static int readTimeout = 200;
        /// <summary>
        /// Assigned only by a successful OpenPort and null before that.
        /// </summary>
        IModbusMaster master;

        /// <summary>
        /// Filled by InitPort with one model value per answering slave, slave 1 at index 0.
        /// </summary>
        public ushort[] Mbs { get; set; }
        public int MaxAxis { get; set; } = 0;

        /// <summary>
        /// Axis names mapped to slave addresses, for example "Y2" is slave 4.
        /// </summary>
        public Dictionary<string, byte> Axis = new Dictionary<string, byte>()
        {
            {"X",0x01},{"Y",0x02},{"Z",0x03},{"Y2",0x04}
        };
        /// <summary>
        /// 查找可用串口列表
        /// </summary>
        /// <returns></returns>
        public List<string> FindSerielPort()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity");
            ManagementObjectCollection collection = searcher.Get();
            // 设置串口的名字        
            List<string> serial_na = new List<string>();
            foreach (var device in collection)
            {
                var purename = device.Properties["Name"]?.Value?.ToString();
                // 过滤出包含名称中包含“USB Serial Port”的 USB 设备
                if (!string.IsNullOrEmpty(purename) && purename.Contains("USB Serial Port"))
                {
                    // 截取串口号名称、、并加入列表
                    string[] name = purename.Split(new char[] { '(', ')' });
                    // A name such as "USB Serial Port (COM3)" splits into "USB Serial Port ",
                    // "COM3" and an empty string, so index 1 is the port name.
                    serial_na.Add(name[1]);                    
                }
            }
            searcher.Dispose();
            return serial_na;
        }

        /// <summary>
        /// 默认先连接1号电机，如果连接超时，则判断打开的串口不可连接
        /// </summary>
        /// <param name="portName"></param>
        /// <returns></returns>
        public bool OpenPort(string portName,byte slave=0x01)
        {
            // Settings are copied from the static fields now, so changing them later affects only
            // later opens.
            var port = new SerialPort()
            {
                PortName = portName,
                BaudRate = baudRate,
                DataBits = dataBits,
                StopBits = stopbits,
                Parity = parity,
                ReadTimeout = readTimeout
            };
            IModbusMaster rtu;
            try
            {
                if (!port.IsOpen)
                {
                    port.Open();
                    // Drops stale bytes so the probe below reads only the fresh reply.
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();
                }

                rtu = ModbusSerialMaster.CreateRtu(port);     
                // The probe reads one input register at address 1 of the slave. A slave that stays
                // silent past ReadTimeout throws, and that lands in the catch.
                if (rtu.ReadInputRegisters(slave, 0x0001, 0x0001) == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                port.Close();
                port.Dispose();
                // ErrorMsg is invoked without a null check, so a handler must be set before an
                // open can fail.
                ErrorMsg($"运动模块：打开端口失败：{ex.Message}  \n请检查连接或电源并重试。");
                return false;
            }

            // CurPort and master are only replaced on success, and the previous port is closed
            // then; a failed attempt leaves the previous port and master untouched.
            CurPort?.Close();
            CurPort = port;
            master = rtu;

            return true;
        }
        public void ClosePort()
        {
            CurPort?.Close();
        }
        /// <summary>
        /// Scans slaves from address 1 upward, reading registers 31 and 41 of each, and stops at
        /// the first slave whose read throws. The arrays are indexed by slave address with index 0
        /// unused. For example, slaves 1 to 3 answering and slave 4 timing out gives Total 3, Mbs
        /// holding the models of slaves 1 to 3, and MaxAxis 3. Needs the master set by OpenPort.
        /// </summary>
        public void InitPort()
        {
            byte[] axis = new byte[10];
            ushort[] models = new ushort[10];
            byte curSlave = 1;
            int Total = 0;
            // The loop ends only through the catch, so the first unreachable slave marks the end
            // of the chain.
            while (true)
            {
                ushort[] axisRead, modelReads;
                try
                {
                    axisRead = master.ReadHoldingRegisters(curSlave, 31, 1);//31:轴号
                    modelReads = master.ReadHoldingRegisters(curSlave, 41, 1);//41：型号
                }
                catch
                {
                    break;
                }
                axis[curSlave] = (byte)axisRead[0];
                models[curSlave] = modelReads[0];
                Total++;
                curSlave++;
            }

            Mbs = new ushort[Total];
            for (int i = 0; i < Total; i++)
            {
                Mbs[i] = models[i + 1];
            }
            MaxAxis = Total;
        }
        
        //读操作
        public ushort[] ReadHoldingRegisters(int slave, ushort startAddr, ushort length)
        {
            // slave is narrowed to byte unchecked, so 256 becomes address 0. Null is returned
            // before any port is open.
            return master?.ReadHoldingRegisters((byte)slave, startAddr, length);
        }
        //读操作
        public ushort[] ReadInputRegisters(int slave, ushort startAddr, ushort length)
        {
            return master?.ReadInputRegisters((byte)slave, startAddr, length);
        }
        public void ReadInputRegistersAsync(int slave, ushort startAddr, ushort length,Action<ushort[]> onReadAction)
        {
            // Without a master the read is never started and onReadAction never runs.
            master?.ReadInputRegistersAsync((byte)slave, startAddr, length).ContinueWith(t =>
            {
                // A failed read reaches the callback as null, as the other reads return.
                onReadAction(t.Exception == null ? t.Result : null);
            });
        }
        public bool[] ReadCoils(int slave, ushort startAddr, ushort length)
        { 
            return master?.ReadCoils((byte)slave, startAddr, length); 
        }

        //写操作
        public void WriteRegister(int slave, ushort startAddr, ushort value)
        {
            master?.WriteSingleRegister((byte)slave, startAddr, value);
        }

        public void WriteRegisters(int slave, ushort startAddr, ushort[] data)
        {
            master?.WriteMultipleRegisters((byte)slave, startAddr, data);
        }
        public void WriteCoil(int slave,ushort startAddr, bool flag)
        {
            // Unlike the other calls this uses master directly, so it throws
            // NullReferenceException before a successful OpenPort.
            master.WriteSingleCoil((byte)slave, startAddr, flag);
        }       
    }
}
