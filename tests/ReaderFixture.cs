/*
 * Test helpers: hosts the stand-in reader on a free loopback port with tags the test writes, and
 * waits for the callbacks and events the back ends raise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ReaderStandIn;
using Xunit;

namespace ValbeVia.Tests
{
    [CollectionDefinition("Reader", DisableParallelization = true)]
    public class ReaderCollection
    {
    }

    public static class Reader
    {
        public const string Pct100 = "504F57455243415354100001";
        public const string Pct200 = "504F57455243415354200001";
        public const string Other = "300833B2DDD9014000000001";

        public static StandInReader Start(params string[] lines)
        {
            return new StandInReader(StandInReader.ParseTags(lines), 0);
        }

        public static string Address(StandInReader reader)
        {
            return "127.0.0.1:" + reader.Port;
        }

        public static T Wait<T>(TaskCompletionSource<T> source, int ms = 10000)
        {
            Assert.True(source.Task.Wait(ms), "timed out waiting for " + typeof(T).Name);
            return source.Task.Result;
        }

        public static string Pct200Line(int words)
        {
            var line = new List<string> { Pct200 };
            for (int i = 0; i < words; i++)
                line.Add(i == 0 ? "00C8" : i == 79 ? "04D2" : "0000");
            return string.Join(" ", line);
        }
    }
}
