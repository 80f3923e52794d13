/*
 * Drives one camera through GxIAPINET behind a lazily created, process-wide instance: the static
 * DHCamera forwards each member to a single DHCameraBase, which holds the factory, device, stream
 * and their two feature controls as shared state. Open must succeed first. It enumerates devices,
 * opens the first one with exclusive access, opens stream 0 and caches the remote and stream
 * feature controls that the other methods use. Frames arrive either through StartGrab with a
 * callback, which hands over raw buffer pointers, or through StartGrab without one followed by
 * GetSingleFrame polling, which copies each image into unmanaged memory. Close and
 * CloseDeviceBeforeExit tear down in reverse order: stop acquisition, stop and close the stream,
 * then close the device.
 */
using GxIAPINET;
using GxIAPINET.Sample.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Runtime.InteropServices;

namespace DORVITRO.Camera
{
    public static class DHCamera
    {
        /// <summary>
        /// Lazy creates the one DHCameraBase on first use, including a first read of IsOpen or
        /// IsSnap, and its default mode lets only one thread run the factory lambda.
        /// </summary>
        private static readonly Lazy<DHCameraBase> instance = new Lazy<DHCameraBase>(() => new DHCameraBase());

        /// <summary>
        /// isSetContinueMode true puts the device into continuous acquisition mode during Open;
        /// false leaves the device's acquisition mode as it is.
        /// </summary>
        public static bool Open(bool isSetContinueMode = true)
        {
            return instance.Value.Open(isSetContinueMode);
        }

        public static bool Close()
        {
            return instance.Value.Close();
        }

        public static System.Drawing.Size GetImageSize()
        {
            return instance.Value.GetImageSize();
        }

        /// <summary>
        /// Toggles the camera: closes it when the open flag is set, otherwise opens it in
        /// continuous mode, and returns the result of whichever call ran.
        /// </summary>
        public static bool OpenCloseCamera()
        {
            if (IsOpen) return Close();
            else return Open(true);
        }

        public static void StartGrab(Action<IntPtr> OnNewFrameCallback)
        {
            instance.Value.StartGrab(OnNewFrameCallback);
        }

        public static void StartGrab()
        {
            instance.Value.StartGrab();
        }

        public static void StopGrab()
        {
            instance.Value.StopGrab();
        }

        public static double GetGain()
        {
            return instance.Value.GetGain();
        }

        public static double GetExposure()
        {
            return instance.Value.GetExposure();
        }

        public static bool SetExposure(double value)
        {
            return instance.Value.SetExposure(value);
        }

        public static bool SetGain(double value)
        {
            return instance.Value.SetGain(value);
        }

        public static void WriteGain(double gain)
        {
            instance.Value.WriteGain(gain);
        }

        public static bool IsOpen { get { return instance.Value.m_bIsOpen; } }

        /// <summary>
        /// The default of 100 here replaces the base default of 0, so the wait for a frame becomes
        /// 100 + 300 = 400 instead of 500.
        /// </summary>
        public static IntPtr GetSingleFrame(uint exposure = 100)
        {
            return instance.Value.GetSingleFrame(exposure);
        }

        public static bool IsSnap { get { return instance.Value.m_bIsSnap; } }

        public static void SetTriggerMode(bool isTriggerMode, TriggerSource source = TriggerSource.Line0)
        {
            instance.Value.SetTriggerMode(isTriggerMode, source);
        }

        public static void SendSoftTriggerCmd()
        {
            instance.Value.SendSoftTriggerCmd();
        }

        public static void SetLinkThroughputLimit(bool IsDeviceLinkThroughputLimit)
        {
            instance.Value.SetLinkThroughputLimit(IsDeviceLinkThroughputLimit);
        }

        public static void SetAcquisitionFrameRate(bool IsAcquisitionFrameRate)
        {
            instance.Value.SetAcquisitionFrameRate(IsAcquisitionFrameRate);
        }

        public static double GetFrameRate() 
        {
            return instance.Value.GetFrameRate();
        }
    }

    public class DHCameraBase
    {
        private IGXDevice objIGXDevice = null;
        private IGXStream objIGXStream = null;
        /// <summary>
        /// Camera-side feature control taken from the device in Open. Close and __CloseAll set it
        /// to null, which turns the null-checking getters and setters into no-ops or -1/false
        /// returns.
        /// </summary>
        private IGXFeatureControl objIGXFeatureControl = null;
        /// <summary>
        /// Host-side feature control of stream 0, used only to choose the buffer handling mode in
        /// StartGrab.
        /// </summary>
        private IGXFeatureControl objIGXStreamFeatureControl = null;
        /// <summary>
        /// Read by DHCamera.IsOpen. A successful Open sets it true, and Close and __CloseAll set it
        /// false.
        /// </summary>
        public bool m_bIsOpen = false;
        /// <summary>
        /// True between a successful StartGrab and StopGrab or Close. Close and __CloseAll send
        /// AcquisitionStop only while it is set.
        /// </summary>
        public bool m_bIsSnap = false;
        private bool m_bColorFilter = false;
        private bool m_bAwbLampHouse = false;
        private IGXFactory m_objIGXFactory = null;
        private String m_strPixelColorFilter = null;
        private String m_strBalanceWhiteAutoValue = "Off";

        private Action<IntPtr> newFrameAction = null;

        public bool IsSave = false;

        /// <summary>
        /// Copies size bytes from source to dest through kernel32; GetSingleFrame uses it to move a
        /// frame out of the SDK's buffer.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlCopyMemory", CharSet = CharSet.Ansi)]
        public extern static long CopyMemory(IntPtr dest, IntPtr source, int size);

        public bool Open(bool isSetContiueMode = true)
        {
            try
            {
                m_objIGXFactory = IGXFactory.GetInstance();
                m_objIGXFactory.Init();
                List<IGXDeviceInfo> listGXDeviceInfo = new List<IGXDeviceInfo>();
                // Any stream and device left from an earlier Open are released first, with errors
                // swallowed, so reopening does not keep old handles.
                __CloseStream();
                __CloseDevice();
                // Fills the list with the devices found, using 200 as the enumeration timeout. An
                // empty list shows a message box and returns false with nothing opened.
                m_objIGXFactory.UpdateDeviceList(200, listGXDeviceInfo);
                if (listGXDeviceInfo.Count <= 0)
                {
                    MessageBox.Show("未发现设备，请检查相机连接并重试。", "相机打开失败");
                    return false;
                }
                if (objIGXDevice != null)
                {
                    objIGXDevice.Close();
                    objIGXDevice = null;
                }
                // Only the first enumerated device is used, opened by its serial number with
                // exclusive access.
                objIGXDevice = m_objIGXFactory.OpenDeviceBySN(listGXDeviceInfo[0].GetSN(), GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE);
                objIGXFeatureControl = objIGXDevice.GetRemoteFeatureControl();
                if (objIGXDevice != null)
                {
                    objIGXStream = objIGXDevice.OpenStream(0);
                    objIGXStreamFeatureControl = objIGXStream.GetFeatureControl();
                }
                GX_DEVICE_CLASS_LIST objDeviceClassList = objIGXDevice.GetDeviceInfo().GetDeviceClass();
                // For a GigE Vision device whose camera exposes GevSCPSPacketSize, the stream's
                // optimal packet size is written to the camera before any grab starts.
                if (GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_GEV == objDeviceClassList)
                {
                    if (objIGXFeatureControl.IsImplemented("GevSCPSPacketSize"))
                    {
                        uint nPacketSize = objIGXStream.GetOptimalPacketSize();
                        objIGXFeatureControl.GetIntFeature("GevSCPSPacketSize").SetValue(nPacketSize);
                    }
                }
                if (isSetContiueMode) __InitDevice();
                // The open flag is set before the two calls below, which switch the frame rate
                // mode and the link throughput limit mode off each time the camera opens.
                m_bIsOpen = true;
                SetAcquisitionFrameRate(false);
                SetLinkThroughputLimit(false);
                return true;
            }
            catch (Exception ex)
            {
                // Any SDK exception from the steps above is shown in a message box and reported as
                // false; handles opened before the failure stay assigned.
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Polling variant used with GetSingleFrame. It has no null checks, so it throws if Open
        /// has not succeeded. NewestOnly makes the stream keep the latest frame rather than a
        /// queue.
        /// </summary>
        public void StartGrab()
        {
            objIGXStreamFeatureControl.GetEnumFeature("StreamBufferHandlingMode").SetValue("NewestOnly");
            // The host stream is started before AcquisitionStart so that it is ready for the first
            // frames the camera sends.
            objIGXStream.StartGrab();
            objIGXFeatureControl.GetCommandFeature("AcquisitionStart").Execute();
            m_bIsSnap = true;
        }

        /// <summary>
        /// OldestFirst hands frames to the callback in arrival order. The wrapper passes on only
        /// non-zero pointers, and the callback gets the frame's own buffer pointer, not a copy.
        /// </summary>
        public void StartGrab(Action<IntPtr> OnNewFrameCallback)
        {
            try
            {
                if (null != objIGXStreamFeatureControl)
                {
                    objIGXStreamFeatureControl.GetEnumFeature("StreamBufferHandlingMode").SetValue("OldestFirst");
                }
                if (null != objIGXStream)
                {
                    // With a null callback no capture callback is registered and the stream is
                    // only started, so frames must then be fetched with GetSingleFrame.
                    if (OnNewFrameCallback != null)
                    {
                        CaptureDelegate handle = (objUserParam, objIFrameData) =>
                          {
                              IntPtr ip = objIFrameData.GetBuffer();
                              if (ip != IntPtr.Zero) OnNewFrameCallback(ip);
                          };
                        // The callback is registered before StartGrab so that no frame arrives
                        // without a handler.
                        objIGXStream.RegisterCaptureCallback(this, handle);
                    }
                    objIGXStream.StartGrab();
                }
                newFrameAction = OnNewFrameCallback;
                if (null != objIGXFeatureControl)
                {
                    objIGXFeatureControl.GetCommandFeature("AcquisitionStart").Execute();
                }
                m_bIsSnap = true;
            }
            catch (Exception ex)
            {
                // On an exception the message is shown and m_bIsSnap keeps its previous value.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stops acquisition only while grabbing, then releases the stream and the device in that
        /// order. Failures while closing the stream are ignored, so the device is still closed. The
        /// factory stays initialised, so Open can run again. Returns false only if AcquisitionStop
        /// or the device close throws.
        /// </summary>
        public bool Close()
        {
            try
            {
                if (m_bIsSnap)
                {
                    if (null != objIGXFeatureControl)
                    {
                        objIGXFeatureControl.GetCommandFeature("AcquisitionStop").Execute();
                    }
                }
                // Clearing the remote control here makes the null-checking getters and setters
                // inert from now on, even if a later step throws.
                objIGXFeatureControl = null;
                m_bIsSnap = false;
                try
                {
                    if (null != objIGXStream)
                    {
                        objIGXStream.StopGrab();
                        objIGXStream.UnregisterCaptureCallback();
                        objIGXStream.Close();
                        objIGXStream = null;
                        objIGXStreamFeatureControl = null;
                    }
                }
                catch (Exception)
                { }

                if (null != objIGXDevice)
                {
                    objIGXDevice.Close();
                    objIGXDevice = null;
                }
                m_bIsOpen = false;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Final teardown: __CloseAll does not throw from its own steps, then the factory is
        /// uninitialised. Open calls Init again if the camera is reopened.
        /// </summary>
        public void CloseDeviceBeforeExit()
        {
            try
            {
                __CloseAll();
                if (m_objIGXFactory != null)
                {

                    m_objIGXFactory.Uninit();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Caches the BalanceWhiteAuto value only when the feature is both implemented and
        /// readable; otherwise the field keeps Off.
        /// </summary>
        private void __InitUI()
        {
            bool bIsImplemented = false;
            bool bIsReadable = false;
            if (null != objIGXFeatureControl)
            {
                bIsImplemented = objIGXFeatureControl.IsImplemented("BalanceWhiteAuto");
                bIsReadable = objIGXFeatureControl.IsReadable("BalanceWhiteAuto");
                if (bIsImplemented)
                {
                    if (bIsReadable)
                    {
                        m_strBalanceWhiteAutoValue = objIGXFeatureControl.GetEnumFeature("BalanceWhiteAuto").GetValue();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the camera's Gain value, or -1 when no device is open.
        /// </summary>
        public double GetGain()
        {
            if (null != objIGXFeatureControl)
            {
                return objIGXFeatureControl.GetFloatFeature("Gain").GetValue();
            } 
            else return -1;
        }

        /// <summary>
        /// Returns the raw ExposureTime value without undoing the factor that SetExposure applies,
        /// so after SetExposure(5) within range this returns 5000. Returns -1 when not open.
        /// </summary>
        public double GetExposure()
        {
            double dShutterValueMin = 0;
            double dShutterValueMax = 0;
            string strShutterUnit = "";
            if (null != objIGXFeatureControl)
            {
                dShutterValueMin = objIGXFeatureControl.GetFloatFeature("ExposureTime").GetMin();
                dShutterValueMax = objIGXFeatureControl.GetFloatFeature("ExposureTime").GetMax();
                strShutterUnit = objIGXFeatureControl.GetFloatFeature("ExposureTime").GetUnit();


                return  objIGXFeatureControl.GetFloatFeature("ExposureTime").GetValue();
            }
            else return -1;
        }
        public bool SetExposure(double value)
        {
            // The argument is multiplied by 1000 and then clamped into the device's ExposureTime
            // range, so 5 becomes 5000 and a result above the maximum is replaced by the maximum.
            double dShutterValue = value * 1000;
            double dShutterValueMin = 0;
            double dShutterValueMax = 0;
            try
            {
                if (null != objIGXFeatureControl)
                {
                    dShutterValueMin = objIGXFeatureControl.GetFloatFeature("ExposureTime").GetMin();
                    dShutterValueMax = objIGXFeatureControl.GetFloatFeature("ExposureTime").GetMax();
                    if (dShutterValue > dShutterValueMax)
                    {
                        dShutterValue = dShutterValueMax;
                    }

                    if (dShutterValue < dShutterValueMin)
                    {
                        dShutterValue = dShutterValueMin;
                    }
                    objIGXFeatureControl.GetFloatFeature("ExposureTime").SetValue(dShutterValue);
                }
                // Also returns true when no device is open, even though nothing was written.
                return true;
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Writes straight to a device register through WritePort, so unlike SetGain no clamping to
        /// the Gain feature's limits is applied. The int cast truncates, so 2.75 is written as 27.
        /// Does nothing when not open.
        /// </summary>
        public void WriteGain(double gain)
        {
            ulong NativeTimestampInitLatchReset = 0x900098;
            uint write_len = 4;
            // The register receives the gain times 10 (2.7 writes 27) in 4 bytes.
            byte[] buffer = BitConverter.GetBytes((int)(gain * 10));

            if (null != objIGXFeatureControl)
            {
                objIGXFeatureControl.WritePort(NativeTimestampInitLatchReset, buffer, write_len);
            }
        }
        /// <summary>
        /// Clamps the value into the Gain feature's minimum and maximum before writing, so a
        /// request above the maximum writes the maximum. Returns false when not open or on an SDK
        /// error.
        /// </summary>
        public bool SetGain(double value)
        {
            try
            {
                if (null == objIGXFeatureControl)
                {
                    return false;
                }

                double dGainValueMin = objIGXFeatureControl.GetFloatFeature("Gain").GetMin();
                double dGainValueMax = objIGXFeatureControl.GetFloatFeature("Gain").GetMax();

                if (value > dGainValueMax)
                {
                    value = dGainValueMax;
                }

                if (value < dGainValueMin)
                {
                    value = dGainValueMin;
                }

                objIGXFeatureControl.GetFloatFeature("Gain").SetValue(value);

                return true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads Width and Height through the device's remote control on every call. If that fails,
        /// including when no device is open, the message is shown and a 0 × 0 size is returned.
        /// </summary>
        public System.Drawing.Size GetImageSize()
        {
            System.Drawing.Size size = new System.Drawing.Size();
            try
            {
                size.Width = (int)objIGXDevice.GetRemoteFeatureControl().GetIntFeature("Width").GetValue();
                size.Height = (int)objIGXDevice.GetRemoteFeatureControl().GetIntFeature("Height").GetValue(); ;
                return size;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return size;
            }
        }

        /// <summary>
        /// Stops acquisition and the stream but keeps both open, so StartGrab can resume without a
        /// new Open. Exceptions are swallowed, and if one occurs m_bIsSnap stays true.
        /// </summary>
        public void StopGrab()
        {
            try
            {
                if (null != objIGXFeatureControl)
                {
                    objIGXFeatureControl.GetCommandFeature("AcquisitionStop").Execute();
                }
                if (null != objIGXStream)
                {
                    objIGXStream.StopGrab();
                    objIGXStream.UnregisterCaptureCallback();
                }
                m_bIsSnap = false;
            }
            catch { }

        }

        /// <summary>
        /// Waits for one frame from a started stream and copies width × height bytes, one byte per
        /// pixel, into newly allocated unmanaged memory. The caller owns that block and must free
        /// it with Marshal.FreeHGlobal. Returns IntPtr.Zero when not open, on a failed frame
        /// status, or on an exception.
        /// </summary>
        public IntPtr GetSingleFrame(uint exposure = 0)
        {
            try
            {
                // An exposure of 0 gives a wait of 500; any other value waits exposure + 300, so
                // 1000 gives 1300.
                uint timeOut = exposure == 0 ? 500 : exposure + 300;
                if (!m_bIsOpen)
                {
                    MessageBox.Show("采集图像失败，相机未成功打开");
                    return IntPtr.Zero;
                }

                IntPtr ret = IntPtr.Zero;

                IImageData objIImageData = objIGXStream.GetImage(timeOut);
                if (objIImageData.GetStatus() == GX_FRAME_STATUS_LIST.GX_FRAME_STATUS_SUCCESS)
                {
                    UInt64 width = objIImageData.GetWidth();
                    UInt64 height = objIImageData.GetHeight();
                    int size = (int)(width * height);
                    ret = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                    CopyMemory(ret, objIImageData.GetBuffer(), size);
                }

                // The image data is released on both status paths, whether or not a copy was made.
                objIImageData.Destroy();
                return ret;
            }
            catch (Exception e)
            {
                Util.Trace.OnException(e, "相机异常");
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Maps a pixel format to the 8-bit window holding its most significant bits: 8-bit formats
        /// use bits 0–7, 10-bit formats 2–9 and 12-bit formats 4–11, so MONO12 keeps bits 4 through
        /// 11. MONO14, the 16-bit formats and any unlisted format keep the GX_BIT_0_7 default.
        /// </summary>
        private GX_VALID_BIT_LIST __GetBestValudBit(GX_PIXEL_FORMAT_ENTRY emPixelFormatEntry)
        {
            GX_VALID_BIT_LIST emValidBits = GX_VALID_BIT_LIST.GX_BIT_0_7;
            switch (emPixelFormatEntry)
            {
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG8:
                    {
                        emValidBits = GX_VALID_BIT_LIST.GX_BIT_0_7;
                        break;
                    }
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG10:
                    {
                        emValidBits = GX_VALID_BIT_LIST.GX_BIT_2_9;
                        break;
                    }
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12:
                    {
                        emValidBits = GX_VALID_BIT_LIST.GX_BIT_4_11;
                        break;
                    }
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO14:
                    {
                        break;
                    }
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG16:
                    {
                        break;
                    }
            }

            return emValidBits;
        }

        

        /// <summary>
        /// Has no null check, so it throws when no device is open. Turning trigger mode off also
        /// records whether the camera has PixelColorFilter, caches its value, and records whether
        /// AWBLampHouse exists.
        /// </summary>
        public void SetTriggerMode(bool isTriggerMode, TriggerSource source)
        {
            if (isTriggerMode)
            {
                objIGXFeatureControl.GetEnumFeature("TriggerMode").SetValue("On");
                // source.ToString() sends the enum member name, so each member's name must match a
                // value of the camera's TriggerSource feature; Line0, for example, is sent as
                // Line0.
                objIGXFeatureControl.GetEnumFeature("TriggerSource").SetValue(source.ToString());
            }
            else
            {
                objIGXFeatureControl.GetEnumFeature("TriggerMode").SetValue("Off");

                m_bColorFilter = objIGXFeatureControl.IsImplemented("PixelColorFilter");
                if (m_bColorFilter)
                {
                    m_strPixelColorFilter = objIGXFeatureControl.GetEnumFeature("PixelColorFilter").GetValue();
                }

                //判断相机是否有白平衡光源选择功能
                m_bAwbLampHouse = objIGXFeatureControl.IsImplemented("AWBLampHouse");
            }
        }

        /// <summary>
        /// Executes TriggerSoftware on the camera; does nothing when not open.
        /// </summary>
        public void SendSoftTriggerCmd()
        {
            if (null != objIGXFeatureControl)
            {
                objIGXFeatureControl.GetCommandFeature("TriggerSoftware").Execute();
            }
        }

        private void SetAcquisitionMede()
        {
            if (null != objIGXFeatureControl)
            {
                //mode为"Continuous"时为设置设备为连续采集模式
                objIGXFeatureControl.GetEnumFeature("AcquisitionMode").SetValue("Continuous");
            }
        }

        /// <summary>
        /// Called by Open only when continuous mode was requested.
        /// </summary>
        private void __InitDevice()
        {
            if (null != objIGXFeatureControl)
            {
                //mode为"Continuous"时为设置设备为连续采集模式
                objIGXFeatureControl.GetEnumFeature("AcquisitionMode").SetValue("Continuous");
            }
        }

        /// <summary>
        /// DeviceLinkSelector is set to 0 first so that the throughput limit mode applies to link
        /// 0. Does nothing when not open.
        /// </summary>
        public void SetLinkThroughputLimit(bool IsDeviceLinkThroughputLimit)
        {
            if (null != objIGXFeatureControl)
            {
                objIGXFeatureControl.GetIntFeature("DeviceLinkSelector").SetValue(0);
                if (IsDeviceLinkThroughputLimit)
                {
                    objIGXFeatureControl.GetEnumFeature("DeviceLinkThroughputLimitMode").SetValue("On");
                }
                else
                {
                    objIGXFeatureControl.GetEnumFeature("DeviceLinkThroughputLimitMode").SetValue("Off");
                }
            }
        }

        /// <summary>
        /// Switches AcquisitionFrameRateMode on or off; does nothing when not open.
        /// </summary>
        public void SetAcquisitionFrameRate(bool IsAcquisitionFrameRate)
        {
            if (null != objIGXFeatureControl)
            {
                if (IsAcquisitionFrameRate)
                {
                    objIGXFeatureControl.GetEnumFeature("AcquisitionFrameRateMode").SetValue("On");
                }
                else
                {
                    objIGXFeatureControl.GetEnumFeature("AcquisitionFrameRateMode").SetValue("Off");
                }
                String strValue = objIGXFeatureControl.GetEnumFeature("AcquisitionFrameRateMode").GetValue();
                
            }
        }

        /// <summary>
        /// Turns ExposureAuto off as a side effect before reading CurrentAcquisitionFrameRate.
        /// Returns 0 when not open.
        /// </summary>
        public double GetFrameRate()
        {
            if (null != objIGXFeatureControl)
            {
                objIGXFeatureControl.GetEnumFeature("ExposureAuto").SetValue("Off");
                return objIGXFeatureControl.GetFloatFeature("CurrentAcquisitionFrameRate").GetValue();
            }
            else return 0;
        }

        /// <summary>
        /// 关闭流
        /// </summary>
        private void __CloseStream()
        {
            // Closes the stream without stopping the grab or unregistering the callback. Errors
            // are swallowed, and the handles are cleared only when Close succeeds.
            try
            {
                if (null != objIGXStream)
                {
                    objIGXStream.Close();
                    objIGXStream = null;
                    objIGXStreamFeatureControl = null;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// 关闭设备
        /// </summary>
        private void __CloseDevice()
        {
            // Errors are swallowed, and objIGXDevice is cleared only when Close succeeds.
            try
            {
                if (null != objIGXDevice)
                {
                    objIGXDevice.Close();
                    objIGXDevice = null;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Same teardown as Close, but each stage has its own catch, so a failing AcquisitionStop
        /// still lets the stream and device close, and no message box is shown.
        /// </summary>
        private void __CloseAll()
        {
            try
            {
                if (m_bIsSnap)
                {
                    if (null != objIGXFeatureControl)
                    {
                        objIGXFeatureControl.GetCommandFeature("AcquisitionStop").Execute();
                    }
                }
            }
            catch (Exception)
            { }

            objIGXFeatureControl = null;
            m_bIsSnap = false;
            try
            {
                if (null != objIGXStream)
                {
                    objIGXStream.StopGrab();
                    objIGXStream.UnregisterCaptureCallback();
                    objIGXStream.Close();
                    objIGXStream = null;
                    objIGXStreamFeatureControl = null;
                }
            }
            catch (Exception)
            { }

            __CloseDevice();
            m_bIsOpen = false;
        }
    }
}
