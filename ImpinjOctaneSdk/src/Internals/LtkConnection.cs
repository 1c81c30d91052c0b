/*
 * Wraps one IPv4 TCP socket to an LLRP reader and moves whole LLRP frames over it. Connect must
 * succeed before SendMessage or ReceiveMessage, which otherwise return NotConnected. Close
 * releases the socket and lets a new Connect run. SendMessage encodes a message and writes it in
 * one send, while ReceiveMessage reads the fixed header, checks it, then reads the rest of the
 * frame and decodes it. Both receive steps use stubbornRecv, which loops until the requested bytes
 * arrive or a timeout, end of stream or socket error occurs. Failures come back as LtkConnResult
 * values instead of exceptions.
 */
using System;
using System.Net.Sockets;

using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Impinj.OctaneSdk.Internals
	{
	public class LtkConnection
		{
		Socket sock = null;

		public const int LLRP_HDR_SIZE = 10;
		public const int MAX_FRAME_SIZE = 131072;
		public const int LLRP1_TCP_PORT = 5084;

		public LtkConnResult Connect ( string hostName, int port )
			{
			if ( null != sock )
				{
				return LtkConnResult.AlreadyConnected;
				}

			// Port 0 selects the LLRP TCP port 5084.
			if ( 0 == port )
				{
				port = LLRP1_TCP_PORT;
				}

			sock = new Socket (
				AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp
				);
			try
				{
				sock.Connect ( hostName, port );
				}
			catch ( Exception )
				{
				// On failure the socket is closed and cleared, so a later Connect is not refused
				// as AlreadyConnected.
				sock.Close ( );
				sock = null;
				return LtkConnResult.Failed;
				}
			return LtkConnResult.Ok;
			}

		public LtkConnResult Close ( )
			{
			if ( null == sock )
				{
				return LtkConnResult.NotConnected;
				}
			sock.Close ( );
			sock = null;
			return LtkConnResult.Ok;
			}

		public LtkConnResult SendMessage ( Message msg )
			{
			if ( null == sock )
				{
				return LtkConnResult.NotConnected;
				}

			byte[ ] rawMsg = null;
			try
				{
				rawMsg = Util.ConvertBitArrayToByteArray ( msg.ToBitArray ( ) );
				}
			catch ( Exception )
				{
				return LtkConnResult.EncodeError;
				}
			try
				{
				int n = sock.Send ( rawMsg );
				if ( n != rawMsg.Length )
					{
					return LtkConnResult.IoError;
					}
				}
			catch ( Exception )
				{
				return LtkConnResult.IoError;
				}
			return LtkConnResult.Ok;
			}

		public LtkConnResult ReceiveMessage ( int maxMs, out Message msg )
			{
			msg = null;

			if ( null == sock )
				{
				return LtkConnResult.NotConnected;
				}

			byte[] hdr = new byte[ LLRP_HDR_SIZE ];
			LtkConnResult rc = stubbornRecv ( hdr, 0, LLRP_HDR_SIZE, maxMs );
			if ( LtkConnResult.Ok != rc )
				{
				return rc;
				}

			// Example header bytes 0x04 0x3D give typeAndVersion 1085, msgType 1085 & 1023 = 61
			// and version (1085 >> 10) & 7 = 1. Bytes 2 to 5 form a big-endian length that
			// includes the 10 header bytes.
			int typeAndVersion	= ( hdr[ 0 ] << 8 ) + hdr[ 1 ];
			int msgType		= typeAndVersion & ( ( 1 << 10 ) - 1 );
			int version		= ( typeAndVersion >> 10 ) & ( ( 1 << 3 ) - 1 );
			int msgLength		= hdr[ 2 ] << 24;
			msgLength	+= hdr[ 3 ] << 16;
			msgLength	+= hdr[ 4 ] << 8;
			msgLength	+= hdr[ 5 ];

			if ( 1 != version || msgLength < LLRP_HDR_SIZE || MAX_FRAME_SIZE < msgLength )
				{
				return LtkConnResult.RecvFramingError;
				}

			byte[] rawMsg = new byte[ msgLength ];
			Array.Copy ( hdr, rawMsg, LLRP_HDR_SIZE );
			if ( msgLength > LLRP_HDR_SIZE )
				{
				int remaining = msgLength - LLRP_HDR_SIZE;
				rc = stubbornRecv ( rawMsg, LLRP_HDR_SIZE, remaining, maxMs );
				if ( LtkConnResult.Ok != rc )
					{
					return rc;
					}
				}

			try
				{
				LLRPBinaryDecoder.Decode ( ref rawMsg, out msg );
				}
			catch ( Exception )
				{
				return LtkConnResult.DecodeError;
				}
			return LtkConnResult.Ok;
			}

		LtkConnResult stubbornRecv (
			byte[ ] buf, int offset, int count, int maxMs )
			{
			// A negative maxMs makes Poll wait without limit. The timeout applies to each Poll
			// separately, so several partial reads together can take longer than maxMs.
			int recvMaxUs;
			if ( maxMs < 0 )
				{
				recvMaxUs = -1;
				}
			else
				{
				recvMaxUs = maxMs * 1000;
				}

			try
				{
				while ( count > 0 )
					{
					if ( ! sock.Poll ( recvMaxUs, SelectMode.SelectRead ) )
						{
						return LtkConnResult.TimedOut;
						}
					int	n = sock.Receive (
						buf, offset, count, SocketFlags.None
						);
					if ( 0 == n )
						{
						return LtkConnResult.RecvEof;
						}
					offset += n;
					count -= n;
					}
				}
			catch ( Exception )
				{
				return LtkConnResult.IoError;
				}
			return LtkConnResult.Ok;
			}
		}
	}
