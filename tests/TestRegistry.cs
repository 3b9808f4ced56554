using System;
using Microsoft.Win32;

namespace KP.Tests
{
    // Rejestr Mono (HKLM) testów we własnym folderze, nigdy rejestr maszyny; procesy potomne dziedziczą ten folder.
    internal static class TestRegistry
    {
        static TestRegistry()
        {
            // Runs once before the first Key call, giving each test run a fresh, empty registry
            // folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Firebird.NewFolder());
        }

        public static RegistryKey Key(string name)
        {
            return Registry.LocalMachine.CreateSubKey(name);
        }
    }
}
