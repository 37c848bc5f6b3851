/*
 * Exercises grabbing through a CameraControl built for the Bonmer camera. Each test compares one
 * joined string against an expected value: the TOK and image results (cell, then width x height x
 * channels or no image) and, in some tests, the CheckStatus result. Some tests set BGAPI_
 * environment variables before Run and expect the results to change accordingly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VI.Entity;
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
            // The setting is saved in a Run of its own, so the next Run, which builds the control,
            // starts with trigger mode off.
            Run(arg =>
            {
                SetAndSave("堡盟相机", "TRGMode", false);
                return 0;
            });
            // The work runs through Task.Run inside an async test because xunit only enforces
            // Timeout on async tests; this way a grab that never returns fails after 20 seconds
            // instead of hanging.
            Assert.Equal("TOK cell1 640x480x1; image cell1 640x480x1|TOK cell2 640x480x1; image cell2 640x480x1", await Task.Run(() => Run(arg =>
            {
                CameraControl control = Control("Bonmer");
                return Grab(control, "cell1") + "|" + Grab(control, "cell2");
            })));
        }

        [Fact]
        public void AGrabStartedOnTOKLeavesEachCellItsOwnImage()
        {
            // The grab for cell2 starts inside cell1's TOK handler, and its image event is
            // expected before cell1's, so each cell keeps its own frame even when grabs are
            // nested.
            Assert.Equal("TOK cell1 640x480x1|TOK cell2 640x480x1|image cell2 640x480x1|image cell1 640x480x1", Run(arg =>
            {
                CameraControl control = Control("Bonmer");
                List<string> seen = new List<string>();
                control.TOKSuccess += cell =>
                {
                    seen.Add("TOK " + Describe(cell));
                    if (cell.ID == "cell1")
                    {
                        control.GetOneFrame(new Cell { ID = "cell2" });
                    }
                };
                control.GetImageSuccess += cell => seen.Add("image " + Describe(cell));
                control.GetOneFrame(new Cell { ID = "cell1" });
                // This waits up to 5 seconds for the four events; if fewer arrive, the joined
                // string is shorter and the assertion fails.
                SpinWait.SpinUntil(() => seen.Count == 4, 5000);
                return string.Join("|", seen);
            }));
        }

        [Fact(Timeout = 20000)]
        public async Task NoCameraFoundGivesEachCellNoImage()
        {
            Environment.SetEnvironmentVariable("BGAPI_DEVICES", "0");
            Assert.Equal("TOK cell1 no image; image cell1 no image|TOK cell2 no image; image cell2 no image", await Task.Run(() => Run(arg =>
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
            // The status begins at INITIALED and stays there through three frames with no image,
            // turns to ERROR on the fourth and returns to NORMAL with the fifth, good frame.
            Assert.Equal("INITIALED|no image INITIALED|no image INITIALED|no image INITIALED|no image ERROR|640x480x1 NORMAL", Run(arg =>
            {
                CameraControl control = Control("Bonmer");
                // Split(';')[1] keeps only the image half of a grab result, and removing "image c
                // " leaves either the size or "no image".
                return control.CheckStatus() + string.Concat(Enumerable.Range(1, 5).Select(i => "|" + Grab(control, "c").Split(';')[1].Replace("image c ", "").Trim() + " " + control.CheckStatus()));
            }));
        }
    }
}
