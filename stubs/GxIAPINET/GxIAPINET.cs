// Stand-in for GxIAPINET (the camera SDK DHCamera uses, not served here): one simulated GigE camera, 640x480 Mono8.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace GxIAPINET
{
    public enum GX_ACCESS_MODE { GX_ACCESS_EXCLUSIVE }

    public enum GX_DEVICE_CLASS_LIST { GX_DEVICE_CLASS_GEV }

    public enum GX_FRAME_STATUS_LIST { GX_FRAME_STATUS_SUCCESS }

    /// <summary>
    /// GX_BIT_2_9 and GX_BIT_4_11 take the values 1 and 2 here, while in the SDK they are 2 and 4,
    /// with GX_BIT_1_8 and GX_BIT_3_10 between.
    /// </summary>
    public enum GX_VALID_BIT_LIST { GX_BIT_0_7, GX_BIT_2_9, GX_BIT_4_11 }

    /// <summary>
    /// These entries number from 0, whereas the SDK's entries carry the camera's pixel-format
    /// codes, so a value cast to a number differs.
    /// </summary>
    public enum GX_PIXEL_FORMAT_ENTRY
    {
        GX_PIXEL_FORMAT_MONO8, GX_PIXEL_FORMAT_BAYER_GR8, GX_PIXEL_FORMAT_BAYER_RG8, GX_PIXEL_FORMAT_BAYER_GB8, GX_PIXEL_FORMAT_BAYER_BG8,
        GX_PIXEL_FORMAT_MONO10, GX_PIXEL_FORMAT_BAYER_GR10, GX_PIXEL_FORMAT_BAYER_RG10, GX_PIXEL_FORMAT_BAYER_GB10, GX_PIXEL_FORMAT_BAYER_BG10,
        GX_PIXEL_FORMAT_MONO12, GX_PIXEL_FORMAT_BAYER_GR12, GX_PIXEL_FORMAT_BAYER_RG12, GX_PIXEL_FORMAT_BAYER_GB12, GX_PIXEL_FORMAT_BAYER_BG12,
        GX_PIXEL_FORMAT_MONO14,
        GX_PIXEL_FORMAT_MONO16, GX_PIXEL_FORMAT_BAYER_GR16, GX_PIXEL_FORMAT_BAYER_RG16, GX_PIXEL_FORMAT_BAYER_GB16, GX_PIXEL_FORMAT_BAYER_BG16
    }

    public delegate void CaptureDelegate(object objUserParam, IFrameData objIFrameData);

    public interface IGXDeviceInfo
    {
        string GetSN();
        GX_DEVICE_CLASS_LIST GetDeviceClass();
    }

    public interface IGXDevice
    {
        IGXFeatureControl GetRemoteFeatureControl();
        IGXStream OpenStream(uint nStreamID);
        IGXDeviceInfo GetDeviceInfo();
        void Close();
    }

    public interface IGXStream
    {
        IGXFeatureControl GetFeatureControl();
        uint GetOptimalPacketSize();
        void StartGrab();
        void StopGrab();
        void RegisterCaptureCallback(object objUserParam, CaptureDelegate callback);
        void UnregisterCaptureCallback();
        /// <summary>A new frame within timeout ms, else a TimeoutException.</summary>
        IImageData GetImage(uint nTimeout);
        void Close();
    }

    public interface IGXFeatureControl
    {
        bool IsImplemented(string strName);
        bool IsReadable(string strName);
        IntFeature GetIntFeature(string strName);
        FloatFeature GetFloatFeature(string strName);
        EnumFeature GetEnumFeature(string strName);
        CommandFeature GetCommandFeature(string strName);
        void WritePort(ulong nAddress, byte[] buffer, uint nLength);
    }

    public interface IFrameData
    {
        IntPtr GetBuffer();
    }

    /// <summary>A frame handed to the caller; Destroy frees its buffer.</summary>
    public interface IImageData
    {
        GX_FRAME_STATUS_LIST GetStatus();
        ulong GetWidth();
        ulong GetHeight();
        IntPtr GetBuffer();
        void Destroy();
    }

    public class IntFeature
    {
        private readonly long min, max;
        private long value;

        internal IntFeature(long min, long max, long value)
        {
            this.min = min;
            this.max = max;
            this.value = value;
        }

        public long GetValue() { return value; }

        public void SetValue(long newValue)
        {
            if (newValue < min || newValue > max) throw new ArgumentOutOfRangeException("value", newValue, "Outside " + min + ".." + max);
            value = newValue;
        }
    }

    /// <summary>A float feature with its range and unit; one with a reader is read-only.</summary>
    public class FloatFeature
    {
        private readonly double min, max;
        private readonly string unit;
        private readonly Func<double> reader;
        private double value;

        internal FloatFeature(double min, double max, double value, string unit, Func<double> reader = null)
        {
            this.min = min;
            this.max = max;
            this.value = value;
            this.unit = unit;
            this.reader = reader;
        }

        public double GetValue() { return reader != null ? reader() : value; }
        public double GetMin() { return min; }
        public double GetMax() { return max; }
        public string GetUnit() { return unit; }

        public void SetValue(double newValue)
        {
            if (reader != null) throw new InvalidOperationException("The feature is read-only");
            if (newValue < min || newValue > max) throw new ArgumentOutOfRangeException("value", newValue, "Outside " + min + ".." + max);
            value = newValue;
        }
    }

    /// <summary>An enum feature; its first entry is the value it starts with.</summary>
    public class EnumFeature
    {
        private readonly string[] entries;
        private string value;

        internal EnumFeature(params string[] entries)
        {
            this.entries = entries;
            value = entries[0];
        }

        public string GetValue() { return value; }

        public void SetValue(string newValue)
        {
            if (Array.IndexOf(entries, newValue) < 0) throw new ArgumentException("No entry " + newValue + "; entries: " + string.Join(", ", entries));
            value = newValue;
        }
    }

    public class CommandFeature
    {
        private readonly Action action;

        internal CommandFeature(Action action) { this.action = action; }

        public void Execute() { action(); }
    }

    /// <summary>
    /// The SDK's entry point. Init first; the device list always holds the one simulated camera.
    /// </summary>
    public class IGXFactory
    {
        private static readonly IGXFactory instance = new IGXFactory();
        private readonly SimCamera camera = new SimCamera();
        private bool inited;

        private IGXFactory() { }

        public static IGXFactory GetInstance() { return instance; }
        public void Init() { inited = true; }
        public void Uninit() { inited = false; }

        public void UpdateDeviceList(uint nTimeout, List<IGXDeviceInfo> listDeviceInfo)
        {
            CheckInited();
            // The timeout is ignored and the list always gets the one simulated camera, whereas
            // the SDK lists the devices that answer within the timeout.
            listDeviceInfo.Clear();
            listDeviceInfo.Add(camera);
        }

        /// <summary>Exclusive access: a camera already open can't be opened again until closed.</summary>
        public IGXDevice OpenDeviceBySN(string strSN, GX_ACCESS_MODE emAccessMode)
        {
            // The access mode argument is ignored: every open acts as exclusive here, whatever
            // mode is asked for.
            CheckInited();
            if (strSN != camera.GetSN()) throw new ArgumentException("No camera with SN " + strSN);
            if (camera.Device != null) throw new InvalidOperationException("The camera is already open");
            camera.Device = new Device(camera);
            return camera.Device;
        }

        private void CheckInited()
        {
            if (!inited) throw new InvalidOperationException("The factory is not initialised");
        }
    }

    /// <summary>
    /// The camera: its features (kept while it is closed), acquisition state and frame clock. Free
    /// run gives a frame every 1/CurrentAcquisitionFrameRate s; trigger mode one per software trigger.
    /// </summary>
    internal sealed class SimCamera : IGXDeviceInfo
    {
        internal const double MaxFrameRate = 60;
        internal readonly object Sync = new object();
        internal readonly Dictionary<string, object> Remote, StreamFeatures;
        internal readonly Dictionary<ulong, byte> Port = new Dictionary<ulong, byte>();
        internal Device Device;
        internal bool Acquiring, Streaming;
        private readonly IntFeature width = new IntFeature(640, 640, 640), height = new IntFeature(480, 480, 480);
        private readonly FloatFeature exposure = new FloatFeature(20, 1000000, 10000, "us");
        private readonly EnumFeature triggerMode = new EnumFeature("Off", "On");
        private readonly EnumFeature triggerSource = new EnumFeature("Software", "Line0", "Line1", "Line2", "Line3");
        private readonly EnumFeature bufferMode = new EnumFeature("OldestFirst", "NewestOnly");
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private long nextFrameMs;
        private int triggers;
        private long frameCount;

        internal SimCamera()
        {
            // Only these names exist: any other makes the Get methods throw and IsImplemented
            // false, while a real camera answers for its whole feature set, PixelFormat among
            // them.
            Remote = new Dictionary<string, object>
            {
                { "Width", width },
                { "Height", height },
                { "GevSCPSPacketSize", new IntFeature(576, 9000, 576) },
                { "DeviceLinkSelector", new IntFeature(0, 0, 0) },
                { "ExposureTime", exposure },
                { "Gain", new FloatFeature(0, 24, 0, "dB") },
                { "CurrentAcquisitionFrameRate", new FloatFeature(0, MaxFrameRate, 0, "Hz", FrameRate) },
                { "AcquisitionMode", new EnumFeature("Continuous") },
                { "TriggerMode", triggerMode },
                { "TriggerSource", triggerSource },
                { "DeviceLinkThroughputLimitMode", new EnumFeature("On", "Off") },
                { "AcquisitionFrameRateMode", new EnumFeature("Off", "On") },
                { "ExposureAuto", new EnumFeature("Off", "Continuous", "Once") },
                { "BalanceWhiteAuto", new EnumFeature("Off", "Continuous", "Once") },
                { "AcquisitionStart", new CommandFeature(() => SetAcquiring(true)) },
                { "AcquisitionStop", new CommandFeature(() => SetAcquiring(false)) },
                { "TriggerSoftware", new CommandFeature(Trigger) },
            };
            StreamFeatures = new Dictionary<string, object> { { "StreamBufferHandlingMode", bufferMode } };
        }

        public string GetSN() { return "SIM00001"; }
        public GX_DEVICE_CLASS_LIST GetDeviceClass() { return GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_GEV; }

        internal bool Grabbing { get { return Acquiring && Streaming; } }

        /// <summary>Frames per second in free run: the exposure time bounds it.</summary>
        internal double FrameRate() { return Math.Min(MaxFrameRate, 1e6 / exposure.GetValue()); }

        internal void SetAcquiring(bool on)
        {
            lock (Sync)
            {
                Acquiring = on;
                triggers = 0;
                nextFrameMs = clock.ElapsedMilliseconds + (long)(1000 / FrameRate());
                Monitor.PulseAll(Sync);
            }
        }

        /// <summary>Counts a trigger when grabbing with TriggerMode On and Software as source; NewestOnly keeps one.</summary>
        private void Trigger()
        {
            lock (Sync)
            {
                if (!Grabbing || triggerMode.GetValue() != "On" || triggerSource.GetValue() != "Software") return;
                triggers = bufferMode.GetValue() == "NewestOnly" ? 1 : triggers + 1;
                Monitor.PulseAll(Sync);
            }
        }

        /// <summary>Waits up to timeoutMs for the next frame; true when one is due.</summary>
        internal bool WaitFrame(int timeoutMs)
        {
            long end = clock.ElapsedMilliseconds + timeoutMs;
            lock (Sync)
            {
                while (true)
                {
                    long now = clock.ElapsedMilliseconds, wakeAt = end;
                    if (Grabbing && triggerMode.GetValue() == "On")
                    {
                        if (triggers > 0)
                        {
                            triggers--;
                            return true;
                        }
                    }
                    else if (Grabbing)
                    {
                        if (now >= nextFrameMs)
                        {
                            nextFrameMs = now + (long)(1000 / FrameRate());
                            return true;
                        }
                        wakeAt = Math.Min(end, nextFrameMs);
                    }
                    if (now >= end) return false;
                    Monitor.Wait(Sync, (int)Math.Max(1, wakeAt - now));
                }
            }
        }

        /// <summary>A fresh Mono8 frame: a diagonal ramp that moves one step per frame.</summary>
        internal Frame NewFrame()
        {
            // Frames are always this synthetic 8-bit ramp, whatever the features are set to,
            // whereas the SDK delivers the camera's actual image.
            int w = (int)width.GetValue(), h = (int)height.GetValue();
            long n = Interlocked.Increment(ref frameCount);
            byte[] row = new byte[w];
            IntPtr buffer = Marshal.AllocHGlobal(w * h);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++) row[x] = (byte)(x + y + n);
                Marshal.Copy(row, 0, IntPtr.Add(buffer, y * w), w);
            }
            return new Frame(buffer, w, h);
        }
    }

    internal sealed class Frame : IFrameData, IImageData
    {
        private readonly ulong width, height;
        private IntPtr buffer;

        internal Frame(IntPtr buffer, int width, int height)
        {
            this.buffer = buffer;
            this.width = (ulong)width;
            this.height = (ulong)height;
        }

        /// <summary>
        /// Every frame reports success here; the SDK can also report incomplete or failed frames.
        /// </summary>
        public GX_FRAME_STATUS_LIST GetStatus() { return GX_FRAME_STATUS_LIST.GX_FRAME_STATUS_SUCCESS; }
        public ulong GetWidth() { return width; }
        public ulong GetHeight() { return height; }

        public IntPtr GetBuffer()
        {
            if (buffer == IntPtr.Zero) throw new ObjectDisposedException("Frame");
            return buffer;
        }

        public void Destroy()
        {
            if (buffer != IntPtr.Zero) Marshal.FreeHGlobal(buffer);
            buffer = IntPtr.Zero;
        }
    }

    /// <summary>The features of a device or stream; every call fails once its owner is closed.</summary>
    internal sealed class FeatureControl : IGXFeatureControl
    {
        private readonly Dictionary<string, object> features;
        private readonly SimCamera camera;
        private readonly Func<bool> isOpen;

        internal FeatureControl(Dictionary<string, object> features, SimCamera camera, Func<bool> isOpen)
        {
            this.features = features;
            this.camera = camera;
            this.isOpen = isOpen;
        }

        public bool IsImplemented(string strName) { return Get<object>(strName, false) != null; }
        public bool IsReadable(string strName) { return Get<object>(strName, false) != null; }
        public IntFeature GetIntFeature(string strName) { return Get<IntFeature>(strName, true); }
        public FloatFeature GetFloatFeature(string strName) { return Get<FloatFeature>(strName, true); }
        public EnumFeature GetEnumFeature(string strName) { return Get<EnumFeature>(strName, true); }
        public CommandFeature GetCommandFeature(string strName) { return Get<CommandFeature>(strName, true); }

        /// <summary>Writes the bytes into the camera's register space from address on.</summary>
        public void WritePort(ulong nAddress, byte[] buffer, uint nLength)
        {
            // The bytes are only kept in Port and change no feature or frame, unlike the SDK,
            // which writes them to the device's registers.
            Get<object>(null, false);
            if (nLength > buffer.Length) throw new ArgumentException("Length exceeds the buffer");
            lock (camera.Sync)
            {
                for (uint i = 0; i < nLength; i++) camera.Port[nAddress + i] = buffer[i];
            }
        }

        private T Get<T>(string name, bool required) where T : class
        {
            if (!isOpen()) throw new InvalidOperationException("The device or stream is closed");
            object feature = null;
            if (name != null) features.TryGetValue(name, out feature);
            if (required && !(feature is T)) throw new ArgumentException("No " + typeof(T).Name + " named " + name);
            return feature as T;
        }
    }

    internal sealed class Device : IGXDevice
    {
        private readonly SimCamera camera;
        private Stream stream;
        internal bool IsOpen = true;

        internal Device(SimCamera camera) { this.camera = camera; }

        public IGXFeatureControl GetRemoteFeatureControl() { return new FeatureControl(camera.Remote, camera, () => IsOpen); }
        public IGXDeviceInfo GetDeviceInfo() { return camera; }

        public IGXStream OpenStream(uint nStreamID)
        {
            if (!IsOpen || nStreamID != 0) throw new InvalidOperationException("No stream " + nStreamID);
            if (stream != null && stream.IsOpen) throw new InvalidOperationException("The stream is already open");
            stream = new Stream(camera);
            return stream;
        }

        /// <summary>Stops acquisition, closes the stream and frees the camera for the next open.</summary>
        public void Close()
        {
            if (!IsOpen) return;
            if (stream != null) stream.Close();
            camera.SetAcquiring(false);
            IsOpen = false;
            camera.Device = null;
        }
    }

    /// <summary>Stream 0. A registered callback gets frames from a background thread while grabbing.</summary>
    internal sealed class Stream : IGXStream
    {
        private readonly SimCamera camera;
        private CaptureDelegate callback;
        private object userParam;
        private Thread thread;
        private volatile object running;
        internal bool IsOpen = true;

        internal Stream(SimCamera camera) { this.camera = camera; }

        public IGXFeatureControl GetFeatureControl() { return new FeatureControl(camera.StreamFeatures, camera, () => IsOpen); }

        /// <summary>The simulated link carries standard Ethernet frames.</summary>
        public uint GetOptimalPacketSize() { return 1500; }

        public void StartGrab()
        {
            CheckOpen();
            lock (camera.Sync)
            {
                camera.Streaming = true;
                Monitor.PulseAll(camera.Sync);
            }
            StartCallbacks();
        }

        public void StopGrab()
        {
            lock (camera.Sync)
            {
                camera.Streaming = false;
                Monitor.PulseAll(camera.Sync);
            }
            StopCallbacks();
        }

        public void RegisterCaptureCallback(object objUserParam, CaptureDelegate callback)
        {
            CheckOpen();
            if (callback == null) throw new ArgumentNullException("callback");
            StopCallbacks();
            userParam = objUserParam;
            this.callback = callback;
            if (camera.Streaming) StartCallbacks();
        }

        public void UnregisterCaptureCallback()
        {
            StopCallbacks();
            callback = null;
        }

        public IImageData GetImage(uint nTimeout)
        {
            CheckOpen();
            if (!camera.Grabbing) throw new InvalidOperationException("The stream is not grabbing");
            // A missed frame raises TimeoutException here, while the SDK reports a timeout through
            // its own exception type.
            if (!camera.WaitFrame((int)nTimeout)) throw new TimeoutException("No frame within " + nTimeout + " ms");
            return camera.NewFrame();
        }

        public void Close()
        {
            if (!IsOpen) return;
            StopGrab();
            UnregisterCaptureCallback();
            IsOpen = false;
        }

        private void CheckOpen()
        {
            if (!IsOpen) throw new InvalidOperationException("The stream is closed");
        }

        private void StartCallbacks()
        {
            if (callback == null || thread != null) return;
            object token = running = new object();
            CaptureDelegate target = callback;
            thread = new Thread(() =>
            {
                while (running == token)
                {
                    if (!camera.WaitFrame(50) || running != token) continue;
                    Frame frame = camera.NewFrame();
                    try { target(userParam, frame); }
                    finally { frame.Destroy(); }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Ends the callback thread (waits for it unless called from it).</summary>
        private void StopCallbacks()
        {
            running = null;
            Thread t = thread;
            thread = null;
            if (t != null && t != Thread.CurrentThread) t.Join();
        }
    }
}
