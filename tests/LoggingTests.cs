/*
 * LogManager writes entries at or above the set level to Privevel.log in the log directory, and
 * keeps the entries it could not write until the file opens again.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ValbeVia.Logging;
using Xunit;

namespace ValbeVia.Tests
{
    /// <summary>
    /// Shares the "Reader" collection, so logging runs in turn with the reader tests and not
    /// alongside them.
    /// </summary>
    [Collection("Reader")]
    public class LoggingTests
    {
        /// <summary>
        /// Polls up to 50 times at 100 ms intervals, about 5 seconds in all. It opens with
        /// FileShare.ReadWrite so the logger can keep writing, and OpenOrCreate so a missing file
        /// does not throw. Splitting on '\n' leaves a trailing '\r' on each line, which callers
        /// trim.
        /// </summary>
        private static string[] WaitForLine(string path, string text)
        {
            string[] lines = new string[0];
            for (int i = 0; i < 50 && !lines.Any(l => l.Contains(text)); i++)
            {
                Thread.Sleep(100);
                using (var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
                    lines = new StreamReader(stream).ReadToEnd().Split('\n');
            }
            return lines;
        }

        [Fact]
        public void WritesEntriesAtOrAboveTheLevel()
        {
            var manager = LogManager.Instance;
            Assert.Equal(Properties.Settings.Default.LogDirectory + "Privevel.log", manager.LogFileName);
            // At level Info the Debug entry below is dropped.
            manager.LogLevel = (int)LogLevel.Info;
            string mark = Guid.NewGuid().ToString("N");
            LogManager.GetCurrentLogger().Debug("debug {0}", mark);
            // Braces in a message given without arguments are written as they stand, not treated
            // as a format.
            LogManager.GetCurrentLogger().Info("braces {" + mark + "}");
            // A '|' inside a message is written as '¦', so each line still splits into exactly 5
            // fields.
            LogManager.GetCurrentLogger().Info("info {0}|x", mark);

            string[] lines = WaitForLine(manager.LogFileName, "info " + mark);
            Assert.Contains(lines, l => l.EndsWith("|braces {" + mark + "}"));
            string line = lines.Single(l => l.Contains("info " + mark));
            string[] fields = line.TrimEnd('\r').Split('|');
            Assert.Equal(5, fields.Length);
            // The first field is the local date as yyyy-MM-dd.
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), fields[0]);
            Assert.Equal("INFO", fields[2]);
            Assert.Equal("info " + mark + "¦x", fields[4]);
            Assert.DoesNotContain(lines, l => l.Contains("debug " + mark));
        }

        [Fact]
        public void WritesHeldEntriesOnceTheLockedOrDeniedFileOpensAgain()
        {
            var manager = LogManager.Instance;
            var logger = LogManager.GetCurrentLogger();
            manager.LogLevel = (int)LogLevel.Info;
            string path = manager.LogFileName, mark = Guid.NewGuid().ToString("N");
            logger.Info("open " + mark);
            WaitForLine(path, "open " + mark);

            // An exclusive lock on the file keeps the logger from writing the "locked" entry for
            // as long as it is held.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                logger.Info("locked " + mark);
                Thread.Sleep(500);
            }
            File.Move(path, path + "." + mark);
            // Moving the file away and creating a directory at its path makes opening the log fail
            // for the "denied" entry.
            Directory.CreateDirectory(path);
            try
            {
                logger.Info("denied " + mark);
                Thread.Sleep(500);
            }
            finally
            {
                Directory.Delete(path);
                // Restoring the original file lets the held entries be written ahead of "after".
                File.Move(path + "." + mark, path);
            }
            logger.Info("after " + mark);

            var entries = WaitForLine(path, "after " + mark).Where(l => !l.StartsWith(">")).ToList();
            int locked = entries.FindIndex(l => l.Contains("locked " + mark)), denied = entries.FindIndex(l => l.Contains("denied " + mark));
            int after = entries.FindIndex(l => l.Contains("after " + mark));
            // The held entries must come out in the order they were logged, each within 20 lines
            // of the next.
            Assert.InRange(locked, 0, denied);
            Assert.InRange(denied - locked, 1, 20);
            Assert.InRange(after - denied, 1, 20);
        }
    }
}
