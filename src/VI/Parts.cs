using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using VI.Entity;

namespace VI.Parts
{
    /// <summary>
    /// 部件类的标记：部件的类别、名称，以及工厂为它创建的设置类
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PartUsageAttribute : Attribute
    {
        public string Style { get; set; }
        public string SubStyle { get; set; }

        /// <summary>
        /// 部件的设置类，工厂按它从设置文件中读取部件的设置
        /// </summary>
        public Type SettingType { get; set; }

        /// <summary>
        /// 尚无设置文件时部件是否模拟运行
        /// </summary>
        public bool IsSimulated { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// 部件的基类：由PartFactory创建、给定名称和设置并初始化
    /// </summary>
    public abstract class PartBase
    {
        public string Name { get; internal set; }

        public PartSettingBase Settings { get; internal set; }

        /// <summary>
        /// 部件是否模拟运行，即设置中的模拟标志
        /// </summary>
        public bool IsSimulated
        {
            get { return Settings.IsSimulated; }
        }

        protected abstract bool OnInitialize();

        protected abstract bool OnRelease();

        public virtual bool IsBackGroundInitialization
        {
            get { return false; }
        }

        internal bool Initialize()
        {
            return OnInitialize();
        }

        internal bool Release()
        {
            return OnRelease();
        }
    }

    /// <summary>
    /// 部件设置的基类：按键保存值，保存到部件自己的设置文件，下次启动时再读回
    /// </summary>
    public class PartSettingBase
    {
        private const string KEY_ISSIMULATED = "#isSimulated";
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
        private Dictionary<string, object> _values;
        private string _file;

        /// <summary>
        /// 读取键下保存的值，未保存时返回默认值
        /// </summary>
        public object this[string key, object defaultValue]
        {
            get
            {
                object value;
                return _values.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        /// <summary>
        /// 设置键下保存的值
        /// </summary>
        public object this[string key]
        {
            set { _values[key] = value; }
        }

        /// <summary>
        /// 是否模拟运行
        /// </summary>
        [Category("部件"), DisplayName("模拟运行"), Description("部件是否模拟运行")]
        public bool IsSimulated
        {
            get { return (bool)this[KEY_ISSIMULATED, false]; }
            set { this[KEY_ISSIMULATED] = value; }
        }

        /// <summary>
        /// 把设置写入部件的设置文件
        /// </summary>
        public void SavePartSetting()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            using (FileStream stream = File.Create(_file))
            {
                Serializer.WriteObject(stream, _values);
            }
        }

        internal static PartSettingBase Load(Type type, string file, bool isSimulated)
        {
            PartSettingBase setting = (PartSettingBase)Activator.CreateInstance(type, true);
            setting._file = file;
            if (File.Exists(file))
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    setting._values = (Dictionary<string, object>)Serializer.ReadObject(stream);
                }
            }
            else
            {
                setting._values = new Dictionary<string, object> { { KEY_ISSIMULATED, isSimulated } };
            }
            return setting;
        }
    }

    /// <summary>
    /// 部件工厂：第一次使用时按部件清单创建整机的部件
    /// </summary>
    public static class PartFactory
    {
        private static readonly Lazy<Dictionary<string, PartBase>> Parts = new Lazy<Dictionary<string, PartBase>>(CreateParts);

        /// <summary>
        /// 获取某类的所有部件，键为部件名称
        /// </summary>
        public static IDictionary<string, T> GetParts<T>()
        {
            return Parts.Value.Where(p => p.Value is T).ToDictionary(p => p.Key, p => (T)(object)p.Value);
        }

        /// <summary>
        /// 获取某类的第一个部件，没有时为null
        /// </summary>
        public static T Get<T>()
        {
            return GetParts<T>().Values.FirstOrDefault();
        }

        /// <summary>
        /// 释放已创建的部件；整机程序退出时调用
        /// </summary>
        public static void Release()
        {
            if (Parts.IsValueCreated)
            {
                foreach (PartBase part in Parts.Value.Values)
                {
                    part.Release();
                }
            }
        }

        /// <summary>
        /// 部件清单每行为“部件名称=部件类”，设置文件为Settings\部件名称.xml
        /// </summary>
        private static Dictionary<string, PartBase> CreateParts()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            Dictionary<string, PartBase> parts = new Dictionary<string, PartBase>();
            foreach (string line in File.ReadAllLines(Path.Combine(dir, "Parts.txt")).Where(l => l.Trim().Length > 0))
            {
                string[] item = line.Split('=');
                Type type = Type.GetType(item[1].Trim(), true);
                PartUsageAttribute usage = type.GetCustomAttribute<PartUsageAttribute>();
                PartBase part = (PartBase)Activator.CreateInstance(type, true);
                part.Name = item[0].Trim();
                part.Settings = PartSettingBase.Load(usage.SettingType, Path.Combine(dir, "Settings", part.Name + ".xml"), usage.IsSimulated);
                part.Initialize();
                parts.Add(part.Name, part);
            }
            return parts;
        }
    }

    /// <summary>
    /// 相机部件
    /// </summary>
    public interface ICamerasPart
    {
        PartSettingBase Settings { get; }

        bool IsSimulated { get; }

        /// <summary>
        /// 触发一次采集，直到图像返回
        /// </summary>
        void TrigBlock(Cell cell);

        Status Checktatus();

        void SetBalance(string color, uint value);

        int GetBalance(string color);

        double GetExposureTime();

        double GetFps();

        event NewImageHandle NewImage;

        event TOKHandle SendNewTOK;
    }
}
