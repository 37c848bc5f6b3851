using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JALRAVIO.Cameras;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using VI.Entity.Cameras;

namespace VI.Core
{
    /// <summary>
    /// 系统设置的提供者：每种设置在整个程序中只有一个实例
    /// </summary>
    public class SystemSettingProvider
    {
        private readonly ConcurrentDictionary<Type, object> _settings = new ConcurrentDictionary<Type, object>();

        public static SystemSettingProvider Provider { get; } = new SystemSettingProvider();

        public T GetSystemSetting<T>() where T : new()
        {
            return (T)_settings.GetOrAdd(typeof(T), t => new T());
        }
    }

    /// <summary>
    /// 整机的设置
    /// </summary>
    public class AOISetting
    {
        /// <summary>
        /// 主相机
        /// </summary>
        public CameraType MainCameras { get; set; } = CameraType.Auto;

        /// <summary>
        /// 模拟运行时读取的图片，第一次模拟采集时生成
        /// </summary>
        public List<string> ImageDirs { get; set; }

        /// <summary>
        /// 相机触发模式
        /// </summary>
        public CameraTrgMode CameraTrigMode { get; set; } = CameraTrgMode.SoftwareTrg;

        /// <summary>
        /// 采图等待时间（毫秒）
        /// </summary>
        public int LineScanWaitTime { get; set; } = 3000;
    }

    /// <summary>
    /// 文本日志的设置：哪个日志，写在哪里，文件多大时滚动
    /// </summary>
    public class TextLogWriterSetting
    {
        public TextLogWriterSetting(string name, string directory, string fileName)
        {
            Name = name;
            Directory = directory;
            FileName = fileName;
        }

        public string Name { get; }
        public string Directory { get; }
        public string FileName { get; }

        /// <summary>
        /// 文件滚动前的最大字节数
        /// </summary>
        public long MaxFileSize { get; set; } = 10 * 1024 * 1024;
    }

    /// <summary>
    /// 通过log4net写滚动的文本日志
    /// </summary>
    public static class TextLogHelper
    {
        /// <summary>
        /// 获取设置所指的日志；同名日志只加一次文件，每行只写一次
        /// </summary>
        public static ILog Create(TextLogWriterSetting setting)
        {
            ILog log = LogManager.GetLogger(typeof(TextLogHelper).Assembly, setting.Name);
            Logger logger = (Logger)log.Logger;
            lock (logger)
            {
                if (logger.Appenders.Count == 0)
                {
                    PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline");
                    RollingFileAppender appender = new RollingFileAppender
                    {
                        File = Path.Combine(setting.Directory, setting.FileName),
                        Encoding = Encoding.UTF8,
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        MaxFileSize = setting.MaxFileSize,
                        MaxSizeRollBackups = 10,
                        Layout = layout,
                    };
                    appender.ActivateOptions();
                    logger.AddAppender(appender);
                    logger.Repository.Configured = true;
                }
            }
            return log;
        }
    }
}

namespace VI.Core.UserPrivilege
{
    /// <summary>
    /// 用户组
    /// </summary>
    public enum UserGroup
    {
        /// <summary>
        /// 工程师
        /// </summary>
        Engineer,
    }

    /// <summary>
    /// 标记设置项对哪个用户组可见
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrivilegeBrowsableAttribute : Attribute
    {
        public PrivilegeBrowsableAttribute(UserGroup group)
        {
            Group = group;
        }

        public UserGroup Group { get; }
    }
}
