namespace JALRAVIO.Cameras
{
    /// <summary>
    /// 相机类型
    /// </summary>
    public enum CameraType
    {
        /// <summary>
        /// 邦美仕相机
        /// </summary>
        Bonmer,

        /// <summary>
        /// 灏视相机
        /// </summary>
        SVCam,
        /// <summary>
        /// 微线扫相机
        /// </summary>
        IMICam,

        /// <summary>
        /// 海康相机
        /// </summary>
        Hikvision,

        /// <summary>
        /// 自动：有海康相机用海康，否则用堡盟
        /// </summary>
        Auto,




    }
}
