using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace sharefolderwmi.Tests
{
    public class ProgramTests
    {
        readonly string sharesFile = Path.GetTempFileName();

        // Starts the built program as a user does, with this test's own shares file.
        (int exitCode, string output) Run(params string[] args)
        {
            var start = new ProcessStartInfo("mono", "sharefolderwmi.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["SHARES_FILE"] = sharesFile;
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        [Fact]
        public void NoArgumentsPrintsUsageAndExits555()
        {
            var (exitCode, output) = Run();
            Assert.Equal(-555 & 0xFF, exitCode);
            Assert.Contains("usage app.exe -ShareDirectory Directory SharedName Description", output);
        }

        [Fact]
        public void ShareDirectoryKeepsShareForEveryoneAndExistFindsItInAnyCase()
        {
            var folder = NewFolder();
            Assert.Equal(0, Run("-ShareDirectory", folder, "data", "Data share").exitCode);
            Assert.Equal($"data\t{folder}\tData share\t0\tEveryone:2032127", File.ReadAllText(sharesFile).Trim());
            Assert.Equal(0, Run("-Exist", "DATA").exitCode);
            Assert.Equal(1, Run("-Exist", "other").exitCode);
        }

        [Fact]
        public void UnShareDirectoryRemovesShare()
        {
            Run("-ShareDirectory", NewFolder(), "data", "Data share");
            Assert.Equal(0, Run("-UnShareDirectory", "data").exitCode);
            Assert.Equal(1, Run("-Exist", "data").exitCode);
        }

        [Fact]
        public void RecreateShareDirectoryReplacesShare()
        {
            var folder = NewFolder();
            Run("-ShareDirectory", NewFolder(), "data", "Old");
            Assert.Equal(0, Run("-RecreateShareDirectory", folder, "data", "New").exitCode);
            Assert.Equal($"data\t{folder}\tNew\t0\tEveryone:2032127", File.ReadAllText(sharesFile).Trim());
        }

        [Fact]
        public void ShareDirectoryOfMissingFolderExits24()
        {
            Assert.Equal(24, Run("-ShareDirectory", Path.Combine(NewFolder(), "missing"), "data", "Data share").exitCode);
            Assert.Equal(1, Run("-Exist", "data").exitCode);
        }
    }
}
