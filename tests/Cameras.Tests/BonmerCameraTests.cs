using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace JALRAVIO.Cameras.Tests
{
    public class BonmerCameraTests : StartTests
    {
        [Fact]
        public void GrabGivesEachCellTheCameraFrame()
        {
            Assert.Equal("TOK cell1 640x480x1; image cell1 640x480x1|TOK cell2 640x480x1; image cell2 640x480x1|NORMAL", Run(arg =>
            {
                CameraControl control = Control("Bonmer");
                return Grab(control, "cell1") + "|" + Grab(control, "cell2") + "|" + control.CheckStatus();
            }));
        }

        [Fact(Timeout = 20000)]
        public async Task GrabWithTriggerModeOffTakesTheFreeRunningFrames()
        {
            Run(arg =>
            {
                SetAndSave("堡盟相机", "TRGMode", false);
                return 0;
            });
            Assert.Equal("TOK cell1 640x480x1; image cell1 640x480x1|TOK cell2 640x480x1; image cell2 640x480x1", await Task.Run(() => Run(arg =>
            {
                CameraControl control = Control("Bonmer");
                return Grab(control, "cell1") + "|" + Grab(control, "cell2");
            })));
        }

        [Fact]
        public void ColourFramesAreConvertedToThreeChannels()
        {
            Environment.SetEnvironmentVariable("BGAPI_PIXELFORMAT", "RGB8");
            Assert.Equal("image cell1 640x480x3", Run(arg => Grab(Control("Bonmer"), "cell1").Split(';')[1].Trim()));
        }

        [Fact]
        public void FourIncompleteFramesInARowSetErrorUntilAGoodFrame()
        {
            Environment.SetEnvironmentVariable("BGAPI_INCOMPLETE_FRAMES", "4");
            Assert.Equal("INITIALED|no image INITIALED|no image INITIALED|no image INITIALED|no image ERROR|640x480x1 NORMAL", Run(arg =>
            {
                CameraControl control = Control("Bonmer");
                return control.CheckStatus() + string.Concat(Enumerable.Range(1, 5).Select(i => "|" + Grab(control, "c").Split(';')[1].Replace("image c ", "").Trim() + " " + control.CheckStatus()));
            }));
        }
    }
}
