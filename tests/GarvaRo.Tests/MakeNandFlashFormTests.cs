/*
 * Makes a NAND image from a 5000-byte file through MakeNandFlashForm's private make handler and
 * checks both outcomes: a too-small OOB size gives a warning and no image, while size 64 writes
 * "boot.img.nand" into the target folder. Make sets the OOB box by reflection and returns the
 * message boxes Run captured.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace GarvaRo.Tests
{
    public class MakeNandFlashFormTests : TestFolder
    {
        // Presses 制作 and closes each message box it shows; returns their captions and texts.
        private static List<string> Make(MakeNandFlashForm form, decimal oobSize)
        {
            var fields = BindingFlags.Instance | BindingFlags.NonPublic;
            ((NumericUpDown)typeof(MakeNandFlashForm).GetField("oobSizeBox", fields).GetValue(form)).Value = oobSize;
            return Run(() => typeof(MakeNandFlashForm).GetMethod("MakeBox_Click", fields).Invoke(form, new object[] { null, EventArgs.Empty }));
        }

        [Fact]
        public void MakesAnImageAndWarnsWhenTheOobIsTooSmall()
        {
            string fileName = this.WriteFile("boot.img", 5000);
            string image = Path.Combine(this.Folder, "boot.img.nand");

            using (var form = new MakeNandFlashForm(new[] { fileName }))
            {
                form.Show();
                ((TextBox)typeof(MakeNandFlashForm).GetField("targetPathBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Text = this.Folder;

                Assert.Equal(new[] { "警告: OOB Size 参数配置错误，请重新配置。" }, Make(form, 1));
                // The rejected size leaves no output file.
                Assert.False(File.Exists(image));
                Assert.Equal(new[] { "提示: 制作完成。" }, Make(form, 64));
                // The image is larger than the 5000-byte input.
                Assert.True(new FileInfo(image).Length > 5000);
            }
        }
    }
}
