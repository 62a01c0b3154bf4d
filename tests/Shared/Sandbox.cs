using System;
using System.IO;
using Xunit;

// Tests share Mono's emulated registry and the working folder, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Test helpers: a temporary folder, and Mono's registry kept inside one.</summary>
    public static class Sandbox
    {
        static Sandbox()
        {
            // Mono reads MONO_REGISTRY_PATH once, at the first registry access of the process.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
        }

        public static void UseRegistry() { }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static object Call(Type type, object target, string method, params object[] args)
        {
            return type.GetMethod(method, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance).Invoke(target, args);
        }
    }
}
