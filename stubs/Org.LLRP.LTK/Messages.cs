/*
 * Stand-in for the LLRP toolkit (not the real library): the LLRP messages the code uses. Each goes
 * on the wire as an LLRP frame: the 10-byte header (version 1 and type, big-endian total length,
 * message ID) followed by the stand-in's own encoding of the message, its ToString() XML in UTF-8.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Org.LLRP.LTK.LLRPV1
{
    public abstract class Message
    {
        private static int _lastId;

        /// <summary>
        /// LLRP type numbers by message name; a reply carries the ID of its request.
        /// </summary>
        internal static readonly Dictionary<string, ushort> TypeNumbers = new Dictionary<string, ushort>
        {
            { "GET_READER_CAPABILITIES", 1 }, { "GET_READER_CONFIG", 2 }, { "SET_READER_CONFIG", 3 },
            { "CLOSE_CONNECTION_RESPONSE", 4 }, { "GET_READER_CAPABILITIES_RESPONSE", 11 },
            { "GET_READER_CONFIG_RESPONSE", 12 }, { "SET_READER_CONFIG_RESPONSE", 13 }, { "CLOSE_CONNECTION", 14 },
            { "ADD_ROSPEC", 20 }, { "DELETE_ROSPEC", 21 }, { "START_ROSPEC", 22 }, { "STOP_ROSPEC", 23 },
            { "ENABLE_ROSPEC", 24 }, { "DISABLE_ROSPEC", 25 }, { "GET_ROSPECS", 26 },
            { "ADD_ROSPEC_RESPONSE", 30 }, { "DELETE_ROSPEC_RESPONSE", 31 }, { "START_ROSPEC_RESPONSE", 32 },
            { "STOP_ROSPEC_RESPONSE", 33 }, { "ENABLE_ROSPEC_RESPONSE", 34 }, { "DISABLE_ROSPEC_RESPONSE", 35 },
            { "GET_ROSPECS_RESPONSE", 36 }, { "ADD_ACCESSSPEC", 40 }, { "DELETE_ACCESSSPEC", 41 },
            { "ENABLE_ACCESSSPEC", 42 }, { "DISABLE_ACCESSSPEC", 43 }, { "GET_ACCESSSPECS", 44 },
            { "ADD_ACCESSSPEC_RESPONSE", 50 }, { "DELETE_ACCESSSPEC_RESPONSE", 51 }, { "ENABLE_ACCESSSPEC_RESPONSE", 52 },
            { "DISABLE_ACCESSSPEC_RESPONSE", 53 }, { "GET_ACCESSSPECS_RESPONSE", 54 },
            { "RO_ACCESS_REPORT", 61 }, { "READER_EVENT_NOTIFICATION", 63 }, { "ERROR_MESSAGE", 100 },
        };

        protected Message()
        {
            MSG_ID = (uint)Interlocked.Increment(ref _lastId);
        }

        public uint MSG_ID { get; set; }

        internal string Name { get { return GetType().Name.Substring(4); } }

        public LLRPBitArray ToBitArray()
        {
            byte[] body = Encoding.UTF8.GetBytes(ToString());
            int length = body.Length + 10;
            ushort type;
            // A message class missing from this table goes out with type 0. In the toolkit, each
            // message class carries its own LLRP type number.
            TypeNumbers.TryGetValue(Name, out type);
            byte[] frame = new byte[length];
            frame[0] = (byte)(0x04 | (type >> 8));
            frame[1] = (byte)type;
            frame[2] = (byte)(length >> 24);
            frame[3] = (byte)(length >> 16);
            frame[4] = (byte)(length >> 8);
            frame[5] = (byte)length;
            frame[6] = (byte)(MSG_ID >> 24);
            frame[7] = (byte)(MSG_ID >> 16);
            frame[8] = (byte)(MSG_ID >> 8);
            frame[9] = (byte)MSG_ID;
            body.CopyTo(frame, 10);
            return LLRPBitArray.FromBytes(frame);
        }

        public override string ToString()
        {
            return LLRPXmlCodec.Encode(this, Name).ToString();
        }
    }

    public static class LLRPBinaryDecoder
    {
        /// <summary>
        /// Decodes one whole frame, header included, into its message object.
        /// </summary>
        public static void Decode(ref byte[] data, out Message msg)
        {
            // The type bits of the header are never read here, and the XML body alone decides
            // which message class comes back. The toolkit's binary decoder picks the class by the
            // header's type number.
            uint id = (uint)((data[6] << 24) | (data[7] << 16) | (data[8] << 8) | data[9]);
            int length = (data[2] << 24) | (data[3] << 16) | (data[4] << 8) | data[5];
            string xml = Encoding.UTF8.GetString(data, 10, length - 10);
            msg = LLRPXmlCodec.DecodeMessage(xml);
            msg.MSG_ID = id;
        }
    }

    /// <summary>
    /// Reads and writes whole LLRP frames on a stream, for the client and the stand-in reader.
    /// </summary>
    public static class LLRPFrame
    {
        public static Message Read(Stream stream)
        {
            byte[] header = ReadExactly(stream, 10);
            int length = (header[2] << 24) | (header[3] << 16) | (header[4] << 8) | header[5];
            byte[] frame = new byte[length];
            header.CopyTo(frame, 0);
            ReadExactly(stream, length - 10).CopyTo(frame, 10);
            Message msg;
            LLRPBinaryDecoder.Decode(ref frame, out msg);
            return msg;
        }

        /// <summary>
        /// Writes under a lock on the stream, so frames from several threads do not interleave.
        /// </summary>
        public static void Write(Stream stream, Message msg)
        {
            byte[] frame = Util.ConvertBitArrayToByteArray(msg.ToBitArray());
            lock (stream)
                stream.Write(frame, 0, frame.Length);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }
    }

    public delegate void delegateReaderEventNotification(MSG_READER_EVENT_NOTIFICATION msg);
    public delegate void delegateRoAccessReport(MSG_RO_ACCESS_REPORT msg);

    public class MSG_ERROR_MESSAGE : Message { public PARAM_LLRPStatus LLRPStatus; }

    public class MSG_GET_READER_CAPABILITIES : Message { }
    public class MSG_GET_READER_CAPABILITIES_RESPONSE : Message
    {
        public PARAM_LLRPStatus LLRPStatus;
        public PARAM_RegulatoryCapabilities RegulatoryCapabilities;
    }

    public class MSG_GET_READER_CONFIG : Message
    {
        public ushort AntennaID;
        public ENUM_GetReaderConfigRequestedData RequestedData;
        public ushort GPIPortNum;
    }
    public class MSG_GET_READER_CONFIG_RESPONSE : Message
    {
        public PARAM_LLRPStatus LLRPStatus;
        public PARAM_ReaderEventNotificationSpec ReaderEventNotificationSpec;
        public PARAM_AntennaConfiguration[] AntennaConfiguration;
        public PARAM_ROReportSpec ROReportSpec;
        public PARAM_AccessReportSpec AccessReportSpec;
        public PARAM_KeepaliveSpec KeepaliveSpec;
        public PARAM_EventsAndReports EventsAndReports;
    }

    public class MSG_SET_READER_CONFIG : Message
    {
        public bool ResetToFactoryDefault;
        public PARAM_ReaderEventNotificationSpec ReaderEventNotificationSpec;
        public PARAM_AntennaConfiguration[] AntennaConfiguration;
        public PARAM_ROReportSpec ROReportSpec;
        public PARAM_AccessReportSpec AccessReportSpec;
        public PARAM_KeepaliveSpec KeepaliveSpec;
        public PARAM_EventsAndReports EventsAndReports;
    }
    public class MSG_SET_READER_CONFIG_RESPONSE : Message { public PARAM_LLRPStatus LLRPStatus; }

    public class MSG_CLOSE_CONNECTION : Message { }
    public class MSG_CLOSE_CONNECTION_RESPONSE : Message { public PARAM_LLRPStatus LLRPStatus; }

    public class MSG_ADD_ROSPEC : Message { public PARAM_ROSpec ROSpec; }
    public class MSG_ADD_ROSPEC_RESPONSE : Message { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_DELETE_ROSPEC : Message { public uint ROSpecID; }
    public class MSG_DELETE_ROSPEC_RESPONSE : Message { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_START_ROSPEC : Message { public uint ROSpecID; }
    public class MSG_START_ROSPEC_RESPONSE : Message { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_STOP_ROSPEC : Message { public uint ROSpecID; }
    public class MSG_STOP_ROSPEC_RESPONSE : Message { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_ENABLE_ROSPEC : Message { public uint ROSpecID; }
    public class MSG_ENABLE_ROSPEC_RESPONSE : Message { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_DISABLE_ROSPEC : Message { public uint ROSpecID; }
    public class MSG_DISABLE_ROSPEC_RESPONSE : Message { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_GET_ROSPECS : Message { }
    public class MSG_GET_ROSPECS_RESPONSE : Message
    {
        public PARAM_LLRPStatus LLRPStatus;
        public PARAM_ROSpec[] ROSpec;
    }

    public class MSG_ADD_ACCESSSPEC : Message { public PARAM_AccessSpec AccessSpec; }
    public class MSG_ADD_ACCESSSPEC_RESPONSE : Message { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_DELETE_ACCESSSPEC : Message { public uint AccessSpecID; }
    public class MSG_DELETE_ACCESSSPEC_RESPONSE : Message { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_ENABLE_ACCESSSPEC : Message { public uint AccessSpecID; }
    public class MSG_ENABLE_ACCESSSPEC_RESPONSE : Message { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_DISABLE_ACCESSSPEC : Message { public uint AccessSpecID; }
    public class MSG_DISABLE_ACCESSSPEC_RESPONSE : Message { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_GET_ACCESSSPECS : Message { }
    public class MSG_GET_ACCESSSPECS_RESPONSE : Message
    {
        public PARAM_LLRPStatus LLRPStatus;
        public PARAM_AccessSpec[] AccessSpec;
    }

    public class MSG_RO_ACCESS_REPORT : Message { public PARAM_TagReportData[] TagReportData; }
    public class MSG_READER_EVENT_NOTIFICATION : Message { public PARAM_ReaderEventNotificationData ReaderEventNotificationData; }
}
