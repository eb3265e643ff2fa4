/*
 * Each test gets its own temporary folder, since xUnit builds a new class instance per test. It
 * runs the built program under mono with the video path, that folder and a wait value, then checks
 * the files and the log left in the folder. A non-numeric wait still exits with 0 and renames the
 * video to .tmp. If a .tmp already exists, the rename fails and is logged.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace FenviVik.Tests
{
    /// <summary>
    /// Starts the built VideoThumb30.exe under mono, the way the calling app starts it, in a fresh folder.
    /// </summary>
    public class ProgramTests
    {
        private const string SetTimeError = " Set Time error:VideoThumb30.exe exit!!!";
        /// <summary>
        /// Climbs four levels from the test output folder to reach src, so the program must be
        /// built in Debug for net48 first.
        /// </summary>
        private static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src", "bin", "Debug", "net48", "VideoThumb30.exe"));
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        private int Run(string waitMs)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono") { WorkingDirectory = folder };
            // Fixes the child's locale so the run doesn't depend on the host's settings.
            start.Environment["LC_ALL"] = "C";
            foreach (string arg in new[] { Exe, Path.Combine(folder, "clip.mp4"), folder, "0", "1", waitMs, "0" })
                start.ArgumentList.Add(arg);
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private string Log()
        {
            return File.ReadAllText(Path.Combine(folder, "VideoThumb30.log"));
        }

        [Fact]
        public void BadWaitMsRenamesVideoToTmpAndLogsTimedLine()
        {
            byte[] video = { 0, 0, 0, 24, 102, 116, 121, 112 };
            File.WriteAllBytes(Path.Combine(folder, "clip.mp4"), video);
            // Moved back one second so a log time truncated to whole seconds still passes InRange.
            DateTime before = DateTime.Now.AddSeconds(-1);

            Assert.Equal(0, Run("abc"));

            Assert.False(File.Exists(Path.Combine(folder, "clip.mp4")));
            Assert.Equal(video, File.ReadAllBytes(Path.Combine(folder, "clip.tmp")));
            // Single also fails the test if the message appears twice.
            string line = Log().Split('\n').Single(l => l.EndsWith(SetTimeError));
            // Parses the text before the message as the time.
            DateTime time = DateTime.Parse(line.Substring(0, line.Length - SetTimeError.Length), CultureInfo.InvariantCulture);
            Assert.InRange(time, before, DateTime.Now);
        }

        [Fact]
        public void RenameOntoExistingTmpKeepsBothFilesAndLogsFailure()
        {
            File.WriteAllText(Path.Combine(folder, "clip.mp4"), "video");
            File.WriteAllText(Path.Combine(folder, "clip.tmp"), "older");

            Assert.Equal(0, Run("abc"));

            Assert.Equal("video", File.ReadAllText(Path.Combine(folder, "clip.mp4")));
            Assert.Equal("older", File.ReadAllText(Path.Combine(folder, "clip.tmp")));
            Assert.Contains("CMDChangeFilesExection failed", Log());
        }
    }
}
