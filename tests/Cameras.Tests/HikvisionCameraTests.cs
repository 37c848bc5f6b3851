/*
 * Checks how CameraControl behaves with the Hikvision camera as main camera, each case started
 * fresh through Run and judged by the text that Grab builds from the TOK and image events.
 * Settings saved by SetAndSave in one Run are read back by the next Run in the same test, because
 * the settings folder is cleared only when the test begins. Environment variables belong to the
 * whole process, so values set before Run are also seen inside the new domain.
 */
using System;
using System.IO;
using System.Linq;
using VI.Entity.Cameras;
using Xunit;

namespace JALRAVIO.Cameras.Tests
{
    public class HikvisionCameraTests : StartTests
    {
        [Theory]
        [InlineData("SoftwareTrg")]
        [InlineData("HardwareTrg")]
        public void GrabGivesEachCellTheCameraFrame(string trigMode)
        {
            // Two grabs are joined by '|', and each lists its TOK event and then its image event,
            // with a single-channel 640x480 frame landing in the cell that was passed in.
            Assert.Equal("TOK cell1 640x480x1; image cell1 640x480x1|TOK cell2 640x480x1; image cell2 640x480x1", Run(arg =>
            {
                // The mode arrives through arg rather than from trigMode directly, because Run
                // takes lambdas that capture no variables.
                Machine.CameraTrigMode = (CameraTrgMode)Enum.Parse(typeof(CameraTrgMode), arg);
                CameraControl control = Control("Hikvision");
                // 外触发时相机一开始就出帧，第一帧在触发前到达并生成自己的cell；等它生成后再采，免得它盖掉cell1
                while (arg == "HardwareTrg" && !new StreamReader(new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd().Contains("生成新cell"))
                {
                    // The loop checks the log every 50 ms, reopening it with FileShare.ReadWrite
                    // so the read does not clash with the camera still writing to it.
                    System.Threading.Thread.Sleep(50);
                }
                return Grab(control, "cell1") + "|" + Grab(control, "cell2");
            }, trigMode));
        }

        [Theory]
        [InlineData("BayerGB8")]
        [InlineData("BayerBG8")]
        [InlineData("BayerRG8")]
        [InlineData("RGB8_Packed")]
        public void ColourFramesBecomeThreeChannelImages(string pixelFormat)
        {
            // This is set before Run so the camera code in the new domain sees it, and each of the
            // four formats must give a three-channel image. Split(';')[1] keeps only the image
            // event part.
            Environment.SetEnvironmentVariable("MVCAM_PIXELFORMAT", pixelFormat);
            Assert.Equal("image cell1 640x480x3", Run(arg => Grab(Control("Hikvision"), "cell1").Split(';')[1].Trim()));
        }

        [Fact]
        public void AColourFormatWithoutACaseDropsEachFrameButNotTheReceiveThread()
        {
            Environment.SetEnvironmentVariable("MVCAM_PIXELFORMAT", "BGR8_Packed");
            // Both cells still get an image event, and the second grab succeeding shows that
            // frames keep arriving after the first one was dropped.
            Assert.Equal("image cell1 no image|image cell2 no image", Run(arg =>
            {
                // This bounds how long each grab waits when no usable frame comes.
                Machine.LineScanWaitTime = 300;
                CameraControl control = Control("Hikvision");
                return Grab(control, "cell1").Split(';')[1].Trim() + "|" + Grab(control, "cell2").Split(';')[1].Trim();
            }));
            // The log should hold exactly one unsupported-format line per dropped frame, which is
            // two here.
            Assert.Equal(2, File.ReadAllLines(Log).Count(l => l.Contains("相机图像格式不支持")));
        }

        [Fact]
        public void LineTriggerFramesGoToNewCellsSoTheCellPassedInIsLoggedAsTimedOut()
        {
            // In line-trigger mode the cell that was passed in ends with no image for either
            // event.
            Assert.Equal("TOK cell1 no image; image cell1 no image", Run(arg =>
            {
                Machine.CameraTrigMode = CameraTrgMode.LineTrg;
                return Grab(Control("Hikvision"), "cell1");
            }));
            // The timeout log line names cell1, which is the cell passed in.
            Assert.Contains(File.ReadAllLines(Log), l => l.Contains("[相机]采图超时cell1"));
        }

        [Fact]
        public void NoCameraFoundGivesTheCellNoImageAndNoColourBalance()
        {
            // With no device found, the colour balance set to 1100 reads back as 0.
            Environment.SetEnvironmentVariable("MVCAM_DEVICES", "0");
            Assert.Equal("TOK cell1 no image; image cell1 no image|0", Run(arg =>
            {
                Machine.LineScanWaitTime = 300;
                CameraControl control = Control("Hikvision");
                control.SetColorBalance("Red", 1100);
                return Grab(control, "cell1") + "|" + control.GetColorBalance("Red");
            }));
        }

        [Fact]
        public void RoiSetsTheFrameSize()
        {
            // The ROI is saved in this start and only takes effect in the next Run, where the
            // frame comes out as 320x240.
            Run(arg =>
            {
                SetAndSave("海康相机", "RoiWidth", 320);
                SetAndSave("海康相机", "RoiHeight", 240);
                SetAndSave("海康相机", "RoiOffsetX", 100);
                SetAndSave("海康相机", "RoiOffsetY", 200);
                return 0;
            });
            Assert.Equal("image cell1 320x240x1", Run(arg => Grab(Control("Hikvision"), "cell1").Split(';')[1].Trim()));
        }

        [Theory]
        [InlineData("3", "image cell1 640x480x1")]
        [InlineData("4", "image cell1 no image")]
        public void OpenIsRetriedReConnectionTimesTimes(string failures, string expected)
        {
            // With the delay at 10, three failed opens still end in a frame and four leave none,
            // which pins down the retry limit.
            Run(arg =>
            {
                SetAndSave("海康相机", "ReconnectionDelay", 10);
                return 0;
            });
            Environment.SetEnvironmentVariable("MVCAM_OPEN_FAILURES", failures);
            Assert.Equal(expected, Run(arg =>
            {
                Machine.LineScanWaitTime = 300;
                return Grab(Control("Hikvision"), "cell1").Split(';')[1].Trim();
            }));
        }

        [Fact]
        public void NoFrameWithinLineScanWaitTimeGivesTheCellNoImage()
        {
            Run(arg =>
            {
                // This exposure is set so long that no frame arrives within the 300 wait used
                // below.
                SetAndSave("海康相机", "ExposureTimeCurrent", 2000000.0);
                return 0;
            });
            Assert.Equal("TOK cell1 no image; image cell1 no image", Run(arg =>
            {
                Machine.LineScanWaitTime = 300;
                return Grab(Control("Hikvision"), "cell1");
            }));
        }
    }
}
