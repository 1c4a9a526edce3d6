using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace GarvaRo.Tests
{
    public class MakeNandFlashFormTests : TestFolder
    {
        // Presses 制作 and closes each message box it shows; returns the boxes' captions.
        private static List<string> Make(MakeNandFlashForm form, decimal oobSize)
        {
            var fields = BindingFlags.Instance | BindingFlags.NonPublic;
            ((NumericUpDown)typeof(MakeNandFlashForm).GetField("oobSizeBox", fields).GetValue(form)).Value = oobSize;
            var captions = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (box != form)
                        {
                            captions.Add(box.Text);
                            box.Close();
                        }
                    }
                };
                timer.Start();
                typeof(MakeNandFlashForm).GetMethod("MakeBox_Click", fields).Invoke(form, new object[] { null, EventArgs.Empty });
            }
            return captions;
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

                Assert.Equal(new[] { "警告" }, Make(form, 1));
                Assert.False(File.Exists(image));
                Assert.Equal(new[] { "提示" }, Make(form, 64));
                Assert.True(new FileInfo(image).Length > 5000);
            }
        }
    }
}
