/*
 * Stand-in for the reader device: starts StandInReader on 127.0.0.1 with the tags of the file
 * named on the command line, on the port given second (5084 when none is), until Enter is pressed.
 */
using System;

namespace ReaderStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: ReaderStandIn <tag file> [port]");
                return;
            }
            int port = args.Length > 1 ? int.Parse(args[1]) : 5084;
            using (var reader = new StandInReader(StandInReader.LoadTags(args[0]), port))
            {
                Console.WriteLine($"Stand-in reader listening on 127.0.0.1:{reader.Port} with {reader.Tags.Count} tags. Press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
