/*
 * Runs each test job in a fresh AppDomain so static state such as the setting provider and
 * PartFactory starts over, and unloads that domain afterwards. Runner executes the job inside the
 * domain and always releases the parts. Helpers pick the main camera, grab one cell and record its
 * events, and change saved part settings. Parallel runs are disabled because every test shares the
 * process environment variables, the Settings folder and the camera log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using HalconDotNet;
using VI.Core;
using VI.Entity;
using VI.Parts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JALRAVIO.Cameras.Tests
{
    /// <summary>
    /// 程序的一次启动：在新的应用程序域中运行，部件由部件清单创建，设置从各自的文件读取，
    /// 结束时像整机程序退出一样释放部件。
    /// 每个测试开始时清除上次启动留下的设置文件、相机日志和替身相机的环境变量。
    /// </summary>
    public abstract class StartTests
    {
        protected static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        protected static readonly string Log = Path.Combine(Bin, "camera", "camera.log");

        protected StartTests()
        {
            // Clearing these lets each test set only the variables it needs.
            foreach (string name in new[] { "MVCAM_DEVICES", "MVCAM_OPEN_FAILURES", "MVCAM_PIXELFORMAT", "BGAPI_DEVICES", "BGAPI_PIXELFORMAT", "BGAPI_INCOMPLETE_FRAMES" })
            {
                Environment.SetEnvironmentVariable(name, null);
            }
            if (Directory.Exists(Path.Combine(Bin, "Settings")))
            {
                Directory.Delete(Path.Combine(Bin, "Settings"), true);
            }
            if (File.Exists(Log))
            {
                File.Delete(Log);
            }
        }

        /// <summary>
        /// 在一次新的启动中运行job（不捕获变量的lambda），返回其结果
        /// </summary>
        protected static T Run<T>(Func<string, T> job, string argument = null)
        {
            // Reusing the current SetupInformation gives the new domain the same base directory,
            // so Bin, Settings and the log resolve to the same paths.
            AppDomain domain = AppDomain.CreateDomain("start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Runner is a MarshalByRefObject, so this returns a proxy, and the job, the
                // argument and the result are marshalled across the domain boundary.
                Runner runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
                return (T)runner.Run(job, argument);
            }
            finally
            {
                // Unloading in finally discards the domain's static state even when the job
                // throws.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// This reads the provider of the domain it runs in, so it only affects a start when called
        /// from inside Run.
        /// </summary>
        protected static AOISetting Machine
        {
            get { return SystemSettingProvider.Provider.GetSystemSetting<AOISetting>(); }
        }

        /// <summary>
        /// 像整机程序一样选主相机并创建CameraControl
        /// </summary>
        protected static CameraControl Control(string mainCamera)
        {
            // MainCameras must be set before the constructor runs, because CameraControl is built
            // afterwards with that setting in place.
            Machine.MainCameras = (CameraType)Enum.Parse(typeof(CameraType), mainCamera);
            return new CameraControl();
        }

        /// <summary>
        /// 采一片，返回两个事件依次送出的内容
        /// </summary>
        protected static string Grab(CameraControl control, string id)
        {
            List<string> seen = new List<string>();
            // Handlers append in the order the events fire, and they are removed after GetOneFrame
            // so a later grab on the same control does not write into this list.
            TOKHandle tok = cell => seen.Add("TOK " + Describe(cell));
            NewImageHandle image = cell => seen.Add("image " + Describe(cell));
            control.TOKSuccess += tok;
            control.GetImageSuccess += image;
            control.GetOneFrame(new Cell { ID = id });
            control.TOKSuccess -= tok;
            control.GetImageSuccess -= image;
            return string.Join("; ", seen);
        }

        /// <summary>
        /// Gives "cell1 no image" when there is no image, and otherwise the ID, the file name when
        /// ImageSource is set, and width x height x channels, as in "cell1 640x480x1".
        /// </summary>
        protected static string Describe(Cell cell)
        {
            if (cell.Image == null)
            {
                return cell.ID + " no image";
            }
            HTuple width, height, channels;
            HOperatorSet.GetImageSize(cell.Image, out width, out height);
            HOperatorSet.CountChannels(cell.Image, out channels);
            return string.Format("{0} {1}{2}x{3}x{4}", cell.ID, cell.ImageSource == null ? "" : Path.GetFileName(cell.ImageSource) + " ", width.I, height.I, channels.I);
        }

        /// <summary>
        /// 像设置表一样改一个部件的设置项并保存
        /// </summary>
        protected static void SetAndSave(string part, string property, object value)
        {
            // The property is found by name through TypeDescriptor, just as a property grid finds
            // it, and saving writes it to the part's settings file for the next start.
            PartSettingBase settings = PartFactory.GetParts<ICamerasPart>()[part].Settings;
            TypeDescriptor.GetProperties(settings)[property].SetValue(settings, value);
            settings.SavePartSetting();
        }

        internal sealed class Runner : MarshalByRefObject
        {
            public object Run(Delegate job, string argument)
            {
                try
                {
                    return job.DynamicInvoke(argument);
                }
                catch (TargetInvocationException e)
                {
                    // DynamicInvoke wraps the job's exception, so its full text, including the
                    // stack trace, is rethrown as the message of a plain Exception.
                    throw new Exception(e.InnerException.ToString());
                }
                finally
                {
                    // Parts are released in finally, as on program exit, whether or not the job
                    // succeeded.
                    PartFactory.Release();
                }
            }
        }
    }
}
