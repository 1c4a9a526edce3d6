using System;
using System.IO;

namespace GarvaRo.Tests
{
    // A temporary folder for a test's files, deleted after the test.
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
    }
}
