/*
 * Runs a program as a child process with optional extra environment variables and returns its exit
 * code, with stdout and stderr together as one string.
 */
using System.Diagnostics;

namespace KP.Tests
{
    internal static class Processes
    {
        // Uruchamia program jako osobny proces; environment to pary: nazwa zmiennej, wartość.
        public static int Run(string fileName, string arguments, out string output, params string[] environment)
        {
            var info = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Variables are taken in name/value pairs, and an unpaired last element is ignored.
            for (int i = 0; i + 1 < environment.Length; i += 2)
            {
                info.EnvironmentVariables[environment[i]] = environment[i + 1];
            }
            using (var process = Process.Start(info))
            {
                // Stderr is read asynchronously while stdout is read to the end. This way a full
                // buffer on either pipe cannot block the child while the other is being read.
                var error = process.StandardError.ReadToEndAsync();
                // The output is stdout followed by stderr.
                output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
