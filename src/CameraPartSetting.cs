/*
 * Holds the settings common to every camera part, each stored as a keyed entry of PartSettingBase
 * through its indexer. Every getter passes a key and a default value and casts the result to the
 * property's type; every setter stores under the same key. The attributes group the properties for
 * a property grid, and most carry a privilege attribute naming the engineer group. CameraControl
 * writes IsSimulated and ReadImagePath on this type and then calls SavePartSetting. The brand
 * subclasses add their own entries to the same store.
 */
using System.Drawing.Design;
using System.ComponentModel;
using VI.Core.UserPrivilege;
using VI.Parts;
using VI.Entity.Cameras;
using VI.Tools;

namespace JALRAVIO.Cameras
{
    public class CameraPartSetting : PartSettingBase
    {
        #region 定义设置

        /// <summary>
        /// These strings are the storage keys. Changing one means values saved under the old string
        /// are no longer read back by its property. A key reused by a subclass names the same
        /// entry.
        /// </summary>
        private const string KEY_SERIALNUMBER = "#serialNumber";
        private const string KEY_FRAMEWIDHT_CURRENT = "#frameWidthCurrent";
        private const string KEY_FRAMEWIDHT_MAX = "#frameWidthMax";
        private const string KEY_FRAMEWIDHT_MIN = "#frameWidhtMin";
        private const string KEY_FRAMEHEIGHT_CURRENT = "#frameHeightCurrent";
        private const string KEY_FRAMEHEIGHT_MAX = "#frameHeightMax";
        private const string KEY_FRAMEHEIGHT_MIN = "#frameHeightMin";
        private const string KEY_PIXELSIZE = "#pixelSize";
        private const string KEY_EXPOSETIME_CURRENT = "#exposeTimeCurrent";
        private const string KEY_EXPOSETIME_MAX = "#exposeTimeMax";
        private const string KEY_EXPOSETIME_MIN = "#exposeTimeMin";
        private const string KEY_EXPOSETIME_RATIO = "#ratio";
        private const string KEY_FPS = "#fps";
        private const string KEY_IMAGEBRABCOUNT_MIN = "#mnGrabCount";
        private const string KEY_COUNT_RECONNECTION = "#reconnectionTimes";
        private const string KEY_DELAY_RECONNECTION = "#reconnectionDelay";
        private const string KEY_DELAY_IMAGECOLLECTION = "#imageCollectionDelay";
        private const string KEY_WHITEBALANCER = "#whiteBalanceR";
        private const string KEY_WHITEBALANCEG = "#whiteBalanceG";
        private const string KEY_WHITEBALANCEB = "#whiteBalanceB";
        private const string KEY_CAMERATYPE = "#cameraType";
        private const string KEY_TRGMODE = "#trgMode";
        private const string KEY_TRGSOURCE = "#trgSource";
        private const string KEY_READIMAGEPATH = "#readImagePath";
        private const string KEY_DARKFIELD = "#darkField";
        private const string KEY_GAMMA = "#gamma";
        private const string KEY_TOKTIME = "#tokTime";
        #endregion

        #region 实现字段和功能

        /// <summary>
        /// 相机拍照TOK延迟时间
        /// </summary>
        [Category("相机通用"),Description("拍照延时时间，单位为毫秒，会计入拍照时间，默认为0"), DisplayName("拍照延时")]
        [Browsable(true)]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        public int TokTime
        {
            // A default of 0 adds no delay.
            get { return (int)this[KEY_TOKTIME, default(int)]; }
            set { this[KEY_TOKTIME] = value; }
        }

        /// <summary>
        /// 相机Gamma
        /// </summary>
        [Category("相机通用"), Description("伽马"), DisplayName("伽马")]
        [Browsable(true)]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        public int Gamma
        {
            get { return (int)this[KEY_GAMMA, default(int)]; }
            set { this[KEY_GAMMA] = value; }
        }


        /// <summary>
        /// 相机暗场
        /// </summary>
        [Category("相机通用"), Description("暗场"), DisplayName("暗场")]
        [Browsable(true)]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        public int DarkField
        {
            get { return (int)this[KEY_DARKFIELD, default(int)]; }
            set { this[KEY_DARKFIELD] = value; }
        }

        /// <summary>
        /// 相机触发源
        /// </summary>
        [Category("相机通用"), Description("相机触发源"), DisplayName("相机触发源")]
        [Browsable(true)]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        public string TRGSource
        {
            // An empty string is passed as the default, so the getter has a value to return when
            // no source was saved.
            get { return (string)this[KEY_TRGSOURCE, string.Empty]; }
            set { this[KEY_TRGSOURCE] = value; }
        }
        /// <summary>
        /// 相机读取图像的路径（模拟）
        /// </summary>
        [Category("相机通用"), Description("相机模拟运行时读取的图像路径（仅相机设置为模拟时生效）")]
        [DisplayName("离线图片路径"), ReadOnly(false), Browsable(true)]
        [Editor(typeof(PropertyGridFileSelector), typeof(UITypeEditor))]
        public string ReadImagePath
        {
            // The default is a fixed folder on drive D. CameraControl.SetCameraImage overwrites
            // and saves this value, and GetImageDir returns it. Unlike its neighbours, it carries
            // no PrivilegeBrowsable attribute.
            get { return (string)this[KEY_READIMAGEPATH, @"D:\AOITestImages"]; }
            set { this[KEY_READIMAGEPATH] = value; }
        }

        /// <summary>
        ///  相机触发模式（自发/自动）
        /// </summary>
        [Category("相机通用"), Description("相机触发模式")]
        [DisplayName("相机触发模式")]
        [Browsable(true)]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        public bool TRGMode
        {
            // Stored as a bool with a default of true.
            get { return (bool)this[KEY_TRGMODE, true]; }
            set
            {
                this[KEY_TRGMODE] = value;
            }
        }
        /// <summary>
        /// 相机的序列号
        /// </summary>
        [Category("相机通用"), Description("相机序列号"), DisplayName("相机序列号")]
        [Browsable(true)]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        public string SerialNumber
        {
            get { return (string)this[KEY_SERIALNUMBER, string.Empty]; }
            set { this[KEY_SERIALNUMBER] = value; }
        }

        /// <summary>
        /// R彩色增益
        /// </summary>
        [Category("相机通用"), DisplayName("白平衡R"),Description("白平衡R")]
        [Browsable(true)]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        public int WhiteBalanceR
        {
            // Each white balance channel defaults to 1000, the upper end of the 0-1000 range noted
            // on CameraControl.SetColorBalance.
            get { return (int)this[KEY_WHITEBALANCER, 1000]; }
            set { this[KEY_WHITEBALANCER] = value; }
        }

        /// <summary>
        /// G彩色增益
        /// </summary>
        [Category("相机通用"), DisplayName("白平衡G"),Description("白平衡G")]
        [Browsable(true)]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        public int WhiteBalanceG
        {
            get { return (int)this[KEY_WHITEBALANCEG, 1000]; }
            set { this[KEY_WHITEBALANCEG] = value; }
        }

        /// <summary>
        /// B彩色增益
        /// </summary>
        [Category("相机通用"), DisplayName("白平衡B"),Description("白平衡B")]
        [Browsable(true)]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        public int WhiteBalanceB
        {
            get { return (int)this[KEY_WHITEBALANCEB, 1000]; }
            set { this[KEY_WHITEBALANCEB] = value; }
        }

        /// <summary>
        /// 相机传感器尺寸
        /// </summary>
        [Category("相机通用"), DisplayName("像素尺寸"), Description("像素尺寸")]
        [Browsable(true)]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        public double PixelSize
        {
            // The default 4.5 is a double literal, matching the (double) cast. If the default
            // comes back boxed, an unboxing cast needs the exact type, so an int literal such as 4
            // would fail.
            get { return (double)this[KEY_PIXELSIZE, 4.5]; }
            set { this[KEY_PIXELSIZE] = value; }
        }

        /// <summary>
        /// 曝光时长
        /// </summary>
        [Category("相机通用"), DisplayName("曝光时长"),Description("曝光时长")]
        [Browsable(true)]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        public double ExposureTimeCurrent
        {
            // Defaults to 800.0 and, like PixelSize, uses a double literal for its double cast.
            get { return (double)this[KEY_EXPOSETIME_CURRENT, 800.0]; }
            set { this[KEY_EXPOSETIME_CURRENT] = value; }
        }

        /// <summary>
        /// 采图速度（帧/秒）
        /// </summary>
        [Category("相机通用"), DisplayName("帧率"), Description("帧率")]
        [Browsable(true)]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        public double Fps
        {
            // Defaults to 7.0 frames per second.
            get { return (double)this[KEY_FPS, 7.0]; }
            set { this[KEY_FPS] = value; }
        }


        /// <summary>
        /// 相机重连次数
        /// </summary>
        [Category("相机通用"), DisplayName("重连次数"), Description("重连次数")]
        [Browsable(true)]
        public int ReConnectionTimes
        {
            // This property and ReconnectionDelay carry no PrivilegeBrowsable attribute, unlike
            // most properties above. The default is 3 attempts.
            get { return (int)this[KEY_COUNT_RECONNECTION, 3]; }
            set { this[KEY_COUNT_RECONNECTION] = value; }
        }

        /// <summary>
        /// 重连延迟(milliseconds)
        /// </summary>
        [Category("相机通用"), DisplayName("重连延迟（毫秒）"), Description("重连延迟")]
        [Browsable(true)]
        public int ReconnectionDelay
        {
            // The default 3000 is three seconds, given the millisecond unit in the display name.
            get { return (int)this[KEY_DELAY_RECONNECTION, 3000]; }
            set { this[KEY_DELAY_RECONNECTION] = value; }
        }




        #endregion
    }
}
