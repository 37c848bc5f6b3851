/*
 * Drives one camera through the BGAPI2 SDK and hands each captured frame, as a HALCON image, to
 * the Cell that asked for it. OnInitialize opens the first device that opens, opens its first data
 * stream, queues a buffer pool, starts acquisition, subscribes to new-buffer events, and then
 * applies the exposure, trigger and output-line settings. Trig puts the cell in a one-slot
 * blocking queue and fires a software trigger. The buffer event runs WaitImage, which dequeues
 * that cell, converts the buffer, raises SendNewTOK and NewImage, and releases TrigBlock. In
 * simulated mode, Trig reads image files from a folder in turn instead, and OnRelease tears the
 * SDK objects down in reverse order.
 */
using BGAPI2;
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using VI.Core;
using VI.Entity;
using VI.Parts;
using VI.Tools;

namespace JALRAVIO.Cameras
{
    [PartUsage(Style = "Device", SubStyle = "相机", SettingType = typeof(BonmerCameraPartSetting),IsSimulated =false, Name = "堡盟相机", Description = "堡盟相机部件实现")]
    internal sealed class BonmerCameraPart : PartBase, ICamerasPart
    {
        /// <summary>
        /// Number of SDK buffers that Init allocates and queues; with 4, the camera can fill up to
        /// four frames before WaitImage hands any of them back.
        /// </summary>
        int BufferSize = 4;                           //缓冲区大小

        double TokTime = 130;                         //toktime    
        String serialNum = string.Empty;                 //相机序列号
        /// <summary>
        /// Counts failed frames in a row. Each complete frame resets it to 0, and SendNullImage
        /// sets ERROR once it passes 3.
        /// </summary>
        int ErrCount = 0;                             //相机错误次数
        HObject readImage = new HObject();            //相机图片
        SystemList systemList;                        //系统枚举
        Device device;
        DataStreamList dataStreamList;                //数据处理中心
        DataStream dataStream;                        //数据流
        BufferList bufferList;                        //缓冲池
        ImageProcessor imageProcessor = null;
        /// <summary>
        /// Reused as a step flag in Init. It is set when a device opens, cleared, and set again
        /// when the stream opens. Trig clears it when the software trigger throws.
        /// </summary>
        bool isOk;                                    //相机初始化状态
        int stat;                                     //图像处理状态
        int width;                                    //图像宽
        int height;                                   //图像长
        /// <summary>
        /// Milliseconds since TrgTime: taken when WaitImage starts and again when conversion
        /// finishes.
        /// </summary>
        double ResultTime, ConvertTime;               //图像拍摄和转换时间
        Status status;
        BonmerCameraPartSetting _setting;
        /// <summary>
        /// Index into AOISetting.ImageDirs of the next file to read in simulated mode; it wraps to
        /// 0 past the end.
        /// </summary>
        int ImageDirsIndex = 0;                        //读固定地址图片模式下，已读的文件夹下的图片
        /// <summary>
        /// Static, so every instance writes through the logger that the most recently constructed
        /// part created.
        /// </summary>
        static log4net.ILog Logger ;
        #region

        private DateTime TrgTime = System.DateTime.Now;       //开始时间
        /// <summary>
        /// Manual-reset event that TrigBlock waits on. WaitImage sets it in its finally block, and
        /// EventInvoke sets it on the simulated and failed-trigger paths.
        /// </summary>
        private ManualResetEvent TrgResetEvent = new ManualResetEvent(false);

        /// <summary>
        /// Last cell passed to Trig; WaitImage reports the dequeued cell instead.
        /// </summary>
        Cell cell;
        /// <summary>
        /// Pairs each trigger with one frame; it is only created in non-simulated mode.
        /// </summary>
        BlockingQueue<Cell> blockingQueue;
        #endregion

        #region 部件生命周期
        public event TOKHandle SendNewTOK;

        //初始化
        protected override Boolean OnInitialize()
        {

            // Cast before the simulated check, because Trig and the getters read _setting in both
            // modes.
            _setting = (BonmerCameraPartSetting)Settings;

            if (IsSimulated)
            {
                Logger.Info("相机为模拟运行");
                // No device, queue or stream exists in this mode, so only Trig's simulated branch
                // and the setting getters may be used.
                return true;
            }
            //初始化相机
            Init();

            //trig信号的tok  队列初始化
            blockingQueue = new BlockingQueue<Cell>(1, "相机队列", true);
            blockingQueue.Open();
            // Queue diagnostics go to the same camera log file.
            blockingQueue.OutLogEvent += msg =>
            {
                Logger.Info(msg);
            };
            // Init leaves device null when no device opens. Device settings are applied whenever a
            // device opened, even if its stream did not.
            if (device != null)
            {
                Logger.Info("相机开始初始化");
                Set();
            }

            return true;
        }
        public void Reconnect()
        {
        }
        public void Close()
        {
        }

        /// <summary>
        /// Searches systems, then interfaces, then devices, and stops at the first device whose
        /// Open leaves IsOpen true. An exception at any level is logged, and the search moves on to
        /// the next item. Interfaces with no device are closed; the interface holding the chosen
        /// device stays open.
        /// </summary>
        private void Init()
        {
            //初始化相机
            imageProcessor = ImageProcessor.Instance;
            Logger.InfoFormat("***开始初始化相机***");

            //枚举接口
            systemList = SystemList.Instance;
            systemList.Refresh();
            // open and close all systems to find all interfaces
            foreach (BGAPI2.System system in systemList.Values)
            {
                Logger.InfoFormat("查询相机系统:{0}", system.DisplayName);
                // open system
                try
                {
                    system.Open();

                    // update interface list
                    // a wait interval can be used to allow slow transport
                    // layers to discover all attached devices
                    system.Interfaces.Refresh(100);

                    // - interface ---------------------------------------------
                    foreach (var interf in system.Interfaces.Values)
                    {
                        Logger.InfoFormat("查询相机接口:{0}", interf.DisplayName);
                        // open interface
                        try
                        {
                            interf.Open();
                            // Waits up to 100 ms so that devices on slow transports are listed.
                            interf.Devices.Refresh(100);
                            //端口有设备
                            if (interf.Devices.Count > 0)
                            {
                                // - device list ---------------------------
                                //对其设备进行开启，判定开启状态
                                foreach (var dev in interf.Devices.Values)
                                {
                                    Logger.InfoFormat("链接相机{0}", dev.DisplayName);
                                    //相机开启
                                    try
                                    {
                                        dev.Open();
                                        if (dev.IsOpen)
                                        {
                                            device = dev;
                                            isOk = true;
                                            Logger.InfoFormat("相机{0}链接成功", dev.DisplayName);
                                        }
                                        else
                                        {
                                            Logger.InfoFormat("相机{0}链接失败", dev.DisplayName);
                                        }
                                        // The same flag is tested after each loop level, so one
                                        // success leaves the device, interface and system loops in
                                        // turn.
                                        if (isOk)
                                        {
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.InfoFormat("[相机]{0}", ex.Message);
                                    }
                                }
                            }
                            else
                            {

                                Logger.InfoFormat("{0}接口下没有相机", interf.DisplayName);
                                interf.Close();
                            }
                            if (isOk)
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {

                            Logger.InfoFormat("[相机]{0}", ex.Message);
                        }
                    }
                    if (isOk)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.InfoFormat("[相机]{0}", ex.Message);

                }
            }
            // *********************************************以上是相机设备的基本初始化内容**************
            if (isOk)
            {
                // Cleared so that from here it means "stream open". A device with no stream leaves
                // it false, which skips buffer allocation and event registration.
                isOk = false;
                // - data stream list------------------------------------------------
                //联机后对其数据流进行开启
                dataStreamList = device.DataStreams;
                dataStreamList.Refresh();
                if (dataStreamList.Count > 0)
                {
                    // Only the first stream is used.
                    dataStream = dataStreamList.Values.First();
                    dataStream.Open();
                    if (dataStream.IsOpen)
                    {
                        Logger.InfoFormat("开启相机数据流:完成");
                        isOk = true;
                    }
                    else
                    {
                        Logger.InfoFormat("开启相机数据流:失败");
                    }
                }
            }
            // *********************************************以上是相机数据流的基本初始化内容**************
            if (isOk)
            {
                // - buffer allocation --------------------------------------------
                // get the buffer list from the datastream 
                bufferList = dataStream.BufferList;

                // allocate buffers
                for (int i = 0; i < BufferSize; i++)
                {
                    // create new Buffer object
                    BGAPI2.Buffer bufferTmp = new BGAPI2.Buffer();
                    // add it
                    bufferList.Add(bufferTmp);
                }

                // queue buffers
                foreach (KeyValuePair<string, BGAPI2.Buffer> item in bufferList)
                {
                    // item.Value is type of Buffer in the BufferList
                    item.Value.QueueBuffer();
                }

                // - start acquisition -------------------------------------------
                // start acquisition on the device
                dataStream.StartAcquisition();
                // Note: AcquisitionStart not used since stream has
                //       AcquisitionStartMode = true by default
            }
            //注册触发模式
            if (isOk)
            {
                //相机触发回调函数 执行没有GetBuffer长,fps较慢时适用
                dataStream.RegisterNewBufferEvent(BGAPI2.Events.EventMode.EVENT_HANDLER);
                // Each filled buffer now reaches WaitImage with its event args, so the polling
                // path in WaitImage is not taken from here.
                dataStream.NewBufferEvent += DataStream_NewBufferEvent;
            }

        }


        /// <summary>
        /// Runs on the SDK's event thread for every new buffer.
        /// </summary>
        private void DataStream_NewBufferEvent(object sender, BGAPI2.Events.NewBufferEventArgs e)
        {
            WaitImage(e);
        }

        //释放


        protected override Boolean OnRelease()
        {
            // Nothing was opened in simulated mode.
            if (IsSimulated) return true;
            try
            {
                // Stops acquisition, hands back the buffers and closes the stream, the device, the
                // interfaces and the systems, so that the camera is free for the next open.
                device.RemoteNodeList["AcquisitionStop"].Execute();
                dataStream.StopAcquisition();
                // Unsubscribed after acquisition stops.
                dataStream.NewBufferEvent -= DataStream_NewBufferEvent;
                // Discarding moves the buffers out of the input and output queues so that each can
                // be revoked; the loop then revokes until the list is empty.
                bufferList.DiscardAllBuffers();
                while (bufferList.Count > 0)
                {
                    bufferList.RevokeBuffer(bufferList.Values.First());
                }
                dataStream.Close();
                device.Close();
                // Closes every interface still open, including the one Init left open for the
                // device.
                foreach (BGAPI2.System system in systemList.Values)
                {
                    foreach (var interf in system.Interfaces.Values)
                    {
                        if (interf.IsOpen)
                        {
                            interf.Close();
                        }
                    }
                    system.Close();
                }
            }
            catch (Exception e)
            {
                // A failure at any step skips the rest of the cleanup; the method still reports
                // success.
                ShowException(e);
            }

            return true;
        }
        #endregion
        /// <summary>
        /// Each construction creates the camera log writer and replaces the shared static Logger.
        /// </summary>
        public BonmerCameraPart()
        {
            //日志部分
            var logConfig = new TextLogWriterSetting("camera", "camera", "camera.log");
            // Lets the camera log grow to five times the default file size.
            logConfig.MaxFileSize *= 5;
            BonmerCameraPart.Logger = TextLogHelper.Create(logConfig);
        }

        private void ShowException(Exception exception)
        {
            BonmerCameraPartSetting opSetting = (BonmerCameraPartSetting)Settings;
        }

        /// <summary>
        /// Returns the state last set by WaitImage or SendNullImage; before the first frame it is
        /// the default Status value.
        /// </summary>
        public Status Checktatus()
        {
            return status;
        }

        Boolean Reconnect(string source)
        {

            return true;
        }
        public override bool IsBackGroundInitialization => true;

        #region 相机功能函数

        #region 暂时没用

        /// <summary>
        /// Returns the configured value; the device is not read.
        /// </summary>
        public double GetExposureTime()
        {
            return _setting.ExposureTimeCurrent;
        }

        /// <summary>
        /// Writes to ExposureTime when the device has that node, otherwise to ExposureTimeAbs; the
        /// value is logged in microseconds.
        /// </summary>
        public void SetExposureTime(double dExposureTime = 800)
        {
            string Node = "";
            if (device.GetRemoteNodeList().GetNodePresent("ExposureTime"))
            {
                Node = "ExposureTime";
            }
            else if (device.GetRemoteNodeList().GetNodePresent("ExposureTimeAbs"))
            {
                Node = "ExposureTimeAbs";
            }
            device.RemoteNodeList[Node].Value = dExposureTime;
            Logger.InfoFormat("[相机]曝光时间:{0}us", dExposureTime);
        }

        /// <summary>
        /// The mode is written before AcquisitionStart is executed.
        /// </summary>
        public void SetTrigMode(string Mode = "On")
        {
            //相机在启动状态下无法通过其他方式操作
            device.RemoteNodeList["TriggerMode"].Value = Mode;
            device.RemoteNodeList["AcquisitionStart"].Execute();
            Logger.InfoFormat("[相机]触发模式:{0}", Mode);
        }

        /// <summary>
        /// Scans every remote node for one named LineInverter. Only when it exists does it select
        /// the line and route ExposureActive to it, so that line follows exposure. The log line is
        /// written either way.
        /// </summary>
        public void SetOutLine(string line = "Line1")
        {
            bool isOk = false;
            for (ulong i = 0; i < device.RemoteNodeList.Count; i++)
            {
                if (device.RemoteNodeList[i].Name == "LineInverter")
                {
                    isOk = true;
                    break;
                }
            }
            if (isOk)
            {
                device.RemoteNodeList["LineSelector"].Value = line;
                device.RemoteNodeList["LineSource"].Value = "ExposureActive";
            }
            Logger.InfoFormat("[相机]光源触发信号接口:{0}", line);
        }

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

        /// <summary>
        /// Red, Green and Blue first select the channel, then write BalanceRatio. The other three
        /// names write the node of the same name, and any other name is ignored.
        /// </summary>
        public void SetBalance(string color, uint value)
        {
            // A simulated camera has nothing to write to.
            if (IsSimulated) return;
            switch (color)
            {
                case "Red":
                case "Green":
                case "Blue":
                    device.RemoteNodeList["BalanceRatioSelector"].Value = color;
                    device.RemoteNodeList["BalanceRatio"].Value = (double)value;
                    break;
                case "BlackLevel":
                case "Saturation":
                case "Hue":
                    device.RemoteNodeList[color].Value = (double)value;
                    break;
            }
        }

        /// <summary>
        /// Reading a colour also writes BalanceRatioSelector on the device, so the selected channel
        /// changes as a side effect.
        /// </summary>
        public int GetBalance(string color)
        {
            // As for the Hikvision part: simulated, or an unknown name, gives 0.
            if (IsSimulated) return 0;
            switch (color)
            {
                case "Red":
                case "Green":
                case "Blue":
                    device.RemoteNodeList["BalanceRatioSelector"].Value = color;
                    return Convert.ToInt32(device.RemoteNodeList["BalanceRatio"].Value);
                case "BlackLevel":
                case "Saturation":
                case "Hue":
                    return Convert.ToInt32(device.RemoteNodeList[color].Value);
            }
            return 0;
        }

        #endregion
        /// <summary>
        /// Fires a software trigger without queuing a cell and returns null on both paths; any
        /// frame arrives through the buffer event like the others.
        /// </summary>
        public HObject GetOneFrame()
        {
            try
            {
                //触发函数
                if (device.IsOpen)
                {
                    //相机,单帧触发
                    device.RemoteNodeList["TriggerSoftware"].Execute();
                    Logger.InfoFormat("[相机]" + this.GetType().Name + "开始采集");
                }
                return null;
            }
            catch (Exception e)
            {
                Logger.InfoFormat("[相机]" + this.GetType().Name + "触发异常");
                Logger.InfoFormat("[相机]" + e.ToString());
                return null;

            }
        }

        /// <summary>
        /// Lets the catch below also receive corrupted-state exceptions, such as access violations
        /// raised from the native SDK during conversion.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void WaitImage(BGAPI2.Events.NewBufferEventArgs e = null)
        {
            Logger.InfoFormat("[相机][1s超时]等待反馈图像:");
            ResultTime = (DateTime.Now - TrgTime).TotalMilliseconds;
            BGAPI2.Buffer bufferFilled = null;
            Cell _cell = null;
            try
            {
                /*
                 * 采取特殊方式获取Buffer对象。对于C#及其他GC的语言，取走后需要在bufferFilled.QueueBuffer();
                 * C++未做实验
                 */
                if (e == null)
                {
                    // Polling path: waits up to 1000 ms, and a null result is handled below as a
                    // timeout.
                    bufferFilled = dataStream.GetFilledBuffer(1000);
                }
                else
                {
                    bufferFilled = e.BufferObj;
                }

                // Takes the cell queued by Trig. The queue has capacity 1, so each trigger pairs
                // with exactly one arriving frame; a frame that arrives with no trigger queued
                // blocks here until the next Trig enqueues. The events below report this cell, not
                // the cell field, which a later Trig may already have replaced.
                _cell = blockingQueue.Dequeue();
                if (bufferFilled == null)
                {
                    Logger.InfoFormat("[相机]图像等待超时(1000ms)");
                    SendNullImage(_cell);
                }
                else if (bufferFilled.IsIncomplete)
                {
                    Logger.InfoFormat("[相机]图像不完整");
                    // Re-queued before reporting, so the pool keeps all BufferSize buffers.
                    bufferFilled.QueueBuffer();
                    SendNullImage(_cell);
                }

                else
                {
                    ErrCount = 0;
                    status = Status.NORMAL;
                    width = (int)bufferFilled.Width;
                    height = (int)bufferFilled.Height;

                    // GenImage1 copies the pixel data into a HALCON image, which is why the buffer
                    // can be re-queued at the end of this branch.
                    if (bufferFilled.PixelFormat == "Mono8")
                    {
                        HObject _readImage;
                        HOperatorSet.GenImage1(out _readImage, "byte", width, height, bufferFilled.MemPtr);
                        _cell.Image = _readImage;
                    }
                    else
                    {
                        // Other pixel formats are first converted by the SDK image processor to
                        // interleaved BGR8, which GenImageInterleaved reads with the "bgr" order
                        // over the full width and height.
                        BGAPI2.Image bufferImage = imageProcessor.CreateImage((uint)bufferFilled.Width, (uint)bufferFilled.Height, bufferFilled.PixelFormat, bufferFilled.MemPtr, bufferFilled.SizeFilled);
                        BGAPI2.Image transformedImage = bufferImage.TransformImage(@"BGR8");

                        HObject _readImage;
                        //读取的是图片二进制流，非1
                        HOperatorSet.GenImageInterleaved(out _readImage, transformedImage.Buffer, "bgr", width, height, -1, "byte", 0, 0, 0, 0, -1, 0);
                        // Both images hold native resources and are released here once HALCON has
                        // built its image.
                        bufferImage.Release();
                        transformedImage.Release();
                        _cell.Image = _readImage;
                    }

                    // Returns the buffer to the stream only after HALCON holds its own copy.
                    bufferFilled.QueueBuffer();
                    ConvertTime = (DateTime.Now - TrgTime).TotalMilliseconds;
                }
            }
            catch (Exception ee)
            {
                Logger.InfoFormat("[相机]图像采集异常");
                Logger.InfoFormat("[相机]" + ee.ToString());
                // Cancels a pending GetFilledBuffer wait, if any, before the buffer is returned.
                dataStream.CancelGetFilledBuffer();
                // A buffer taken before the failure goes back to the stream, so the pool does not
                // drain.
                bufferFilled?.QueueBuffer();
                // SendNullImage only counts the error and does not read the cell, so a null _cell
                // from an early failure is harmless here.
                SendNullImage(_cell);

            }
            finally
            {
                // Raised for every outcome. On the failure paths the cell's Image is left unset,
                // and _cell is null if the failure came before the dequeue.
                SendNewTOK?.Invoke(_cell);
                NewImage?.Invoke(_cell);
                TrgResetEvent.Set();
            }
        }

        /// <summary>
        /// Increments the failure count; for example, the fourth failure in a row makes ErrCount 4,
        /// which is above 3, so status becomes ERROR.
        /// </summary>
        private void SendNullImage(Cell cell)
        {
            ErrCount = ErrCount + 1;
            if (ErrCount > 3)
            {
                status = Status.ERROR;
            }
        }

        public double GetRatio()
        {
            return 0;
        }

        /// <summary>
        /// Order: exposure, then trigger mode (which also executes AcquisitionStart), then the
        /// output line named by TRGSource.
        /// </summary>
        public void Set()
        {
            //设置触发模式
            SetExposureTime(_setting.ExposureTimeCurrent);
            SetTrigMode(_setting.TRGMode ? "On" : "Off");
            SetOutLine(_setting.TRGSource);
        }

        /// <summary>
        /// Sets the reset event before raising the events, so TrigBlock can return while handlers
        /// are still running.
        /// </summary>
        private void EventInvoke(Cell cell)
        {
            TrgResetEvent.Set();
            SendNewTOK?.Invoke(cell);
            NewImage?.Invoke(cell);
        }

        /// <summary>
        /// In simulated mode it loads the next file into the cell and raises the events on the
        /// caller's thread. Otherwise it queues the cell and fires a software trigger, and the
        /// frame is delivered later by WaitImage.
        /// </summary>
        public void Trig(Cell cell)
        {
            if (_setting.IsSimulated)
            {
                //利用文本中的图片模拟开始采集触发
                if (SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().ImageDirs==null)
                {
                    // The file list is built once and stored on the shared AOISetting. When
                    // IsAutoContinue is false, the index restarts from the first file each time
                    // the list is rebuilt.
                    SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().ImageDirs = Directory.GetFiles(_setting.ReadImagePath ).ToList();
                    if (!_setting.IsAutoContinue)
                    {
                        ImageDirsIndex = 0;
                    }
                }

                var dirs = SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().ImageDirs;
                // Wraps around; with 3 files, index 3 goes back to 0, so the files repeat in
                // order.
                if (ImageDirsIndex >= dirs.Count) ImageDirsIndex = 0;
                string imageDir = dirs[ImageDirsIndex];
                ImageDirsIndex += 1;
                Logger.Info($"[读取图片]{imageDir},电池片ID为{cell.ID}");
                HObject image;
                HOperatorSet.ReadImage(out image, new HTuple(imageDir));
                cell.Image = image;
                cell.ImageSource = imageDir;
                EventInvoke(cell);
            }
            else
            {
                // Recorded before the trigger so that ResultTime and ConvertTime in WaitImage
                // measure from here.
                TrgTime = System.DateTime.Now;
                //接收工位  进入队列  触发
                blockingQueue.Enqueue(cell);
                this.cell = cell;
                try
                {
                    //触发函数
                    if (device.IsOpen)
                    {
                        //相机,单帧触发
                        device.RemoteNodeList["TriggerSoftware"].Execute();

                        Logger.InfoFormat("[相机]" + this.GetType().Name + "开始采集");
                    }
                }
                catch (Exception e)
                {
                    Logger.InfoFormat("[相机]" + this.GetType().Name + "触发异常");
                    Logger.InfoFormat("[相机]" + e.ToString());
                    isOk = false;
                    // No frame comes for this trigger: unless a frame has already taken the cell,
                    // it is taken back and handed on with no image, so TrigBlock returns.
                    Cell queued;
                    // Returns false when WaitImage has already dequeued the cell, in which case
                    // that frame path reports it and nothing is raised here.
                    if (blockingQueue.TryDequeue(out queued))
                    {
                        SendNullImage(cell);
                        EventInvoke(cell);
                    }
                }
            }
        }

        /// <summary>
        /// Logs the opening notice and forwards the call to CameraOpeningHandler subscribers.
        /// </summary>
        private void OnCameraOpening(object sender, EventArgs e)
        {
            Logger.Error($"{Name}正在打开中……");
            CameraOpeningHandler?.Invoke(sender, e);
        }
        #endregion

        /// <summary>
        /// Reset happens before Trig so that a set left over from an earlier frame cannot end the
        /// wait at once. WaitOne has no timeout and returns only when WaitImage or EventInvoke sets
        /// the event.
        /// </summary>
        public void TrigBlock(Cell cell)
        {
            TrgResetEvent.Reset();
            Trig(cell);
            TrgResetEvent.WaitOne();
        }
        /// <summary>
        /// Raised right after SendNewTOK with the same cell.
        /// </summary>
        public event NewImageHandle NewImage;
        public event EventHandler<EventArgs> CameraClosedHandler;
        public event EventHandler<EventArgs> CameraClosingHandler;
        public event EventHandler<EventArgs> CameraOpenedHandler;
        public event EventHandler<EventArgs> CameraOpeningHandler;


    }





}
