using System;
using HalconDotNet;
using VI.Core;
using VI.Entity;
using VI.Parts;

namespace JALRAVIO.Cameras.Example
{
    /// <summary>
    /// 启动：做整机程序在相机部分所做的事，选主相机，经CameraControl采几片图，再读CameraInfo。
    /// 用法：Example.exe Bonmer|Hikvision|Auto [离线图片文件夹]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().MainCameras = (CameraType)Enum.Parse(typeof(CameraType), args[0]);
            CameraInfo info = new CameraInfo();
            if (info.getCurrentCameraName() == "无")
            {
                Console.WriteLine("[相机]不存在");
                return 1;
            }
            CameraControl control = new CameraControl();
            bool startedSimulated = control.GetCameraStatus();
            control.SetCameraSumlite(args.Length > 1);
            if (args.Length > 1)
            {
                control.SetCameraImage(args[1]);
            }
            else if (startedSimulated)
            {
                Console.WriteLine("[相机]已关闭模拟运行，相机在下次启动时打开");
            }
            control.GetImageSuccess += cell => Console.WriteLine("GetImageSuccess " + Describe(cell));
            control.TOKSuccess += cell => Console.WriteLine("TOKSuccess      " + Describe(cell));
            for (int i = 1; i <= 3 && (args.Length > 1 || !startedSimulated); i++)
            {
                try
                {
                    control.GetOneFrame(new Cell { ID = "cell" + i });
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[相机]采图失败：" + ex.Message);
                }
            }
            Console.WriteLine("相机：{0}，模拟：{1}，曝光时间：{2}，帧率：{3}，状态：{4}", info.getCurrentCameraName(), info.GetCameraIsSimulate(), info.GetCameraExposureTime(), info.GetCameraFPS(), control.CheckStatus());
            PartFactory.Release();
            return 0;
        }

        private static string Describe(Cell cell)
        {
            if (cell.Image == null)
            {
                return cell.ID + " 无图像";
            }
            HTuple width, height, channels;
            HOperatorSet.GetImageSize(cell.Image, out width, out height);
            HOperatorSet.CountChannels(cell.Image, out channels);
            return string.Format("{0} {1} {2}x{3} {4}通道", cell.ID, cell.ImageSource, width.I, height.I, channels.I);
        }
    }
}
