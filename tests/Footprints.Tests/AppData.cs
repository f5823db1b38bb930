using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Footprints.Tests
{
    /// <summary>
    /// Points the Personal folder, where the app keeps its caches, at a new folder for this run.
    /// </summary>
    static class AppData
    {
        [ModuleInitializer]
        internal static void Init()
        {
            var folder = Path.Combine(Path.GetTempPath(), "footprints-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", folder);
            Akavache.BlobCache.ApplicationName = "Footprints";
        }
    }
}
