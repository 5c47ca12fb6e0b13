/*
 * Tests that AppSettings.Load prefers a Settings subfolder file over one beside the program, skips
 * comment and malformed lines, keeps defaults for unparsable values, and falls back to New York
 * with no file. xUnit disposes each test's instance after it runs, so both files are deleted
 * before the next test.
 */
using System;
using System.IO;
using AstrologyScreensaver.Engine;
using Xunit;

namespace AstrologyScreensaver.Tests
{
    // Load reads beside the running program, so these files go into the test's own base directory.
    public class AppSettingsTests : IDisposable
    {
        static readonly string Dir       = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string InSubdir  = Path.Combine(Dir, "Settings", "settings.txt");
        static readonly string BesideExe = Path.Combine(Dir, "settings.txt");

        static void Write(string path, params string[] lines)
        {
            // The Settings subfolder may not exist yet, and WriteAllLines needs its directory.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllLines(path, lines);
        }

        public void Dispose()
        {
            File.Delete(InSubdir);
            File.Delete(BesideExe);
        }

        [Fact]
        public void Load_ReadsTheSettingsFolderFirst_SkippingComments()
        {
            Write(InSubdir, "# Observer's place", "", "no equals sign here",
                            "Latitude = 51.5 # home", "longitude=-0.1276");
            // This file holds different values, so reading 51.5 shows the subfolder won; the other
            // file also mixes key case and has a trailing "# home".
            Write(BesideExe, "latitude = 10", "longitude = 20");

            var s = AppSettings.Load();
            Assert.Equal(51.5, s.Latitude);
            Assert.Equal(-0.1276, s.Longitude);
        }

        [Fact]
        public void Load_FallsBackBesideTheProgram_AndKeepsDefaultsForBadValues()
        {
            // "north" fails to parse, so latitude keeps its default 40.7128 while longitude still
            // loads.
            Write(BesideExe, "latitude = north", "longitude = 2.35");

            var s = AppSettings.Load();
            Assert.Equal(40.7128, s.Latitude);
            Assert.Equal(2.35, s.Longitude);
        }

        [Fact]
        public void Load_GivesNewYork_WithoutAFile()
        {
            var s = AppSettings.Load();
            Assert.Equal(40.7128, s.Latitude);
            Assert.Equal(-74.0060, s.Longitude);
        }
    }
}
