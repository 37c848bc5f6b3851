/*
 * Answers read-only questions about the active camera for display: a brand label, whether it runs
 * simulated, its exposure time and its frame rate. The constructor picks a camera part by the same
 * rules as CameraControl but catches nothing, so factory errors propagate to the caller. When Auto
 * finds no part the field stays null, and each getter then returns false or 0 instead of querying
 * the camera.
 */
using System.Collections.Generic;
using System.Linq;
using VI.Entity.Cameras;
using VI.Parts;
using VI.Core;


namespace JALRAVIO.Cameras
{
    public class CameraInfo
    {
        /// <summary>
        /// 整机的设置类
        /// </summary>
        private static AOISetting _setting = SystemSettingProvider.Provider.GetSystemSetting<AOISetting>();

        private ICamerasPart _camera;
        private CameraPartSetting _cameraPartSetting;//对象是相机的设置

        public CameraInfo()
        {
            IDictionary<string, HikvisionCameraPart> hikCameras = PartFactory.GetParts<HikvisionCameraPart>();
            IDictionary<string, BonmerCameraPart> bonmerCameras = PartFactory.GetParts<BonmerCameraPart>();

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
        }
        /// <summary>
        /// 获取当前相机模块正在使用第几个相机
        /// </summary>
        public string getCurrentCameraName()
        {
            // Recomputes the label from the setting and the parts present at call time, not from
            // the camera chosen in the constructor.
            IDictionary<string, HikvisionCameraPart> hikCameras = PartFactory.GetParts<HikvisionCameraPart>();
            IDictionary<string, BonmerCameraPart> bonmerCameras = PartFactory.GetParts<BonmerCameraPart>();
            switch (_setting.MainCameras)
            {
                case CameraType.Bonmer:
                    return "堡盟";
                case CameraType.Hikvision:
                    return "海康";
                case CameraType.Auto:
                    if (hikCameras.Count > 0)
                    {
                        return "海康";
                    }
                    else if (bonmerCameras != null && bonmerCameras.Count > 0)
                    {
                        return "堡盟";
                    }
                    break;
            }
            // Reached when Auto finds neither kind of part, or when the type matches none of the
            // cases.
            return "无";
        }
        /// <summary>
        /// 获取相机是否是虚拟运行
        /// </summary>
        public bool GetCameraIsSimulate()
        {
           
            if (_camera == null)
            {
                return false;
            }
            return _camera.IsSimulated;


        }
        /// <summary>
        /// 获取相机曝光时间
        /// </summary>
        public double GetCameraExposureTime()
        {

            if (_camera == null)
            {
                // Here 0 stands for "no camera", not a measured exposure time; GetCameraFPS uses 0
                // the same way.
                return 0;
            }
            return _camera.GetExposureTime();
        }
        /// <summary>
        /// 获取相机fps
        /// </summary>
        public double GetCameraFPS()
        {
            if (_camera == null)
            {
                return 0;
            }

            return _camera.GetFps();
        }


        
    }
}
