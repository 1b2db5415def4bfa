using System;
using System.IO;

namespace TransDAL.Tests
{
    /// <summary>
    /// Gives each test a folder of its own, removed after it
    /// </summary>
    public abstract class TempFolderTest : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "TransDAL" + Guid.NewGuid().ToString("N"));

        protected TempFolderTest()
        {
            Directory.CreateDirectory(Dir);
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
