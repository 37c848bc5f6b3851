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
            Assert.Equal("False 无", Run(arg => Control("SVCam").InitCamera() + " " + new CameraInfo().getCurrentCameraName()));
        }
    }
}
