/*
 * Drives one camera through the MvCamCtrl.NET MyCamera API and turns its frames into HALCON images
 * attached to a Cell. OnInitialize calls Init, which lists GigE and USB devices, opens the first
 * one with retries and then calls Set. Set applies the ROI and trigger settings, reads the payload
 * size, starts a background receive thread and starts grabbing. The thread writes each frame's
 * image into the shared cell field and signals allMainLatch. TrigBlock creates that latch, calls
 * Trig, waits up to LineScanWaitTime and raises SendNewTOK and NewImage; GetOneFrame instead
 * triggers and reads one frame directly, and OnRelease stops the thread before closing the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using VI.Parts;
using VI.Entity.Cameras;
using MvCamCtrl.NET;
using VI.Core;
using VI.Entity;
using MyCamera = MvCamCtrl.NET.MyCamera;




namespace JALRAVIO.Cameras
{
    /// <summary>
    /// The attribute names HikvisionCameraPartSetting as the settings type, which OnInitialize
    /// casts base.Settings to, and declares the part as not simulated.
    /// </summary>
    [PartUsage(Style = "Device", SubStyle = "相机", SettingType = typeof(HikvisionCameraPartSetting), IsSimulated = false, Name = "海康相机", Description = "海康相机部件实现")]
    internal sealed class HikvisionCameraPart : PartBase, ICamerasPart
    {
        /// <summary>
        /// Static, so every instance writes to the one camera log that the static constructor
        /// creates.
        /// </summary>
        private static log4net.ILog Logger { get; set; }
        private string serialNum = String.Empty;

        /// <summary>
        /// ch:初始化设备信息结构体 | en:Create Structure of Device Information
        /// </summary>
        public static MyCamera.MV_CC_DEVICE_INFO device = new MyCamera.MV_CC_DEVICE_INFO();

        /// <summary>
        /// ch:创建设备列表 | en:Create Device List
        /// </summary>
        public static MyCamera.MV_CC_DEVICE_INFO_LIST m_pDeviceList = new MyCamera.MV_CC_DEVICE_INFO_LIST();

        /// <summary>
        /// Null means no device is open: OnInitialize calls Init again while it is null, every
        /// failure path in Init leaves it null, and OnRelease sets it back to null.
        /// </summary>
        private MyCamera m_pMyCamera = null;

        /// <summary>
        /// Loop condition of ReceiveImageWorkThread; RushParm sets it true before starting the
        /// thread and OnRelease clears it to end the loop.
        /// </summary>
        bool m_bGrabbing = false;
        /// <summary>
        /// The receive thread started by RushParm; OnRelease joins it before closing the device.
        /// </summary>
        System.Threading.Thread hReceiveThread;

        /// <summary>
        /// Reused across calls by the BayerRG8 branch of GetOneFrame, which fills every field it
        /// needs before each conversion.
        /// </summary>
        MyCamera.MV_PIXEL_CONVERT_PARAM stConverPixelParam = new MyCamera.MV_PIXEL_CONVERT_PARAM();

        private DateTime TrgTime = DateTime.Now;

        private Queue<string> IDs = new Queue<string>();

        /// <summary>
        /// Assigned in OnInitialize; every other member reads it, so OnInitialize must run before
        /// any of them.
        /// </summary>
        private HikvisionCameraPartSetting _setting;

        /// <summary>
        /// Camera PayloadSize read in RushParm; frame buffers are three times this, e.g. a payload
        /// of 5,013,504 bytes gives 15,040,512-byte buffers.
        /// </summary>
        uint g_nPayloadSize = 0;

        /// <summary>
        /// Position in the simulation image list; Trig reads the entry at this index, then advances
        /// it and wraps it back to 0 at the end of the list.
        /// </summary>
        int ImageDirsIndex = 0;
        private String oldID = "";

        private string ImageDir = null;


        List<string> files = new List<string>();

        

        private ManualResetEvent TrgResetEvent = new ManualResetEvent(false);
        /// <summary>
        /// Base for generated cell IDs: it is incremented before use, so the first generated cell
        /// gets ID "1000001".
        /// </summary>
        private int cellId = 1000000;
        /// <summary>
        /// Recreated with a count of 1 by each TrigBlock call; signalled by Trig in simulation or
        /// by the receive thread when a frame arrives.
        /// </summary>
        private CountdownEvent allMainLatch;
        /// <summary>
        /// Shared between Trig, which stores the caller's cell here, and the receive thread, which
        /// writes images into it or replaces it with a new Cell.
        /// </summary>
        private Cell cell;

        /// <summary>
        /// Runs once per type: it builds the camera log writer and raises its maximum file size to
        /// five times the setting's value.
        /// </summary>
        static HikvisionCameraPart()
        {

            TextLogWriterSetting setting = new TextLogWriterSetting("camera", "camera", "camera.log");
            setting.MaxFileSize *= 5;
            Logger = TextLogHelper.Create(setting);
        }
        /// <summary>
        /// In simulation it returns true without touching a device; otherwise it runs Init only
        /// while no camera is open, so a failed attempt is retried on the next call.
        /// </summary>
        protected override Boolean OnInitialize()
        {
            _setting = (HikvisionCameraPartSetting)base.Settings;

            if (base.IsSimulated)
            {
                Logger.Info("相机为模拟运行");
                return true;
            }
            else
            {
                if (m_pMyCamera == null)
                {
                    Logger.Info("相机开始初始化");
                    Init();

                }
            }

            // With no camera opened, initialisation has failed.
            return m_pMyCamera != null;
        }

        /// <summary>
        /// Opens the first enumerated device and, on success, calls Set, so grabbing and the
        /// receive thread start as part of opening; each failure returns early with m_pMyCamera
        /// null.
        /// </summary>
        private void Init()
        {
            if (!base.IsSimulated)
            {
                int nRet = MyCamera.MV_OK;
                // ch:创建设备列表 | en:Create Device List
                nRet = MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE, ref m_pDeviceList);
                // Any failure below leaves m_pMyCamera null, so OnInitialize will try Init again on
                // its next call.
                if (MyCamera.MV_OK != nRet || 0 == m_pDeviceList.nDeviceNum)
                {
                    // Enumeration failure and an empty device list are handled alike: only a log
                    // line, and m_pMyCamera stays null.
                    Logger.Info("***没有查找到相机***");
                    return;
                }
                // ch:选择查找到的第一台在线设备 | en:Select the first online device for connection
                device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_pDeviceList.pDeviceInfo[0], typeof(MyCamera.MV_CC_DEVICE_INFO));

                if (null == m_pMyCamera)
                {
                    m_pMyCamera = new MyCamera();
                    if (null == m_pMyCamera)
                    {
                        return;
                    }
                }


                // ch:创建设备 | en:Create device
                nRet = m_pMyCamera.MV_CC_CreateDevice_NET(ref device);
                // If creation fails, the MyCamera object is dropped, so the next Init starts again
                // from a new instance.
                if (MyCamera.MV_OK != nRet)
                {
                    m_pMyCamera = null;
                    return;
                }

                // ch:打开设备 | en:Open device
                nRet = m_pMyCamera.MV_CC_OpenDevice_NET();
                // Retry count and delay come from the settings; the delay is passed to
                // Thread.Sleep in milliseconds, e.g. 3 retries at 500 ms add at most 1.5 s of
                // waiting.
                int reConnectTimes = _setting.ReConnectionTimes;
                int reConnectDelay = _setting.ReconnectionDelay;
                if (MyCamera.MV_OK != nRet)
                {
                    Logger.Info("相机未释放，开启相机失败");
                    // The first open has already failed here; this loop makes up to reConnectTimes
                    // further attempts, logging the first one as attempt 0.
                    for (int i = 0; i < reConnectTimes; i++)
                    {
                        Logger.Info(string.Format("开始第{0}次重新连接相机", i.ToString()));
                        System.Threading.Thread.Sleep(reConnectDelay);
                        nRet = m_pMyCamera.MV_CC_OpenDevice_NET();
                        if (nRet == MyCamera.MV_OK)
                        {
                            // Setting i past the limit ends the loop after a successful open, so
                            // nRet stays MV_OK for the check below.
                            i = reConnectTimes + 1;
                        }
                    }

                    // All retries failed: the handle is destroyed and the reference cleared so
                    // that a later Init creates a fresh device.
                    if (MyCamera.MV_OK != nRet)
                    {
                        Logger.Info("***开启相机失败***");
                        m_pMyCamera.MV_CC_DestroyDevice_NET();
                        m_pMyCamera = null;
                        return;
                    }
                }

                Logger.Info("***开启相机成功***");

                // Starts acquisition right after opening, so a successful Init leaves the receive
                // thread running.
                this.Set();
            }
        }

        /// <summary>
        /// Runs in a fixed order: ROI, payload size, receive thread, trigger settings, then
        /// StartGrabbing.
        /// </summary>
        private void RushParm()
        {
            int nRet;

            //ROI设置
            if (_setting.RoiHeight != 0 && _setting.RoiWidth != 0)
            {
                // ROI is applied only when both width and height are non-zero; with either at 0
                // the camera keeps its current frame size.
                Logger.Info(String.Format("[相机]ROI设置，宽度{0},高度{1},起始X{2},起始Y{3}", _setting.RoiWidth, _setting.RoiHeight, _setting.RoiOffsetX, _setting.RoiOffsetY));
                m_pMyCamera.MV_CC_SetIntValue_NET("Width", (uint)_setting.RoiWidth);
                m_pMyCamera.MV_CC_SetIntValue_NET("Height", (uint)_setting.RoiHeight);
                m_pMyCamera.MV_CC_SetIntValue_NET("OffsetX", (uint)_setting.RoiOffsetX);
                nRet = m_pMyCamera.MV_CC_SetIntValue_NET("OffsetY", (uint)_setting.RoiOffsetY);
            }
            //开启取图
            m_bGrabbing = true;

            // PayloadSize is read after the ROI writes, so the buffers sized from it match the
            // cropped frame.
            MyCamera.MVCC_INTVALUE stParam = new MyCamera.MVCC_INTVALUE();
            nRet = m_pMyCamera.MV_CC_GetIntValue_NET("PayloadSize", ref stParam);
            g_nPayloadSize = stParam.nCurValue;

            // The thread starts before StartGrabbing; until frames arrive, its reads time out
            // after 1000 ms and the loop tries again.
            hReceiveThread = new System.Threading.Thread(ReceiveImageWorkThread);
            hReceiveThread.IsBackground = true;
            hReceiveThread.Start(m_pMyCamera);

            // In software-trigger mode SetTrigMode and SetOutLine run first, but the two writes
            // after them always leave TriggerMode on with the software source, whatever TRGMode
            // says.
            if (SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().CameraTrigMode == CameraTrgMode.SoftwareTrg)
            {
                SetTrigMode();
                SetOutLine();
                SetExposureTime(_setting.ExposureTimeCurrent);
                //软触发模式开启
                m_pMyCamera.MV_CC_SetEnumValue_NET("TriggerMode", (uint)MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON);
                m_pMyCamera.MV_CC_SetEnumValue_NET("TriggerSource", (uint)MyCamera.MV_CAM_TRIGGER_SOURCE.MV_TRIGGER_SOURCE_SOFTWARE);
            }

            // Grabbing starts last, after trigger mode is configured, so the first frames are
            // taken under the final trigger settings.
            nRet = m_pMyCamera.MV_CC_StartGrabbing_NET();
        }
        #region
        /// <summary>
        /// Red, Green and Blue select the balance channel and then write BalanceRatio; BlackLevel,
        /// Saturation and Hue are written under their own names; any other name is ignored.
        /// </summary>
        public void SetBalance(string color, uint value)
        {
            // In simulation, or with no camera opened, nothing is written.
            if (!_setting.IsSimulated && m_pMyCamera != null)
            {
                switch (color)
                {
                    case "Red":
                    case "Green":
                    case "Blue":
                        m_pMyCamera.MV_CC_SetEnumValue_NET("BalanceRatioSelector", (uint)(color == "Red" ? MyCamera.MV_CAM_BALANCERATIO_SELECTOR.MV_BALANCERATIO_SELECTOR_RED : color == "Green" ? MyCamera.MV_CAM_BALANCERATIO_SELECTOR.MV_BALANCERATIO_SELECTOR_GREEN : MyCamera.MV_CAM_BALANCERATIO_SELECTOR.MV_BALANCERATIO_SELECTOR_BLUE));
                        m_pMyCamera.MV_CC_SetIntValue_NET("BalanceRatio", value);
                        break;
                    case "BlackLevel":
                    case "Saturation":
                    case "Hue":
                        m_pMyCamera.MV_CC_SetIntValue_NET(color, value);
                        break;
                }
            }
        }
        /// <summary>
        /// 获取Balance
        /// </summary>
        /// <param name="itemName">项目名称，如Red</param>
        /// <returns>值或者0</returns>
        public int GetBalance(string itemName)
        {
            // In simulation, or with no camera opened, 0 is returned without touching m_pMyCamera.
            if (!_setting.IsSimulated && m_pMyCamera != null)
            {
                // Zero-initialised, so an unknown item name, or a read that fails without filling
                // it, returns 0.
                MyCamera.MVCC_INTVALUE stParam = new MyCamera.MVCC_INTVALUE();
                switch (itemName)
                {
                    case "Red":
                        {
                            m_pMyCamera.MV_CC_SetEnumValue_NET("BalanceRatioSelector", (uint)MyCamera.MV_CAM_BALANCERATIO_SELECTOR.MV_BALANCERATIO_SELECTOR_RED);
                            m_pMyCamera.MV_CC_GetIntValue_NET("BalanceRatio", ref stParam);
                            break;
                        }
                    case "Green":
                        {
                            m_pMyCamera.MV_CC_SetEnumValue_NET("BalanceRatioSelector", (uint)MyCamera.MV_CAM_BALANCERATIO_SELECTOR.MV_BALANCERATIO_SELECTOR_GREEN);
                            m_pMyCamera.MV_CC_GetIntValue_NET("BalanceRatio", ref stParam);
                            break;
                        }
                    case "Blue":
                        {
                            m_pMyCamera.MV_CC_SetEnumValue_NET("BalanceRatioSelector", (uint)MyCamera.MV_CAM_BALANCERATIO_SELECTOR.MV_BALANCERATIO_SELECTOR_BLUE);
                            m_pMyCamera.MV_CC_GetIntValue_NET("BalanceRatio", ref stParam);
                            break;
                        }
                    case "BlackLevel":
                    case "Saturation":
                    case "Hue":
                        {
                            m_pMyCamera.MV_CC_GetIntValue_NET(itemName, ref stParam);
                            break;
                        }
                }
                // nCurValue is unsigned and cast to int, so values above int.MaxValue would come
                // out negative.
                return (int)stParam.nCurValue;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Writes the Line0 trigger source whatever TRGSource holds; TRGSource only appears in the
        /// log line.
        /// </summary>
        public void SetOutLine()
        {
            m_pMyCamera.MV_CC_SetEnumValue_NET("TriggerSource", (uint)MyCamera.MV_CAM_TRIGGER_SOURCE.MV_TRIGGER_SOURCE_LINE0);

            Logger.Info(string.Format("[相机]光源触发信号接口:{0}", _setting.TRGSource));
        }

        /// <summary>
        /// 触发模式
        /// </summary>
        public void SetTrigMode()
        {

            //线触发开启
            if (_setting.TRGMode)
            {
                // TRGMode true writes TriggerMode off with source Line0, and false writes
                // TriggerMode on with the software source; in RushParm both are followed by writes
                // that switch to software triggering.
                m_pMyCamera.MV_CC_SetEnumValue_NET("TriggerMode", (uint)MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF);

                m_pMyCamera.MV_CC_SetEnumValue_NET("TriggerSource", (uint)MyCamera.MV_CAM_TRIGGER_SOURCE.MV_TRIGGER_SOURCE_LINE0);
            }
            else
            {
                m_pMyCamera.MV_CC_SetEnumValue_NET("TriggerMode", (uint)MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON);

                m_pMyCamera.MV_CC_SetEnumValue_NET("TriggerSource", (uint)MyCamera.MV_CAM_TRIGGER_SOURCE.MV_TRIGGER_SOURCE_SOFTWARE);
            }
            Logger.Info(string.Format("[相机]触发模式:{0}", _setting.TRGMode));
        }

        /// <summary>
        /// 设置曝光时间
        /// </summary>
        public void SetExposureTime(double t = 800)
        {
            // ExposureAuto is switched off on the next line before the fixed time is written, so
            // that the value set here is kept.
            int nRet = 0;
            //关闭自动曝光
            m_pMyCamera.MV_CC_SetEnumValue_NET("ExposureAuto", (uint)MyCamera.MV_CAM_EXPOSURE_AUTO_MODE.MV_EXPOSURE_AUTO_MODE_OFF);
            // The double goes to float by way of its string form, e.g. 800 becomes "800" and then
            // 800f; exceptions from parsing or from the SDK call are caught and logged.
            try
            {
                //设置了曝光时间后会缩短触发的图像采集时间间隔
                nRet = m_pMyCamera.MV_CC_SetFloatValue_NET("ExposureTime", float.Parse(t.ToString()));
                if (nRet == MyCamera.MV_OK)
                {
                    Logger.InfoFormat("[相机]曝光时间:{0}us", t);
                }
            }
            catch (Exception)
            {
                Logger.InfoFormat("设置曝光时间出错");
            }

            // The final log line depends only on nRet, which the catch branch leaves at its value
            // before the throw.
            if (nRet != MyCamera.MV_OK)
            {
                Logger.InfoFormat("***设置曝光时间失败***");
            }
            else
            {
                Logger.InfoFormat("***设置曝光时间成功***");
            }
        }


        /// <summary>
        /// 获取单帧图像
        /// </summary>
        /// <returns></returns>
        public HalconDotNet.HObject GetOneFrame()
        {
            // Needs an open camera and sends one software trigger; if the trigger command fails,
            // no buffer is allocated and null is returned.
            int nRet = 0;
            //打开触发一帧
            nRet = m_pMyCamera.MV_CC_SetCommandValue_NET("TriggerSoftware");
            if (nRet == MyCamera.MV_OK)
            {
                MyCamera.MV_FRAME_OUT_INFO_EX stFrameInfo = new MyCamera.MV_FRAME_OUT_INFO_EX();
                // Each call allocates a fresh unmanaged buffer three times the payload size, freed
                // on return, so each returned HALCON image is built as a copy of its own.
                IntPtr pData = Marshal.AllocHGlobal((Int32)(g_nPayloadSize * 3));
                UInt32 nDataSize = g_nPayloadSize * 3;

                HalconDotNet.HObject origImage = new HalconDotNet.HObject();

                HalconDotNet.HObject ho_Image = new HalconDotNet.HObject();
                IntPtr img = IntPtr.Zero;
                try
                {
                    // Waits up to 1000 ms for a frame; on timeout or error, control falls through
                    // to the final return null after the finally block frees pData.
                    nRet = m_pMyCamera.MV_CC_GetOneFrameTimeout_NET(pData, nDataSize, ref stFrameInfo, 1000);
                    if (nRet == MyCamera.MV_OK)
                    {
                        Logger.Info(String.Format("采图成功:{0}", stFrameInfo.enPixelType));
                        // Colour formats are matched by exact pixel type below; every other format
                        // goes to the mono branch.
                        if (IsColorPixelFormat(stFrameInfo.enPixelType))
                        {
                            switch (stFrameInfo.enPixelType)
                            {
                                // GenImage1Extern only wraps pData without copying (no clear
                                // procedure), and CfaToRgb writes a new RGB image, so the returned
                                // ho_Image still holds its data after pData is freed.
                                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8:
                                    Logger.Info("当前为彩色相机GB8模式");
                                    img = pData;
                                    HalconDotNet.HOperatorSet.GenImage1Extern(
                        out origImage, new HalconDotNet.HTuple("byte"),
                        stFrameInfo.nWidth,
                        stFrameInfo.nHeight,
                        img,
                        IntPtr.Zero);
                                    // IsBestFrame picks the edge-directed bilinear_dir
                                    // interpolation; otherwise plain bilinear is used.
                                    if (_setting.IsBestFrame == true)
                                    {
                                        HalconDotNet.HOperatorSet.CfaToRgb(origImage, out ho_Image, new HalconDotNet.HTuple("bayer_gb"), new HalconDotNet.HTuple("bilinear_dir"));
                                    }
                                    else
                                    {
                                        HalconDotNet.HOperatorSet.CfaToRgb(origImage, out ho_Image, new HalconDotNet.HTuple("bayer_gb"), new HalconDotNet.HTuple("bilinear"));
                                    }
                                    return ho_Image;

                                // GenImageInterleaved copies the packed RGB bytes into a new
                                // three-channel image, so origImage can be returned after pData is
                                // freed.
                                case MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed:
                                    Logger.Info("当前为彩色相机RGB模式");
                                    img = pData;
                                    HalconDotNet.HOperatorSet.GenImageInterleaved(
                                        out origImage, img, "rgb",
                                        stFrameInfo.nWidth,
                                        stFrameInfo.nHeight,
                                        -1, "byte", 0, 0, 0, 0, -1, 0);
                                    return origImage;
                                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8:
                                    Logger.Info("当前为彩色相机BG8模式");
                                    img = pData;
                                    HalconDotNet.HOperatorSet.GenImage1Extern(
                        out origImage, new HalconDotNet.HTuple("byte"),
                        stFrameInfo.nWidth,
                        stFrameInfo.nHeight,
                        img,
                        IntPtr.Zero);
                                    if (_setting.IsBestFrame == true)
                                    {
                                        HalconDotNet.HOperatorSet.CfaToRgb(origImage, out ho_Image, new HalconDotNet.HTuple("bayer_bg"), new HalconDotNet.HTuple("bilinear_dir"));
                                    }
                                    else
                                    {
                                        HalconDotNet.HOperatorSet.CfaToRgb(origImage, out ho_Image, new HalconDotNet.HTuple("bayer_bg"), new HalconDotNet.HTuple("bilinear"));
                                    }
                                    return ho_Image;
                                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8:
                                    Logger.Info("当前为彩色相机RG8模式");
                                    img = pData;
                                    // The RG8 path converts into a newly allocated buffer of width ×
                                    // height × 3 + 2048 bytes, e.g. 2448 × 2048 × 3 + 2048 =
                                    // 15,042,560 bytes, demosaics the converted frame and frees the
                                    // buffer.
                                    stConverPixelParam.nWidth = stFrameInfo.nWidth;
                                    stConverPixelParam.nHeight = stFrameInfo.nHeight;
                                    stConverPixelParam.pSrcData = pData;
                                    stConverPixelParam.nSrcDataLen = stFrameInfo.nFrameLen;
                                    stConverPixelParam.enSrcPixelType = stFrameInfo.enPixelType;
                                    stConverPixelParam.enDstPixelType = MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8;
                                    // Freed after CfaToRgb has produced its own copy, so the
                                    // wrapped origImage is not returned.
                                    stConverPixelParam.pDstBuffer = Marshal.AllocHGlobal(stFrameInfo.nWidth * stFrameInfo.nHeight * 3 + 2048);
                                    stConverPixelParam.nDstBufferSize = (uint)(stFrameInfo.nWidth * stFrameInfo.nHeight * 3) + 2048;
                                    m_pMyCamera.MV_CC_ConvertPixelType_NET(ref stConverPixelParam);
                                    HalconDotNet.HOperatorSet.GenImage1Extern(out origImage, new HalconDotNet.HTuple("byte"), stFrameInfo.nWidth, stFrameInfo.nHeight, stConverPixelParam.pDstBuffer, IntPtr.Zero);
                                    HalconDotNet.HOperatorSet.CfaToRgb(origImage, out ho_Image, new HalconDotNet.HTuple("bayer_rg"), new HalconDotNet.HTuple("bilinear_dir"));
                                    Marshal.FreeHGlobal(stConverPixelParam.pDstBuffer);
                                    return ho_Image;
                                // Colour formats without a case here, such as BayerGR8, BGR8 or
                                // YUV422, give null; the finally block still frees pData.
                                default:
                                    Logger.Info("相机图像格式不支持");
                                    return null;
                            }
                        }
                        else
                        {
                            Logger.Info("当前为黑白相机模式");
                            img = pData;
                            //转为Halcon格式，复制图像，因为缓冲区在返回时释放
                            HalconDotNet.HOperatorSet.GenImage1(
                      out origImage, new HalconDotNet.HTuple("byte"),
                      stFrameInfo.nWidth,
                      stFrameInfo.nHeight,
                      img);
                            return origImage;
                        }
                    }
                }
                finally
                {
                    // Runs on every return path and on exceptions, so each allocation in this
                    // method is freed exactly once.
                    Marshal.FreeHGlobal(pData);
                }
            }
            // Reached when the trigger, the frame read or the format match fails.
            return null;
        }

        #endregion
        protected override Boolean OnRelease()
        {


            // In simulation no device was opened, so there is nothing to stop or close.
            if (base.IsSimulated)
            {
                return true;
            }
            try
            {
                // Ends the receive loop, stops grabbing and waits for the receive thread, then
                // closes and destroys the device, so that it is free for the next open and the
                // thread never reads a closed or null camera.
                m_bGrabbing = false;
                m_pMyCamera.MV_CC_StopGrabbing_NET();
                hReceiveThread?.Join();
                m_pMyCamera.MV_CC_CloseDevice_NET();
                m_pMyCamera.MV_CC_DestroyDevice_NET();
                m_pMyCamera = null;
            }
            catch (Exception e)
            {
                ShowException(e);
            }

            // Reports success even when a release step threw.
            return true;
        }

        /// <summary>
        /// 打开时异常
        /// </summary>
        /// <param name="exception"></param>

        private void ShowException(Exception exception)
        {
            HikvisionCameraPartSetting setting = (HikvisionCameraPartSetting)base.Settings;
        }

        /// <summary>
        /// 检查状态，是否在正常模式
        /// </summary>
        /// <returns></returns>
        public VI.Entity.Status Checktatus()
        {
            if (_setting.IsSimulated)
            {
                return Status.Stop;
            }
            else
            {
                return Status.Stop;
            }
        }

        /// <summary>
        /// 重连设备
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private Boolean Reconnect(String source)
        {
            return true;
        }

        public override bool IsBackGroundInitialization
        {
            get { return true; }
        }
        /// <summary>
        /// Returns the configured value, not one read from the camera; SetExposureTime does not
        /// update the setting.
        /// </summary>
        public double GetExposureTime()
        {
            return _setting.ExposureTimeCurrent;
        }
        /// <summary>
        /// Returns the configured Fps setting; the camera is not queried.
        /// </summary>
        public double GetFps()
        {
            return _setting.Fps;
        }
        public double GetPixelSize()
        {
            return 0;
        }
        public Size GetFrameSize()
        {
            return new Size();
        }
        public double GetRatio()
        {
            return 0;
        }
        /// <summary>
        /// Init calls this once after opening; each call runs RushParm again, which starts another
        /// receive thread and calls StartGrabbing.
        /// </summary>
        public void Set()
        {
            RushParm();
        }

        /// <summary>
        /// Raised by EventInvoke after SendNewTOK, once per TrigBlock call, whether or not an image
        /// arrived.
        /// </summary>
        public event NewImageHandle NewImage;
        /// <summary>
        /// Raised only for a non-null cell.
        /// </summary>
        public event TOKHandle SendNewTOK;

        /// <summary>
        /// Stores the cell for the receive thread first, then starts acquisition according to the
        /// simulation flag and trigger mode.
        /// </summary>
        public void Trig(Cell cell)
        {

            this.cell = cell;


            if (_setting.IsSimulated)
            {
                // The file list is cached on the shared AOISetting and built only while it is
                // null, so later files in ReadImagePath go unseen until it is cleared; the index
                // restarts at 0 on that first load unless IsAutoContinue is set.
                if (SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().ImageDirs == null)
                {
                    SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().ImageDirs = Directory.GetFiles(_setting.ReadImagePath).ToList();

                    if (!_setting.IsAutoContinue)
                    {
                        ImageDirsIndex = 0;
                    }
                }

                List<string> filesDirs = SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().ImageDirs;

                // Wraps around, e.g. with 3 files and index 3 the next read is file 0 again.
                if (ImageDirsIndex >= filesDirs.Count)
                {
                    ImageDirsIndex = 0;
                }
                string dir = filesDirs[ImageDirsIndex];
                ImageDirsIndex++;
                Logger.Info(string.Format("[读取图片]{0},电池片ID为{1}", dir, cell.ID));
                HalconDotNet.HObject image;
                // ReadImage loads the file into a new HALCON image, so in simulation the cell's
                // image is ready before the latch is signalled.
                HalconDotNet.HOperatorSet.ReadImage(out image, new HalconDotNet.HTuple(dir));

                cell.Image = image;
                cell.ImageSource = dir;


                // In simulation the image is ready at once, so the latch is released here and
                // TrigBlock raises the events without waiting.
                allMainLatch?.Signal();
            }
            else
            {
                #region

                TrgTime = DateTime.Now;

                int nRet = 0;

                // Software trigger: one TriggerSoftware command; the frame itself arrives on the
                // receive thread, which fills this.cell.
                if (SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().CameraTrigMode == CameraTrgMode.SoftwareTrg)
                {
                    // With no camera opened, the trigger fails as for a camera that is offline.
                    nRet = m_pMyCamera?.MV_CC_SetCommandValue_NET("TriggerSoftware") ?? MyCamera.MV_E_HANDLE;

                    if (nRet == MyCamera.MV_OK)
                        Logger.InfoFormat("[相机]{0}[{1}]", this.GetType().Name + "开始采集", cell.ID);
                    else
                        Logger.InfoFormat("[相机]{0}[{1}]", this.GetType().Name + "采集失败，请检查相机是否离线", cell.ID);
                }

                #region

                // Hardware trigger sends nothing; the image arrives when an external signal fires
                // the camera and the receive thread stores it in this.cell.
                if (SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().CameraTrigMode == CameraTrgMode.HardwareTrg)
                {
                    Logger.InfoFormat("[相机]等待{0}{1}", this.GetType().Name + "外触发采集完成", cell.ID);
                    this.cell = cell;
                }
                #endregion
                #endregion
            }

        }


        /// <summary>
        /// Sleeps TokTime, creates a fresh latch, triggers and waits at most LineScanWaitTime
        /// milliseconds; the events are raised on both the success and the timeout path.
        /// </summary>
        public void TrigBlock(Cell cell)
        {
            // TrgResetEvent is reset here but is never set or waited on.
            TrgResetEvent.Reset();
            // Every call is delayed by TokTime milliseconds before the trigger, so this time adds
            // to each cycle.
            Thread.Sleep(_setting.TokTime);
            // A fresh latch is created before Trig, so a signal from the simulation path or the
            // receive thread lands on this call's latch.
            allMainLatch = new CountdownEvent(1);
            DateTime time = DateTime.Now;

            Trig(cell);
            Logger.InfoFormat("[相机]超时采图开始{0},限时{1}毫秒", cell.ID, SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().LineScanWaitTime);

            // The Wait result is not used; the check on cell.Image below decides whether a timeout
            // is logged.
            allMainLatch.Wait(SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().LineScanWaitTime);

            // Checks the cell passed in, the one the events hand on, not the shared cell field,
            // which the receive thread may have replaced with a new Cell.
            if (cell.Image == null)
            {
                Logger.InfoFormat("[相机]采图超时{0},耗时{1}毫秒", cell.ID, (DateTime.Now - time).TotalMilliseconds);
                // On timeout the events still fire, with cell.Image null, so consumers must allow
                // for a missing image.
                EventInvoke(cell);
            }
            else
            {
                Logger.InfoFormat("[相机]采图完成{0},耗时{1}毫秒", cell.ID, (DateTime.Now - time).TotalMilliseconds);
                EventInvoke(cell);
            }
        }

        /// <summary>
        /// CCD采像线程
        /// </summary>
        public void ReceiveImageWorkThread(object obj)
        {
            // The obj argument is not read; every call goes through the m_pMyCamera field.
            int nRet = 0;
            MyCamera.MV_FRAME_OUT_INFO_EX stFrameInfo = new MyCamera.MV_FRAME_OUT_INFO_EX();

            // Two buffers, each three times the payload; they are allocated once and reused for
            // every frame, so each frame overwrites the previous one.
            IntPtr pData = Marshal.AllocHGlobal((Int32)(g_nPayloadSize * 3));
            if (pData == IntPtr.Zero)
            {
                return;
            }
            IntPtr pDataForSaveImage = Marshal.AllocHGlobal((Int32)(g_nPayloadSize * 3));
            if (pDataForSaveImage == IntPtr.Zero)
            {
                return;
            }

            UInt32 nDataSize = g_nPayloadSize * 3;
            IntPtr img = IntPtr.Zero;
            // The loop runs while m_bGrabbing is true; it is set before the thread starts and
            // cleared at release, or the thread stops by a break below.
            while (m_bGrabbing)
            {
                // Blocks up to 1000 ms; a failed or timed-out read skips the body and goes back to
                // the loop condition.
                nRet = m_pMyCamera.MV_CC_GetOneFrameTimeout_NET(pData, nDataSize, ref stFrameInfo, 1000);

                if (nRet == MyCamera.MV_OK)
                {
                    // A new cell is made when no cell is stored, or in LineTrg or None mode; in
                    // software or hardware mode with a cell stored, the frame goes into the cell
                    // Trig stored. E.g. in LineTrg mode with cellId 1000000 the frame goes to a
                    // new cell with ID "1000001".
                    if (!(cell != null && SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().CameraTrigMode != CameraTrgMode.LineTrg) || SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().CameraTrigMode == CameraTrgMode.None)
                    {
                        //创建新的cell，同时将cell传参覆盖
                        cellId++;
                        Logger.Info(String.Format("采图成功:{0}，生成新cell", cellId.ToString()));
                        cell = new Cell() { ID = cellId.ToString() };
                    }
                    else
                    {
                        Logger.Info(String.Format("采图成功:{0}", cell.ID.ToString()));
                    }
                    HalconDotNet.HObject origImage = new HalconDotNet.HObject();
                    HalconDotNet.HObject ho_Image = new HalconDotNet.HObject();

                    if (IsColorPixelFormat(stFrameInfo.enPixelType))
                    {
                        Logger.Info(string.Format("当前为图像格式为{0}", stFrameInfo.enPixelType.ToString()));
                        switch (stFrameInfo.enPixelType)
                        {
                            case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8:
                                Logger.Info("当前为彩色相机GB8模式");
                                // pData is only wrapped; CfaToRgb writes a separate image, so
                                // cell.Image is not changed when the next frame overwrites pData.
                                img = pData;
                                HalconDotNet.HOperatorSet.GenImage1Extern(
                                    out origImage, new HalconDotNet.HTuple("byte"),
                                    stFrameInfo.nWidth,
                                    stFrameInfo.nHeight,
                                    img,
                                    IntPtr.Zero);
                                if (_setting.IsBestFrame == true)
                                {
                                    HalconDotNet.HOperatorSet.CfaToRgb(origImage, out ho_Image, new HalconDotNet.HTuple("bayer_gb"), new HalconDotNet.HTuple("bilinear_dir"));
                                    cell.Image = ho_Image;
                                }
                                else
                                {

                                    HalconDotNet.HOperatorSet.CfaToRgb(origImage, out ho_Image, new HalconDotNet.HTuple("bayer_gb"), new HalconDotNet.HTuple("bilinear"));
                                    cell.Image = ho_Image;
                                }
                                // Signal is called only while the count is above zero, because
                                // CountdownEvent.Signal throws once the count has reached zero,
                                // e.g. when a second frame arrives before the next TrigBlock.
                                if (allMainLatch != null && allMainLatch.CurrentCount > 0)
                                    allMainLatch?.Signal();
                                break;
                            case MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed:
                                Logger.Info("当前为彩色相机RGB模式");
                                img = pData;
                                HalconDotNet.HOperatorSet.GenImageInterleaved(
                                    out origImage, img, "rgb",
                                    stFrameInfo.nWidth,
                                    stFrameInfo.nHeight,
                                    -1, "byte", 0, 0, 0, 0, -1, 0);
                                // GenImageInterleaved copies the data, so the stored image does
                                // not depend on pData.
                                cell.Image = origImage;
                                if (allMainLatch != null && allMainLatch.CurrentCount > 0)
                                    allMainLatch?.Signal();
                                break;
                            case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8:
                                Logger.Info("当前为彩色相机BG8模式");
                                img = pData;
                                HalconDotNet.HOperatorSet.GenImage1Extern(
                                    out origImage, new HalconDotNet.HTuple("byte"),
                                    stFrameInfo.nWidth,
                                    stFrameInfo.nHeight,
                                    img,
                                    IntPtr.Zero);
                                if (_setting.IsBestFrame == true)
                                {
                                    HalconDotNet.HOperatorSet.CfaToRgb(origImage, out ho_Image, new HalconDotNet.HTuple("bayer_bg"), new HalconDotNet.HTuple("bilinear_dir"));
                                    cell.Image = ho_Image;
                                }
                                else
                                {
                                    HalconDotNet.HOperatorSet.CfaToRgb(origImage, out ho_Image, new HalconDotNet.HTuple("bayer_bg"), new HalconDotNet.HTuple("bilinear"));
                                    cell.Image = ho_Image;
                                }
                                if (allMainLatch != null && allMainLatch.CurrentCount > 0)
                                    allMainLatch?.Signal();

                                break;

                            // Unlike GetOneFrame, this branch demosaics pData directly with
                            // bayer_rg and does no pixel conversion first.
                            case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8:
                                img = pData;
                                HalconDotNet.HOperatorSet.GenImage1Extern(
                                    out origImage, new HalconDotNet.HTuple("byte"),
                                    stFrameInfo.nWidth,
                                    stFrameInfo.nHeight,
                                    img,
                                    IntPtr.Zero);
                                if (_setting.IsBestFrame)
                                {
                                    HalconDotNet.HOperatorSet.CfaToRgb(origImage, out ho_Image, new HalconDotNet.HTuple("bayer_rg"), new HalconDotNet.HTuple("bilinear_dir"));
                                    cell.Image = ho_Image;
                                }
                                else
                                {
                                    HalconDotNet.HOperatorSet.CfaToRgb(origImage, out ho_Image, new HalconDotNet.HTuple("bayer_rg"), new HalconDotNet.HTuple("bilinear"));
                                    cell.Image = ho_Image;
                                }

                                if (allMainLatch != null && allMainLatch.CurrentCount > 0)
                                    allMainLatch?.Signal();
                                break;
                            default:
                                Logger.Info("相机图像格式不支持");
                                // Only this frame is dropped; the thread goes on to the next one.
                                continue;
                        }

                        if (nRet != MyCamera.MV_OK)
                        {
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {

                        Logger.Info("当前为黑白相机模式");
                        img = pData;
                        //转为Halcon格式，复制图像，因为下一帧会写入同一缓冲区
                        HalconDotNet.HOperatorSet.GenImage1(
              out origImage, new HalconDotNet.HTuple("byte"),
              stFrameInfo.nWidth,
              stFrameInfo.nHeight,
              img);
                        // GenImage1 has copied the frame, so the stored image survives the next
                        // read into pData.
                        cell.Image = origImage;
                        if (allMainLatch != null && allMainLatch.CurrentCount > 0)
                            allMainLatch.Signal();
                        if (nRet != MyCamera.MV_OK)
                        {
                            break;
                        }
                        else
                        {
                            continue;
                        }

                    }
                }
            }

            // Buffers are freed when the loop ends.
            if (pData != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pData);
            }
            if (pDataForSaveImage != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pDataForSaveImage);
            }
            // img points into pData, freed above, once a frame was taken.
            if (img != pData)
            {
                Marshal.FreeHGlobal(img);
            }
        }

        /// <summary>
        /// Sends the TOK first and the image event second; NewImage is raised even when cell is
        /// null, but SendNewTOK is not.
        /// </summary>
        private void EventInvoke(Cell cell)
        {
            Logger.Info(String.Format("采图成功，发送TOK信号"));

            if (cell != null)
            {
                SendTOK(cell);
            }
            NewImage?.Invoke(cell);

        }

        private void SendTOK(Cell cell)
        {
            SendNewTOK?.Invoke(cell);
        }

        public event EventHandler<EventArgs> CameraClosedHandler;

        public event EventHandler<EventArgs> CameraClosingHandler;

        public event EventHandler<EventArgs> CameraOpenedHandler;

        public event EventHandler<EventArgs> CameraOpeningHandler;


        private void OnCameraOpening(object sender, EventArgs e)
        {
            Logger.Error(String.Format("{0}正在打开中……", base.Name));
            if (CameraOpeningHandler != null)
            {
                CameraOpeningHandler(sender, e);
            }
        }

        /// <summary>   
        /// 判断当前图像格式是否彩色格式
        /// </summary>
        /// <param name="enType"></param>
        /// <returns></returns>
        private Boolean IsColorPixelFormat(MyCamera.MvGvspPixelType enType)
        {
            switch (enType)
            {
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR8:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BGR8_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_RGBA8_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BGRA8_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_YUYV_Packed:
                    return true;
                default:
                    return false;
            }
        }

    }
}


namespace JALRAVIO.Cameras.Cameras
{
    /// <summary>
    /// Has only an empty default constructor and holds no state.
    /// </summary>
    class IMICameraPart
    {
        public IMICameraPart()
        {
        }
    }
}

namespace JALRAVIO.Cameras.Cameras
{
    /// <summary>
    /// Has only an empty default constructor and holds no state.
    /// </summary>
    class SVCameraPart
    {
        public SVCameraPart()
        {
        }
    }
}
