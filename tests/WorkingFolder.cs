using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norrano.Tests
{
    /// <summary>
    /// Runs a test class in a fresh working folder (the SMI data file, language packs and logs are
    /// kept in the working folder) and returns to the former one afterwards.
    /// </summary>
    public class WorkingFolder : IDisposable
    {
        private readonly string m_previous = Directory.GetCurrentDirectory();

        public string Path { get; private set; }

        public WorkingFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "norrano-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Directory.SetCurrentDirectory(Path);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(m_previous);
            Directory.Delete(Path, true);
        }
    }
}
