using System;
using System.IO;
using Xunit;

// The registries and the exception trace are singletons: the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EType.Tests
{
    /// <summary>
    /// A temporary folder for one test, deleted after it
    /// </summary>
    public abstract class TestFolder : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "etype-test-" + Guid.NewGuid().ToString("N"));

        protected TestFolder()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
