/*
 * Runs the example program twice as a child process through "dotnet run --no-build", sharing one
 * temporary data folder, and checks its console output. The first run must pair the boards and
 * report the board details, and the second must restore that pairing from the saved settings. Run
 * finds the repository root by walking up from the test output folder until it reaches
 * DradeTra.slnx.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DradeTra.Tests.Example
{
    public sealed class ExampleTests
    {
        /// <summary>
        /// Starts the example as the README does, twice over one data folder: the first start pairs the boards
        /// of the board stand-in, the second finds the saved pairing.
        /// </summary>
        [Fact]
        public void ExamplePairsBoardsAndRestoresThePairing()
        {
            // A fresh folder per test run keeps the first start from finding a pairing saved by an
            // earlier run.
            var data = Path.Combine(Path.GetTempPath(), "DradeTraExample-" + Guid.NewGuid().ToString("N"));

            var first = Run(data);
            Assert.Contains("[Left RalberelGlove] pairing RalberelGlove 1", first);
            Assert.Contains("[Left RalberelGlove] status Working", first);
            Assert.Contains("Serial number: SN-0001", first);
            Assert.Contains("Fw. version: 191", first);

            var second = Run(data);
            Assert.Contains("[Left RalberelGlove] paired again from the saved settings", second);
            Assert.Contains("[Right RalberelGlove] status Working", second);
            // The folder is removed only when all assertions passed, so a failing run leaves it
            // for inspection.
            Directory.Delete(data, true);
        }

        private static string Run(string data)
        {
            var root = AppContext.BaseDirectory;
            // Each step climbs one directory from the test binaries until the solution file is
            // found.
            while (!File.Exists(Path.Combine(root, "DradeTra.slnx")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            // With --no-build the example must already be built; the data folder is passed quoted
            // as its single argument.
            var start = new ProcessStartInfo("dotnet", $"run --project example/DradeTra.Example --no-build -- \"{data}\"")
            {
                WorkingDirectory = root,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read to the
                // end, so neither pipe can fill and stall the child.
                var errors = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                // The child is given at most 120 seconds to exit.
                Assert.True(process.WaitForExit(120000));
                // On a non-zero exit code the failure message carries both output streams.
                Assert.True(process.ExitCode == 0, output + errors.Result);
                return output;
            }
        }
    }
}
