/*
 * Wraps one camera part chosen by the machine-wide camera type and relays its images and TOK
 * signals to the rest of the program. The constructor first builds the logger, then runs
 * InitCamera. Only if that picks a camera and reads its settings are the camera's NewImage and
 * SendNewTOK events wired to handlers that re-raise them as GetImageSuccess and TOKSuccess. A
 * failed selection makes the constructor throw, so every instance holds a camera and a non-null
 * settings object. Simulation mode and the offline image folder are written to that settings
 * object and saved in the same call.
 */
using HalconDotNet;
using System;
using VI.Core;
using VI.Entity;
using VI.Parts;
using VI.Entity.Cameras;
using System.Linq;
using System.Collections.Generic;

namespace JALRAVIO.Cameras
{
    /// <summary>
    ///  相机控制类：
    ///  主要分相机初始化和基本的采集、状态检查操作
    /// </summary>
    public class CameraControl
    {
        private ICamerasPart _camera;
        /// <summary>
        /// Static but assigned in the instance constructor, so each new instance replaces the
        /// logger that every instance writes to.
        /// </summary>
        private static log4net.ILog Logger;
        private CameraPartSetting _cameraPartSetting;//对象是相机的设置

        private HObject readImage = new HObject();

        /// <summary>
        /// 整机的设置类
        /// </summary>
        private static AOISetting _setting = SystemSettingProvider.Provider.GetSystemSetting<AOISetting>();

        /// <summary>
        /// Picks the camera and hooks its events. If selection fails, it throws, so no instance is
        /// left without a camera.
        /// </summary>
        public CameraControl()
        {
            // The logger must exist before InitCamera runs, because InitCamera logs both the
            // simulated case and any failure.
            TextLogWriterSetting setting = new TextLogWriterSetting("camera", "camera", "camera.log");
            setting.MaxFileSize *= 5;
            Logger = TextLogHelper.Create(setting);
            if (InitCamera())
            {
                // 相机在启动的时候绑定了相关的操作
                _camera.NewImage += NewImage;
                _camera.SendNewTOK += NewTOK;
            }
            else
            {
                throw new InvalidOperationException("[相机]不存在");
            }
        }

        /// <summary>
        /// 相机拍照的具体操作
        /// </summary>
        /// <param name="cell"></param>
        public void GetOneFrame(Cell cell)
        {
            // Returns nothing. An image reaches callers only through GetImageSuccess, which
            // NewImage raises when the camera fires its own NewImage event.
            _camera.TrigBlock(cell);
        }
        /// <summary>
        /// 获取相机状态
        /// </summary>
        public Status CheckStatus()
        {
            return _camera.Checktatus();
        }
        /// <summary>
        /// 向外部推送图像的事件
        /// </summary>
        public event NewImageHandle GetImageSuccess;
        /// <summary>
        /// 获取TOK的事件
        /// </summary>
        public event TOKHandle TOKSuccess;
        //相机获取图像
        public void NewImage(Cell cell)
        {
            if (GetImageSuccess != null)
            {
                GetImageSuccess(cell);
            }
        }
        //相机获取TOK
        public void NewTOK(Cell cell)
        {
            Logger.Info("返回TOK");
            if (TOKSuccess != null)
            {
                TOKSuccess(cell);
            }
        }
        /// <summary>
        /// 设置颜色变量
        /// </summary>
        /// <param name="color">想要设置的颜色 取值范围（“Red”，“Green”，“Blue”，“BlackLevel”，“Saturation”，“Hue”）</param>
        /// <param name="value">设置的值，取值范围取决于相机，目前海康都是0-1000</param>
        public void SetColorBalance(string color, int value)
        {
            // Converts the int without a range check. In the default unchecked context a negative
            // value wraps, e.g. -1 becomes 4294967295, rather than raising an error.
            _camera.SetBalance(color, (uint)value);
        }
        /// <summary>
        /// 获取当前颜色的值
        /// </summary>
        /// <param name="color">想要获取的颜色 取值范围（“Red”，“Green”，“Blue”，“BlackLevel”，“Saturation”，“Hue”）</param>
        public int GetColorBalance(string color)
        {
            return _camera.GetBalance(color);
        }
        /// <summary>
        /// 设置相机模拟
        /// </summary>
        /// <param name="isSu">是否模拟</param>
        public void SetCameraSumlite(bool isSu)
        {
            // The setting is saved right after the change, so each call persists on its own.
            this._cameraPartSetting.IsSimulated = isSu;
            this._cameraPartSetting.SavePartSetting();
        }
        /// <summary>
        /// 设置相机模拟下的图像路径
        /// </summary>
        /// <param name="path">图像文件夹路径</param>
        public void SetCameraImage(string path)
        {
            this._cameraPartSetting.ReadImagePath = path;
            this._cameraPartSetting.SavePartSetting();
        }
        /// <summary>
        /// 用来获取模拟相机下的图像路径
        /// </summary>
        /// <returns></returns>
        public string GetImageDir()
        {
            return this._cameraPartSetting.ReadImagePath;
        }
        /// <summary>
        /// 获取相机模拟状态
        /// </summary>
        public bool GetCameraStatus()
        {
            return this._cameraPartSetting.IsSimulated;
        }
        /// <summary>
        /// 初始化相机。
        /// 根据类型去获取相机的设置，相机实例的地址。
        /// 进而实例化相机
        /// </summary>
        public bool InitCamera()
        {
            // Both lookups sit before the try block, so an exception thrown by them is not turned
            // into a false result.
            IDictionary<string, HikvisionCameraPart> hikCameras = PartFactory.GetParts<HikvisionCameraPart>();
            IDictionary<string, BonmerCameraPart> bonmerCameras = PartFactory.GetParts<BonmerCameraPart>();

            try
            {
                // Bonmer and Hikvision ask the factory for its part of that type. Auto prefers the
                // first Hikvision part and falls back to the first Bonmer part.
                switch (_setting.MainCameras)
                {
                    case CameraType.Bonmer:
                        _camera = PartFactory.Get<BonmerCameraPart>();
                        break;
                    case CameraType.Hikvision:
                        _camera = PartFactory.Get<HikvisionCameraPart>();
                        break;
                    case CameraType.Auto:
                        if (hikCameras.Count > 0)
                        {
                            _camera = hikCameras.First().Value;
                        }
                        else if (bonmerCameras != null && bonmerCameras.Count > 0)
                        {
                            _camera = bonmerCameras.First().Value;
                        }
                        break;
                }
                // If Auto found no part, or the type matched no case on a first call, _camera is
                // null here. The resulting exception is caught below and yields false. A settings
                // object that is not a CameraPartSetting fails the same way through the cast.
                _cameraPartSetting = (CameraPartSetting)_camera.Settings;
                if (_cameraPartSetting.IsSimulated)//虚拟
                {
                    Logger.Info("相机为虚拟运行");
                }
            }
            catch (Exception ex)
            {
                // Every failure in selection or in reading settings becomes false, which the
                // constructor turns into an InvalidOperationException.
                Logger.Warn("[相机]不存在", ex);
                return false;
            }
            return true;
        }




    }
}
