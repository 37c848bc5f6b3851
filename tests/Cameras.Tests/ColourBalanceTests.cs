/*
 * Checks colour settings for both camera types. Values written through SetColorBalance must read
 * back from GetColorBalance, and CameraInfo must report the exposure and frame rate saved for the
 * camera selected in Machine.MainCameras.
 */
using System.Linq;
using Xunit;

namespace JALRAVIO.Cameras.Tests
{
    public class ColourBalanceTests : StartTests
    {
        [Theory]
        [InlineData("Hikvision")]
        [InlineData("Bonmer")]
        public void EachColourReadsBackWhatWasSet(string mainCamera)
        {
            // Purple is set to 5 but is expected to read back as 0, so a name with no matching
            // setting is not stored.
            Assert.Equal("Red=1100 Green=900 Blue=1300 BlackLevel=20 Saturation=64 Hue=10 Purple=0", Run(arg =>
            {
                CameraControl control = Control(arg);
                string[] colours = { "Red", "Green", "Blue", "BlackLevel", "Saturation", "Hue", "Purple" };
                int[] values = { 1100, 900, 1300, 20, 64, 10, 5 };
                for (int i = 0; i < colours.Length; i++)
                {
                    control.SetColorBalance(colours[i], values[i]);
                }
                return string.Join(" ", colours.Select(c => c + "=" + control.GetColorBalance(c)));
            }, mainCamera));
        }

        [Fact]
        public void CameraInfoGivesTheSelectedCamerasExposureTimeAndFps()
        {
            // Hikvision's 900 is saved too, but MainCameras is set to Bonmer, so the expected
            // exposure is Bonmer's 1500, with its 12 fps.
            Assert.Equal("1500 12", Run(arg =>
            {
                SetAndSave("海康相机", "ExposureTimeCurrent", 900.0);
                SetAndSave("堡盟相机", "ExposureTimeCurrent", 1500.0);
                SetAndSave("堡盟相机", "Fps", 12.0);
                Machine.MainCameras = CameraType.Bonmer;
                CameraInfo info = new CameraInfo();
                return info.GetCameraExposureTime() + " " + info.GetCameraFPS();
            }));
        }
    }
}
