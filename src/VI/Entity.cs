using HalconDotNet;

namespace VI.Entity
{
    /// <summary>
    /// 电池片：一片被检测的对象及其图像
    /// </summary>
    public class Cell
    {
        /// <summary>
        /// 电池片ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 电池片图像，未采到图像时为null
        /// </summary>
        public HObject Image { get; set; }

        /// <summary>
        /// 图像来源（模拟运行时为读取的图片路径）
        /// </summary>
        public string ImageSource { get; set; }
    }

    /// <summary>
    /// 部件状态
    /// </summary>
    public enum Status
    {
        INITIALED,
        NORMAL,
        ERROR,
        Stop,
    }

    /// <summary>
    /// 新图像的事件
    /// </summary>
    public delegate void NewImageHandle(Cell cell);

    /// <summary>
    /// TOK信号的事件
    /// </summary>
    public delegate void TOKHandle(Cell cell);
}

namespace VI.Entity.Cameras
{
    /// <summary>
    /// 相机触发模式
    /// </summary>
    public enum CameraTrgMode
    {
        /// <summary>
        /// 软触发
        /// </summary>
        SoftwareTrg,

        /// <summary>
        /// 硬触发
        /// </summary>
        HardwareTrg,

        /// <summary>
        /// 线触发
        /// </summary>
        LineTrg,

        None,
    }
}
