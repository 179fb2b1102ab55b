using System;
using System.IO;

namespace Zendarel.Tests.Storage
{
    /// <summary>A fresh folder under the temp path, deleted on Dispose.</summary>
    sealed class TempFolder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "zdl" + Guid.NewGuid().ToString("N"));

        public TempFolder() { Directory.CreateDirectory(Path); }

        public string File(string name) { return System.IO.Path.Combine(Path, name); }

        public void Dispose() { Directory.Delete(Path, true); }
    }
}
