/*
 * Writes a 40x30 grey PNG and a 50x20 colour BMP into an offline folder, then turns simulated mode
 * on for that folder under both main camera types and grabs three cells. Frames must follow
 * Directory.GetFiles order, with the third grab wrapping back to the first file. The file name and
 * a single-channel or three-channel size are expected in both events.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace JALRAVIO.Cameras.Tests
{
    public class OfflineGrabTests : StartTests
    {
        [Theory]
        [InlineData("Hikvision")]
        [InlineData("Bonmer")]
        public void SimulatedCameraReadsTheFolderInOrderAndWrapsRound(string mainCamera)
        {
            string folder = Path.Combine(Bin, "offline");
            Directory.CreateDirectory(folder);
            using (Bitmap grey = new Bitmap(40, 30))
            using (Bitmap colour = new Bitmap(50, 20))
            {
                for (int x = 0; x < 40; x++)
                {
                    // Only row 5 is drawn, and the grey values x*6 stay within 0..234.
                    grey.SetPixel(x, 5, Color.FromArgb(x * 6, x * 6, x * 6));
                    colour.SetPixel(x, 5, Color.FromArgb(200, x, 30));
                }
                grey.Save(Path.Combine(folder, "grey.png"), ImageFormat.Png);
                colour.Save(Path.Combine(folder, "colour.bmp"), ImageFormat.Bmp);
            }
            string[] files = Directory.GetFiles(folder).Select(Path.GetFileName).ToArray();
            // The expected channel count comes from the file: grey.png gives 40x30x1 and the BMP
            // gives 50x20x3, as in "cell2 grey.png 40x30x1".
            string[] expected = new[] { files[0], files[1], files[0] }.Select((file, i) => string.Format("cell{0} {1} {2}", i, file, file == "grey.png" ? "40x30x1" : "50x20x3")).ToArray();

            Assert.Equal(string.Join("\n", expected.Select(e => "TOK " + e + "; image " + e)), Run(arg =>
            {
                // Run passes a single string, so the camera name and the folder travel together
                // split by '|'.
                string[] args = arg.Split('|');
                CameraControl control = Control(args[0]);
                control.SetCameraSumlite(true);
                control.SetCameraImage(args[1]);
                return string.Join("\n", Enumerable.Range(0, 3).Select(i => Grab(control, "cell" + i)));
            }, mainCamera + "|" + folder));
        }
    }
}
