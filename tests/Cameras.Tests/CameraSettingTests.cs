/*
 * Checks camera settings from the outside. Simulation and offline folder are expected to survive
 * into the next Run, each log line of one Hikvision grab must appear exactly once, and the
 * settings grid must show the expected categories and a modal folder picker for ReadImagePath.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using VI.Parts;
using VI.Tools;
using Xunit;

namespace JALRAVIO.Cameras.Tests
{
    public class CameraSettingTests : StartTests
    {
        [Fact]
        public void SimulationAndOfflineFolderAreReadBackAtTheNextStart()
        {
            // The first Run only saves the values; the second Run builds a fresh control and must
            // read them back.
            Run(arg =>
            {
                CameraControl control = Control("Bonmer");
                control.SetCameraSumlite(true);
                control.SetCameraImage(arg);
                return control.GetCameraStatus() + " " + control.GetImageDir();
            }, "/data/offline");
            Assert.Equal("True /data/offline", Run(arg =>
            {
                CameraControl control = Control("Bonmer");
                return control.GetCameraStatus() + " " + control.GetImageDir();
            }));
        }

        [Fact]
        public void EachLineOfThePartsAndTheControlIsLoggedOnce()
        {
            Run(arg => Grab(Control("Hikvision"), "cell1"));
            string[] lines = File.ReadAllLines(Log);
            // Assert.Single fails when a message appears twice, so the parts and the control must
            // not both log the same line.
            foreach (string line in new[] { "***开启相机成功***", "开启相机数据流:完成", "[相机]采图完成cell1", "返回TOK" })
            {
                Assert.Single(lines, l => l.Contains(line));
            }
        }

        [Fact]
        public void SettingsGridShowsCategoriesAndTheFolderPicker()
        {
            Assert.Equal("相机通用 海康相机专用 PropertyGridFileSelector Modal", Run(arg =>
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(PartFactory.Get<ICamerasPart>().Settings);
                UITypeEditor editor = (UITypeEditor)properties["ReadImagePath"].GetEditor(typeof(UITypeEditor));
                // ReadImagePath is expected under the common category, RoiWidth under the
                // Hikvision-only one, and the folder editor must open as a modal dialog.
                return string.Join(" ", properties["ReadImagePath"].Category, properties["RoiWidth"].Category, editor.GetType().Name, editor.GetEditStyle());
            }));
        }
    }
}
