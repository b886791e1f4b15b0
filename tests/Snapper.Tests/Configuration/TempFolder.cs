/*
 * Creates a uniquely named directory under the system temp path when constructed, and on Dispose
 * deletes it with all its contents. File only joins a name to that path and creates nothing.
 */
using System;
using System.IO;

namespace Snapper.Tests.Configuration
{
    /// <summary>
    /// A folder of its own under the system temp folder, deleted afterwards.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each instance gets its own
            // folder name.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "snapper-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose()
        {
            try
            {
                // An IOException during the recursive delete is swallowed, so a folder still in
                // use is left behind instead of failing the test.
                Directory.Delete(Path, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
