/*
 * LogManager writes entries at or above the set level to Privevel.log in the log directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ValbeVia.Logging;
using Xunit;

namespace ValbeVia.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void WritesEntriesAtOrAboveTheLevel()
        {
            var manager = LogManager.Instance;
            Assert.Equal(Properties.Settings.Default.LogDirectory + "Privevel.log", manager.LogFileName);
            manager.LogLevel = (int)LogLevel.Info;
            string mark = Guid.NewGuid().ToString("N");
            LogManager.GetCurrentLogger().Debug("debug {0}", mark);
            LogManager.GetCurrentLogger().Info("info {0}|x", mark);

            string[] lines = new string[0];
            for (int i = 0; i < 50 && !lines.Any(l => l.Contains("info " + mark)); i++)
            {
                Thread.Sleep(100);
                using (var stream = new FileStream(manager.LogFileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
                    lines = new StreamReader(stream).ReadToEnd().Split('\n');
            }
            string line = lines.Single(l => l.Contains("info " + mark));
            string[] fields = line.TrimEnd('\r').Split('|');
            Assert.Equal(5, fields.Length);
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), fields[0]);
            Assert.Equal("INFO", fields[2]);
            Assert.Equal("info " + mark + "¦x", fields[4]);
            Assert.DoesNotContain(lines, l => l.Contains("debug " + mark));
        }
    }
}
