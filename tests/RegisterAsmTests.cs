/*
 * Checks that each kind of RegisterAsm.exe command line gives its own exit code, and that the
 * output reports the same code.
 */
using Xunit;

namespace KP.Tests
{
    public class RegisterAsmTests
    {
        [Theory]
        [InlineData("", 1)]
        [InlineData("regasm brak.dll", 2)]
        [InlineData("zarejestruj RegisterAsm.exe", 3)]
        // Mono nie ma rejestru COM: RegisterAssembly i UnregisterAssembly rzucają wyjątek
        [InlineData("regasm RegisterAsm.exe", 4)]
        [InlineData("unregasm RegisterAsm.exe", 4)]
        public void ExitCodeAndErrorLine(string arguments, int expected)
        {
            Assert.Equal(expected, Processes.Run("mono", "RegisterAsm.exe " + arguments, out string output));
            // The printed line error=N matches the exit code.
            Assert.Contains("error=" + expected, output);
        }
    }
}
