using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace GarvaRo.Tests
{
    // A temporary folder for a test's files, deleted after the test, and the answering of the boxes a
    // window opens.
    public abstract class TestFolder : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "GarvaRo.Tests." + Guid.NewGuid().ToString("N"));

        protected TestFolder()
        {
            Directory.CreateDirectory(this.Folder);
        }

        public virtual void Dispose()
        {
            Directory.Delete(this.Folder, true);
        }

        protected string WriteFile(string name, int length)
        {
            string fileName = Path.Combine(this.Folder, name);
            File.WriteAllBytes(fileName, new byte[length]);
            return fileName;
        }

        // Runs a job of the window and closes each box or dialog it opens with answer, as its
        // button would; returns "caption: text" of each.
        protected static List<string> Run(Action job, DialogResult answer = DialogResult.OK, Action<Form> edit = null)
        {
            var boxes = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                    {
                        FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        boxes.Add(box.Text + ": " + (text == null ? string.Empty : text.GetValue(box)));
                        if (edit != null)
                        {
                            edit(box);
                        }
                        box.DialogResult = answer;
                    }
                };
                timer.Start();
                job();
            }
            return boxes;
        }
    }
}
