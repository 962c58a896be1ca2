using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static player: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>
    /// Starts each test on an empty scene with its own save folder.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string SaveDir = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            EngineHost.Configure(SaveDir);
        }

        protected static void Frames(int n)
        {
            for (int i = 0; i < n; i++) EngineHost.RunFrame();
        }

        public void Dispose()
        {
            Assert.Empty(EngineHost.Exceptions);
            EngineHost.Reset();
            if (Directory.Exists(SaveDir)) Directory.Delete(SaveDir, true);
        }
    }
}
