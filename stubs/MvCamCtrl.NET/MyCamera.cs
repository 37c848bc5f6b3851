// Stand-in for the Hikvision MVS camera SDK's .NET wrapper (MvCamCtrl.NET): a plain stand-in camera
// behind only the members that HikvisionCameraPart calls. It keeps the nodes written to it, and
// produces frames of a known scene (red rising left to right, green top to bottom, blue 128) in
// its pixel format: one frame a software trigger when trigger mode is on with the software source,
// frames at its frame rate when trigger mode is off; a frame is ready an exposure time after its
// trigger. Environment variables: MVCAM_DEVICES (devices found, default 1), MVCAM_OPEN_FAILURES
// (opens that fail first, default 0), MVCAM_PIXELFORMAT (Mono8, BayerGR8, BayerRG8, BayerGB8,
// BayerBG8, RGB8_Packed or BGR8_Packed; default Mono8). A production machine references the
// vendor's own assembly instead.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace MvCamCtrl.NET
{
    public class MyCamera
    {
        public const int MV_OK = 0;
        public const int MV_E_HANDLE = unchecked((int)0x80000000);
        public const uint MV_GIGE_DEVICE = 1;
        public const uint MV_USB_DEVICE = 4;
        /// <summary>
        /// Every failure here except a missed frame returns this one code; the vendor library
        /// returns distinct codes for cases such as a bad parameter or a call made out of order.
        /// </summary>
        private const int Error = unchecked((int)0x80000001);
        private const int NoData = unchecked((int)0x80000007);
        private const int SensorWidth = 640, SensorHeight = 480;

        private static readonly Dictionary<MvGvspPixelType, string> Layouts = new Dictionary<MvGvspPixelType, string>
        {
            { MvGvspPixelType.PixelType_Gvsp_Mono8, "m" },
            { MvGvspPixelType.PixelType_Gvsp_BayerGR8, "grbg" },
            { MvGvspPixelType.PixelType_Gvsp_BayerRG8, "rggb" },
            { MvGvspPixelType.PixelType_Gvsp_BayerGB8, "gbrg" },
            { MvGvspPixelType.PixelType_Gvsp_BayerBG8, "bggr" },
            { MvGvspPixelType.PixelType_Gvsp_RGB8_Packed, "rgb" },
            { MvGvspPixelType.PixelType_Gvsp_BGR8_Packed, "bgr" },
        };
        private static int _openFailures = Environment("MVCAM_OPEN_FAILURES", 0);

        private readonly object _lock = new object();
        private readonly Queue<DateTime> _triggers = new Queue<DateTime>();
        private Dictionary<string, double> _nodes;
        private bool _open, _grabbing;
        private DateTime _lastFrame;

        public static int MV_CC_EnumDevices_NET(uint nTLayerType, ref MV_CC_DEVICE_INFO_LIST stDevList)
        {
            // Devices are counted from MVCAM_DEVICES, and only when the GigE bit is asked for, so
            // a USB-only enumeration finds none; the vendor library lists the real devices of each
            // requested layer.
            int count = (nTLayerType & MV_GIGE_DEVICE) != 0 ? Environment("MVCAM_DEVICES", 1) : 0;
            stDevList.nDeviceNum = (uint)count;
            stDevList.pDeviceInfo = new IntPtr[count];
            for (int i = 0; i < count; i++)
            {
                MV_CC_DEVICE_INFO info = new MV_CC_DEVICE_INFO { nDeviceIndex = (uint)i };
                stDevList.pDeviceInfo[i] = Marshal.AllocHGlobal(Marshal.SizeOf(info));
                Marshal.StructureToPtr(info, stDevList.pDeviceInfo[i], false);
            }
            return MV_OK;
        }

        public int MV_CC_CreateDevice_NET(ref MV_CC_DEVICE_INFO stDevInfo)
        {
            MvGvspPixelType format;
            string name = System.Environment.GetEnvironmentVariable("MVCAM_PIXELFORMAT") ?? "Mono8";
            if (stDevInfo.nDeviceIndex >= Environment("MVCAM_DEVICES", 1) || !Enum.TryParse("PixelType_Gvsp_" + name, out format) || !Layouts.ContainsKey(format))
            {
                return Error;
            }
            _nodes = new Dictionary<string, double>
            {
                { "Width", SensorWidth }, { "Height", SensorHeight }, { "OffsetX", 0 }, { "OffsetY", 0 },
                { "PixelFormat", (uint)format }, { "TriggerMode", (uint)MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF },
                { "TriggerSource", (uint)MV_CAM_TRIGGER_SOURCE.MV_TRIGGER_SOURCE_LINE0 }, { "ExposureAuto", 0 },
                { "ExposureTime", 800 }, { "AcquisitionFrameRate", 10 }, { "BalanceRatioSelector", 0 },
                { "BalanceRatio0", 1024 }, { "BalanceRatio1", 1024 }, { "BalanceRatio2", 1024 },
                { "BlackLevel", 100 }, { "Saturation", 128 }, { "Hue", 128 },
            };
            return MV_OK;
        }

        public int MV_CC_OpenDevice_NET()
        {
            if (_nodes == null || _open || Interlocked.Decrement(ref _openFailures) >= 0)
            {
                return Error;
            }
            _open = true;
            return MV_OK;
        }

        /// <summary>
        /// Any known node takes any of the three setters here, with no check of the node's type,
        /// range or increment; the vendor library checks these.
        /// </summary>
        public int MV_CC_SetIntValue_NET(string strKey, uint nValue)
        {
            return Write(strKey, nValue);
        }

        public int MV_CC_SetEnumValue_NET(string strKey, uint nValue)
        {
            return Write(strKey, nValue);
        }

        public int MV_CC_SetFloatValue_NET(string strKey, float fValue)
        {
            return Write(strKey, fValue);
        }

        /// <summary>
        /// Reads an integer node; PayloadSize is the bytes of one frame.
        /// </summary>
        public int MV_CC_GetIntValue_NET(string strKey, ref MVCC_INTVALUE pstValue)
        {
            lock (_lock)
            {
                double value;
                if (strKey == "PayloadSize" && _open)
                {
                    value = _nodes["Width"] * _nodes["Height"] * (Layout.Length == 3 ? 3 : 1);
                }
                else if (!_open || !_nodes.TryGetValue(Key(strKey), out value))
                {
                    return Error;
                }
                pstValue.nCurValue = (uint)value;
                return MV_OK;
            }
        }

        /// <summary>
        /// Runs a command; TriggerSoftware makes a frame when trigger mode is on with the software
        /// source.
        /// </summary>
        public int MV_CC_SetCommandValue_NET(string strKey)
        {
            lock (_lock)
            {
                // Only TriggerSoftware is accepted here; the vendor library runs any command node
                // the camera has.
                if (!_open || strKey != "TriggerSoftware")
                {
                    return Error;
                }
                if (_grabbing && _nodes["TriggerMode"] == (uint)MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON && _nodes["TriggerSource"] == (uint)MV_CAM_TRIGGER_SOURCE.MV_TRIGGER_SOURCE_SOFTWARE)
                {
                    _triggers.Enqueue(DateTime.Now.AddMilliseconds(_nodes["ExposureTime"] / 1000));
                    Monitor.PulseAll(_lock);
                }
                return MV_OK;
            }
        }

        public int MV_CC_StartGrabbing_NET()
        {
            lock (_lock)
            {
                _grabbing = _open;
                _lastFrame = DateTime.Now;
                Monitor.PulseAll(_lock);
                return _open ? MV_OK : Error;
            }
        }

        public int MV_CC_StopGrabbing_NET()
        {
            lock (_lock)
            {
                _grabbing = false;
                _triggers.Clear();
                Monitor.PulseAll(_lock);
                return _open ? MV_OK : Error;
            }
        }

        public int MV_CC_CloseDevice_NET()
        {
            lock (_lock)
            {
                bool open = _open;
                _open = _grabbing = false;
                Monitor.PulseAll(_lock);
                return open ? MV_OK : Error;
            }
        }

        /// <summary>
        /// Forgets the device; it must be created again before the next open.
        /// </summary>
        public int MV_CC_DestroyDevice_NET()
        {
            lock (_lock)
            {
                _open = _grabbing = false;
                _nodes = null;
                return MV_OK;
            }
        }

        /// <summary>
        /// Copies the next frame into pData, waiting up to nMsec milliseconds for it; while grabbing
        /// is stopped no frame comes, so it fails at once.
        /// </summary>
        public int MV_CC_GetOneFrameTimeout_NET(IntPtr pData, uint nDataSize, ref MV_FRAME_OUT_INFO_EX pFrameInfo, int nMsec)
        {
            lock (_lock)
            {
                DateTime deadline = DateTime.Now.AddMilliseconds(nMsec);
                while (true)
                {
                    if (!_grabbing)
                    {
                        return NoData;
                    }
                    bool triggered = _nodes["TriggerMode"] == (uint)MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON;
                    DateTime? ready = triggered ? (_triggers.Count > 0 ? _triggers.Peek() : (DateTime?)null)
                        : _lastFrame.AddMilliseconds(Math.Max(1000 / _nodes["AcquisitionFrameRate"], _nodes["ExposureTime"] / 1000));
                    DateTime now = DateTime.Now;
                    if (ready <= now)
                    {
                        if (triggered) _triggers.Dequeue(); else _lastFrame = now;
                        break;
                    }
                    if (now >= deadline)
                    {
                        return NoData;
                    }
                    Monitor.Wait(_lock, (ready < deadline ? ready.Value : deadline) - now);
                }
                byte[] frame = Frame();
                if (frame.Length > nDataSize)
                {
                    return Error;
                }
                Marshal.Copy(frame, 0, pData, frame.Length);
                pFrameInfo = new MV_FRAME_OUT_INFO_EX
                {
                    nWidth = (ushort)_nodes["Width"],
                    nHeight = (ushort)_nodes["Height"],
                    enPixelType = (MvGvspPixelType)(uint)_nodes["PixelFormat"],
                    nFrameLen = (uint)frame.Length,
                };
                return MV_OK;
            }
        }

        /// <summary>
        /// Converts a frame; the stand-in converts a pixel type only to itself.
        /// </summary>
        public int MV_CC_ConvertPixelType_NET(ref MV_PIXEL_CONVERT_PARAM pstCvtParam)
        {
            if (pstCvtParam.enSrcPixelType != pstCvtParam.enDstPixelType || pstCvtParam.nDstBufferSize < pstCvtParam.nSrcDataLen)
            {
                return Error;
            }
            byte[] data = new byte[pstCvtParam.nSrcDataLen];
            Marshal.Copy(pstCvtParam.pSrcData, data, 0, data.Length);
            Marshal.Copy(data, 0, pstCvtParam.pDstBuffer, data.Length);
            return MV_OK;
        }

        private string Layout
        {
            get { return Layouts[(MvGvspPixelType)(uint)_nodes["PixelFormat"]]; }
        }

        /// <summary>
        /// The balance ratio is kept for each colour of the selector.
        /// </summary>
        private string Key(string name)
        {
            return name == "BalanceRatio" ? name + _nodes["BalanceRatioSelector"] : name;
        }

        private int Write(string name, double value)
        {
            lock (_lock)
            {
                string key = Key(name);
                if (!_open || !_nodes.ContainsKey(key))
                {
                    return Error;
                }
                double old = _nodes[key];
                _nodes[key] = value;
                // The region must stay on the sensor.
                if (_nodes["OffsetX"] + _nodes["Width"] > SensorWidth || _nodes["OffsetY"] + _nodes["Height"] > SensorHeight)
                {
                    _nodes[key] = old;
                    return Error;
                }
                Monitor.PulseAll(_lock);
                return MV_OK;
            }
        }

        private byte[] Frame()
        {
            int width = (int)_nodes["Width"], height = (int)_nodes["Height"], left = (int)_nodes["OffsetX"], top = (int)_nodes["OffsetY"];
            string layout = Layout;
            int channels = layout.Length == 3 ? 3 : 1;
            byte[] frame = new byte[width * height * channels];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int red = (x + left) * 255 / (SensorWidth - 1), green = (y + top) * 255 / (SensorHeight - 1), blue = 128;
                    for (int c = 0; c < channels; c++)
                    {
                        char colour = layout.Length == 4 ? layout[(y % 2) * 2 + x % 2] : layout[c];
                        frame[(y * width + x) * channels + c] = (byte)(colour == 'r' ? red : colour == 'g' ? green : colour == 'b' ? blue : (red + green + blue) / 3);
                    }
                }
            }
            return frame;
        }

        private static int Environment(string name, int defaultValue)
        {
            int value;
            return int.TryParse(System.Environment.GetEnvironmentVariable(name), out value) ? value : defaultValue;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO
        {
            public uint nDeviceIndex;
        }

        public struct MV_CC_DEVICE_INFO_LIST
        {
            public uint nDeviceNum;
            public IntPtr[] pDeviceInfo;
        }

        /// <summary>
        /// Only the current value is carried here; the vendor struct also reports the node's
        /// maximum, minimum and increment.
        /// </summary>
        public struct MVCC_INTVALUE
        {
            public uint nCurValue;
        }

        public struct MV_FRAME_OUT_INFO_EX
        {
            public ushort nWidth;
            public ushort nHeight;
            public MvGvspPixelType enPixelType;
            public uint nFrameLen;
        }

        public struct MV_PIXEL_CONVERT_PARAM
        {
            public ushort nWidth;
            public ushort nHeight;
            public MvGvspPixelType enSrcPixelType;
            public IntPtr pSrcData;
            public uint nSrcDataLen;
            public MvGvspPixelType enDstPixelType;
            public IntPtr pDstBuffer;
            public uint nDstBufferSize;
        }

        public enum MV_CAM_TRIGGER_MODE
        {
            MV_TRIGGER_MODE_OFF,
            MV_TRIGGER_MODE_ON,
        }

        public enum MV_CAM_TRIGGER_SOURCE
        {
            /// <summary>
            /// The members are numbered 0 and 1 here, while the vendor enum gives the software
            /// source the value 7, so raw values differ from the vendor library.
            /// </summary>
            MV_TRIGGER_SOURCE_LINE0,
            MV_TRIGGER_SOURCE_SOFTWARE,
        }

        public enum MV_CAM_EXPOSURE_AUTO_MODE
        {
            MV_EXPOSURE_AUTO_MODE_OFF,
        }

        public enum MV_CAM_BALANCERATIO_SELECTOR
        {
            MV_BALANCERATIO_SELECTOR_RED,
            MV_BALANCERATIO_SELECTOR_GREEN,
            MV_BALANCERATIO_SELECTOR_BLUE,
        }

        /// <summary>
        /// These members take sequential numbers here, while the vendor enum uses the GigE Vision
        /// pixel format codes, so a number cast from this enum differs from the vendor's.
        /// </summary>
        public enum MvGvspPixelType
        {
            PixelType_Gvsp_Mono8,
            PixelType_Gvsp_BayerGR8,
            PixelType_Gvsp_BayerRG8,
            PixelType_Gvsp_BayerGB8,
            PixelType_Gvsp_BayerBG8,
            PixelType_Gvsp_BayerGR10,
            PixelType_Gvsp_BayerRG10,
            PixelType_Gvsp_BayerGB10,
            PixelType_Gvsp_BayerBG10,
            PixelType_Gvsp_BayerGR12,
            PixelType_Gvsp_BayerRG12,
            PixelType_Gvsp_BayerGB12,
            PixelType_Gvsp_BayerBG12,
            PixelType_Gvsp_BayerGR10_Packed,
            PixelType_Gvsp_BayerRG10_Packed,
            PixelType_Gvsp_BayerGB10_Packed,
            PixelType_Gvsp_BayerBG10_Packed,
            PixelType_Gvsp_BayerGR12_Packed,
            PixelType_Gvsp_BayerRG12_Packed,
            PixelType_Gvsp_BayerGB12_Packed,
            PixelType_Gvsp_BayerBG12_Packed,
            PixelType_Gvsp_RGB8_Packed,
            PixelType_Gvsp_BGR8_Packed,
            PixelType_Gvsp_RGBA8_Packed,
            PixelType_Gvsp_BGRA8_Packed,
            PixelType_Gvsp_YUV422_Packed,
            PixelType_Gvsp_YUV422_YUYV_Packed,
        }
    }
}
