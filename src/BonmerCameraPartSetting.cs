/*
 * Extends the shared camera settings with one switch for Bonmer parts, IsAutoContinue. It is shown
 * to the engineer group and read with a default of true.
 */
namespace JALRAVIO.Cameras
{
    internal sealed class BonmerCameraPartSetting:CameraPartSetting
    {
        #region 定义设置

     
        /// <summary>
        /// The Hikvision settings class uses this same key string, so both classes name an entry of
        /// the same name.
        /// </summary>
        private const string KEY_ISAUTOCONTINUE = "#isAutoContinue";
        
        #endregion

        #region 实现字段和功能

        /// <summary>
        /// 是否连续读图
        /// </summary>
        [System.ComponentModel.Category("堡盟相机专用"), System.ComponentModel.Description("离线独图时下重新点开始是否下一片图连续，否则为重新开始读图"), System.ComponentModel.DisplayName("离线读图是否继续")]
        [VI.Core.UserPrivilege.PrivilegeBrowsable(VI.Core.UserPrivilege.UserGroup.Engineer)]
        [System.ComponentModel.Browsable(true)]
        public bool IsAutoContinue
        {
            get { return (bool)this[KEY_ISAUTOCONTINUE, true]; }
            set { this[KEY_ISAUTOCONTINUE] = value; }
        }



        #endregion
    }
}
