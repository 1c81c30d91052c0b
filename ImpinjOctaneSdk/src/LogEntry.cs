/*
 * A plain data holder for one log record: reader identity, timestamp, level, origin and message
 * text. Each is exposed as a read-write property with no validation.
 */
using System;

namespace Impinj.OctaneSdk
	{
	public class LogEntry
		{
		/// <summary>
		/// Typed as object, so any identity value can be stored, and nothing here interprets it.
		/// </summary>
		object readerIdentityField;
		public object ReaderIdentity
			{
			get { return readerIdentityField; }
			set { readerIdentityField = value; }
			}

		DateTime timestampField;
		public DateTime Timestamp
			{
			get { return timestampField; }
			set { timestampField = value; }
			}

		LogLevel levelField;
		public LogLevel Level
			{
			get { return levelField; }
			set { levelField = value; }
			}

		LogOrigin originField;
		public LogOrigin Origin
			{
			get { return originField; }
			set { originField = value; }
			}

		string messageField;
		public string Message
			{
			get { return messageField; }
			set { messageField = value; }
			}
		}
	}
