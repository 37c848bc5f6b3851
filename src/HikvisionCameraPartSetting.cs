/*
 * Extends the shared camera settings with entries used only for Hikvision parts. These cover
 * continuing offline image reading, Bayer interpolation, a region of interest, HSV gains, a
 * temperature warning level, a heartbeat time and two packet settings. Each property follows the
 * base pattern: a keyed entry read with a default and cast to its type, and written back under the
 * same key. The class adds storage only, with no behavior of its own. The region of interest, HSV
 * and temperature entries default to zero, and every float entry uses a float literal as its
 * default.
 */
using System.ComponentModel;
using System.Drawing.Design;
using VI.Core.UserPrivilege;


namespace JALRAVIO.Cameras
{
    /// <summary>
    /// 海康相机的配置 读取保存和获取
    /// </summary>
    internal sealed class HikvisionCameraPartSetting : CameraPartSetting
    {
        #region 定义设置

        private const string KEY_HEARTBEATTIME = "#heartBeatTime";
        private const string KEY_GAINAUTO = "#gainAuto";
        private const string KEY_SCPSPACKAETSIZE = "#scpacketSize";
        private const string KEY_SCPD = "#scpd";
        private const string KEY_FLOATVALUE = "#floatValue";
        private const string KEY_TEMPERATURE = "#temperature";
        private const string KEY_HVALUE = "#HValue";
        private const string KEY_SVALUE = "#SValue";
        private const string KEY_VVALUE = "#VValue";
        private const string KEY_ROIWIWDTH = "#roiWidth";
        private const string KEY_ROIHEIGHT = "#roiHeight";
        private const string KEY_ROIOFFSETX = "#roiOffsetX";
        private const string KEY_ROIOFFSETY = "#roiOffsetY";
        private const string KEY_ISBESTFRAME = "#isBestFrame";
        /// <summary>
        /// This is the same string as the Bonmer settings key, so both classes use an entry of the
        /// same name.
        /// </summary>
        private const string KEY_ISAUTOCONTINUE = "#isAutoContinue";
        #endregion

        #region 实现字段和功能

        /// <summary>
        /// 是否连续读图
        /// </summary>
        [Category("海康相机专用"), Description("离线独图时下重新点开始是否下一片图连续，否则为重新开始读图")]
        [DisplayName("离线读图是否继续")]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        [Browsable(true)]
        public bool IsAutoContinue
        {
            get { return (bool)this[KEY_ISAUTOCONTINUE, true]; }
            set { this[KEY_ISAUTOCONTINUE] = value; }
        }
        /// <summary>
        /// 相机插值最优化
        /// </summary>
        [Category("海康相机专用"), Description("相机插值最优，bayer格式下优化插值方式，RGB格式下无效，默认关闭"), DisplayName("相机插值最优")]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        [Browsable(true)]
        public bool IsBestFrame
        {
            // Defaults to false, so the interpolation option stays off until an engineer sets it.
            get {return (bool)this[KEY_ISBESTFRAME,false];}
            set { this[KEY_ISBESTFRAME] = value; }
        }
        /// <summary>
        /// ROI宽度
        /// </summary>
        [Category("海康相机专用"), Description("ROI图像宽度，为0则默认相机图像尺寸,只有长与宽均不为0时生效"), DisplayName("ROI图像宽度")]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        [Browsable(true)]
        public int RoiWidth
        {
            // Each region value is stored on its own, and the setter accepts any int, including
            // negatives; the four values are not checked against each other.
            get { return (int)this[KEY_ROIWIWDTH, default(int)]; }
            set { this[KEY_ROIWIWDTH] = value; }
        }


        /// <summary>
        /// ROI高度
        /// </summary>
        [Category("海康相机专用"), Description("ROI图像高度，为0则默认相机图像尺寸,只有长与宽均不为0时生效"), DisplayName("ROI图像高度")]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        [Browsable(true)]
        public int RoiHeight
        {
            get { return (int)this[KEY_ROIHEIGHT, default(int)]; }
            set { this[KEY_ROIHEIGHT] = value; }
        }
        /// <summary>
        /// ROI坐标 起始点x
        /// </summary>
        [Category("海康相机专用"), Description("ROI图像起始X坐标，为0则默认相机起始坐标"), DisplayName("ROI图像起始X坐标")]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        [Browsable(true)]
        public int RoiOffsetX
        {
            get { return (int)this[KEY_ROIOFFSETX, default(int)]; }
            set { this[KEY_ROIOFFSETX] = value; }
        }
        /// <summary>
        /// ROI坐标 起始点y
        /// </summary>
        [Category("海康相机专用"), Description("ROI图像起始Y坐标，为0则默认相机起始坐标"), DisplayName("ROI图像起始Y坐标")]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        [Browsable(true)]
        public int RoiOffsetY
        {
            get { return (int)this[KEY_ROIOFFSETY, default(int)]; }
            set { this[KEY_ROIOFFSETY] = value; }
        }

        /// <summary>
        /// 设置H彩色增益
        /// </summary>
        [Category("海康相机专用"), Description("相机H值增益"), DisplayName("相机H值增益")]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        [Browsable(true)]
        public float HValue
        {
            // default(float) is 0.0f, so the H, S and V gains all start at zero until set.
            get { return (float)this[KEY_HVALUE, default(float)]; }
            set { this[KEY_HVALUE] = value; }
        }
        /// <summary>
        /// 设置S彩色增益
        /// </summary>
        [Category("海康相机专用"), Description("相机S值增益"), DisplayName("相机S值增益")]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        [Browsable(true)]
        public float SValue
        {
            get { return (float)this[KEY_SVALUE, default(float)]; }
            set { this[KEY_SVALUE] = value; }
        }
        /// <summary>
        /// 设置V彩色增益
        /// </summary>
        [Category("海康相机专用"), Description("相机V值增益"), DisplayName("相机V值增益")]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        [Browsable(true)]
        public float VValue
        {
            get { return (float)this[KEY_VVALUE, default(float)]; }
            set { this[KEY_VVALUE] = value; }
        }

        /// <summary>
        /// 相机温度预警（度）
        /// </summary>
        [Category("海康相机专用"), Description("相机温度预警,单位为度"), DisplayName("相机温度预警")]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        [Browsable(true)]
        public float Temperature
        {
            // Defaults to 0.0f, like the gains.
            get { return (float)this[KEY_TEMPERATURE, default(float)]; }
            set { this[KEY_TEMPERATURE] = value; }
        }

        /// <summary>
        /// 相机掉线时间
        /// </summary>
        [Category("海康相机专用"), Description("相机心跳时间（或者相机重连时间）,单位为毫秒"), DisplayName("相机心跳时间")]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        [Browsable(true)]
        public float HeartBeatTime
        {
            // 300.0f is a float literal to match the (float) cast. A double literal such as 300.0
            // would not unbox as float if the default comes back boxed.
            get { return (float)this[KEY_HEARTBEATTIME, 300.0f]; }
            set { this[KEY_HEARTBEATTIME] = value; }
        }
        /// <summary>
        /// 相机数据包大小
        /// </summary>
        [Category("海康相机专用"), Description("相机数据包大小"), DisplayName("数据包大小")]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        [Browsable(true)]
        public float ScpacketSize
        {
            // The default 8164.0f is again a float literal, matching the float cast.
            get { return (float)this[KEY_SCPSPACKAETSIZE, 8164.0f]; }
            set { this[KEY_SCPSPACKAETSIZE] = value; }
        }

        /// <summary>
        /// 相机Scpd
        /// </summary>
        [Category("海康相机专用"), Description("相机数据包发送延迟"), DisplayName("数据包发送延迟")]
        [PrivilegeBrowsable(UserGroup.Engineer)]
        [Browsable(true)]
        public float Scpd
        {
            // Defaults to 1500.0f, a float literal for the same reason.
            get { return (float)this[KEY_SCPD, 1500.0f]; }
            set { this[KEY_SCPD] = value; }
        }
        #endregion
    }
}
