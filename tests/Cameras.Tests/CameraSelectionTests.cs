/*
 * Checks which camera part a CameraControl picks for each main camera type. Auto is expected to
 * pick Hikvision, and an unknown type is expected to throw and leave no camera selected.
 */
using System.Linq;
using VI.Parts;
using Xunit;

namespace JALRAVIO.Cameras.Tests
{
    public class CameraSelectionTests : StartTests
    {
        [Theory]
        [InlineData("Bonmer", "True 堡盟 堡盟相机")]
        [InlineData("Hikvision", "True 海康 海康相机")]
        [InlineData("Auto", "True 海康 海康相机")]
        public void MainCamerasSelectsItsPart(string mainCamera, string expected)
        {
            Assert.Equal(expected, Run(arg =>
            {
                // Each part's offline folder is set to its own part key, so GetImageDir reveals
                // whose settings the control is using.
                foreach (var part in PartFactory.GetParts<ICamerasPart>())
                {
                    ((CameraPartSetting)part.Value.Settings).ReadImagePath = part.Key;
                }
                CameraControl control = Control(arg);
                return control.InitCamera() + " " + new CameraInfo().getCurrentCameraName() + " " + control.GetImageDir();
            }, mainCamera));
        }

        [Fact]
        public void ACameraTypeWithoutAPartSelectsNone()
        {
            // SVCam has no part, so Control is expected to throw with this message, and the
            // current camera name reads 无.
            Assert.Equal("[相机]不存在 无", Run(arg =>
            {
                try
                {
                    Control("SVCam");
                    return "created";
                }
                catch (System.InvalidOperationException ex)
                {
                    return ex.Message + " " + new CameraInfo().getCurrentCameraName();
                }
            }));
        }
    }
}
