/*
 * Runs request/response exchanges with an LLRP reader over one connection, plus connect, attach
 * and disconnect. Each public Transact_* wrapper builds or forwards a typed message to Transact,
 * TransactNoResponse or the report paths, and all of these serialize on transactionLock.
 * sendMessage stamps an ID and sends. The receive helpers pull from a queue filled by
 * responseInput and woken by responseEvent. Transact matches replies by expected response type and
 * by MSG_ID, then checks the LLRPStatus field. initializeTransactLayer must have filled the static
 * response table before Transact is called, and attach must start the threads before its first
 * request.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;
using Org.LLRP.LTK.LLRPV1.Impinj;
namespace Impinj.OctaneSdk.Internals
{
	public partial class LtkProxy
	{
		/// <summary>
		/// Builds the static map from each command message type to the response type Transact waits
		/// for; it is built only while the table is still null, so later calls reuse the same
		/// dictionary.
		/// </summary>
		private void initializeTransactLayer()
		{
			if (null == responseTypeTable)
			{
				Dictionary<Type, Type> dictionary = new Dictionary<Type, Type>();
				dictionary.Add(typeof(MSG_ADD_ACCESSSPEC), typeof(MSG_ADD_ACCESSSPEC_RESPONSE));
				dictionary.Add(typeof(MSG_ADD_ROSPEC), typeof(MSG_ADD_ROSPEC_RESPONSE));
				dictionary.Add(typeof(MSG_CLOSE_CONNECTION), typeof(MSG_CLOSE_CONNECTION_RESPONSE));
				dictionary.Add(typeof(MSG_DELETE_ACCESSSPEC), typeof(MSG_DELETE_ACCESSSPEC_RESPONSE));
				dictionary.Add(typeof(MSG_DELETE_ROSPEC), typeof(MSG_DELETE_ROSPEC_RESPONSE));
				dictionary.Add(typeof(MSG_DISABLE_ACCESSSPEC), typeof(MSG_DISABLE_ACCESSSPEC_RESPONSE));
				dictionary.Add(typeof(MSG_DISABLE_ROSPEC), typeof(MSG_DISABLE_ROSPEC_RESPONSE));
				dictionary.Add(typeof(MSG_ENABLE_ACCESSSPEC), typeof(MSG_ENABLE_ACCESSSPEC_RESPONSE));
				dictionary.Add(typeof(MSG_ENABLE_ROSPEC), typeof(MSG_ENABLE_ROSPEC_RESPONSE));
				dictionary.Add(typeof(MSG_GET_ACCESSSPECS), typeof(MSG_GET_ACCESSSPECS_RESPONSE));
				dictionary.Add(typeof(MSG_GET_READER_CAPABILITIES), typeof(MSG_GET_READER_CAPABILITIES_RESPONSE));
				dictionary.Add(typeof(MSG_GET_READER_CONFIG), typeof(MSG_GET_READER_CONFIG_RESPONSE));
				dictionary.Add(typeof(MSG_GET_ROSPECS), typeof(MSG_GET_ROSPECS_RESPONSE));
				dictionary.Add(typeof(MSG_IMPINJ_ENABLE_EXTENSIONS), typeof(MSG_IMPINJ_ENABLE_EXTENSIONS_RESPONSE));
				dictionary.Add(typeof(MSG_SET_READER_CONFIG), typeof(MSG_SET_READER_CONFIG_RESPONSE));
				dictionary.Add(typeof(MSG_START_ROSPEC), typeof(MSG_START_ROSPEC_RESPONSE));
				dictionary.Add(typeof(MSG_STOP_ROSPEC), typeof(MSG_STOP_ROSPEC_RESPONSE));
				LtkProxy.responseTypeTable = dictionary;
			}
		}
		/// <summary>
		/// Closes the wait handle used by receiveMessage; no wait may be pending or started after
		/// this.
		/// </summary>
		private void responseDispose()
		{
			this.responseEvent.Close();
		}
		/// <summary>
		/// The extension request carries no fields, so a fresh message is sent and the reply is
		/// checked only for its LLRPStatus.
		/// </summary>
		public Result Transact_IMPINJ_ENABLE_EXTENSIONS(string whence)
		{
			string whoami = "IMPINJ_ENABLE_EXTENSIONS";
			MSG_IMPINJ_ENABLE_EXTENSIONS sendMsg = new MSG_IMPINJ_ENABLE_EXTENSIONS();
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			return result;
		}
		/// <summary>
		/// This command has no entry in the response table and no reply is awaited; success means
		/// only that the send succeeded.
		/// </summary>
		public Result Transact_ENABLE_EVENTS_AND_REPORTS(string whence)
		{
			string whoami = "ENABLE_EVENTS_AND_REPORTS";
			MSG_ENABLE_EVENTS_AND_REPORTS sendMsg = new MSG_ENABLE_EVENTS_AND_REPORTS();
			return this.TransactNoResponse(whoami, whence, sendMsg);
		}
		/// <summary>
		/// The out message is the reply cast to the expected type; it is null whenever Transact
		/// returns a failure, because Transact clears it.
		/// </summary>
		public Result Transact_GET_READER_CAPABILITIES(string whence, MSG_GET_READER_CAPABILITIES sendMsg, out MSG_GET_READER_CAPABILITIES_RESPONSE responseMsg)
		{
			string whoami = "GET_READER_CAPABILITIES";
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			responseMsg = (message as MSG_GET_READER_CAPABILITIES_RESPONSE);
			return result;
		}
		public Result Transact_GET_READER_CONFIG(string whence, MSG_GET_READER_CONFIG sendMsg, out MSG_GET_READER_CONFIG_RESPONSE responseMsg)
		{
			string whoami = "GET_READER_CONFIG";
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			responseMsg = (message as MSG_GET_READER_CONFIG_RESPONSE);
			return result;
		}
		public Result Transact_SET_READER_CONFIG(string whence, MSG_SET_READER_CONFIG sendMsg)
		{
			string whoami = "SET_READER_CONFIG";
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			return result;
		}
		public Result Transact_ADD_ROSPEC(string whence, MSG_ADD_ROSPEC sendMsg)
		{
			string whoami = "ADD_ROSPEC";
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			return result;
		}
		public Result Transact_DELETE_ROSPEC(string whence, MSG_DELETE_ROSPEC sendMsg)
		{
			string whoami = "DELETE_ROSPEC";
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			return result;
		}
		public Result Transact_GET_ROSPECS(string whence, MSG_GET_ROSPECS sendMsg, out MSG_GET_ROSPECS_RESPONSE responseMsg)
		{
			string whoami = "GET_ROSPECS";
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			responseMsg = (message as MSG_GET_ROSPECS_RESPONSE);
			return result;
		}
		public Result Transact_ENABLE_ROSPEC(string whence, MSG_ENABLE_ROSPEC sendMsg)
		{
			string whoami = "ENABLE_ROSPEC";
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			return result;
		}
		public Result Transact_DISABLE_ROSPEC(string whence, MSG_DISABLE_ROSPEC sendMsg)
		{
			string whoami = "DISABLE_ROSPEC";
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			return result;
		}
		public Result Transact_START_ROSPEC(string whence, MSG_START_ROSPEC sendMsg)
		{
			string whoami = "START_ROSPEC";
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			return result;
		}
		public Result Transact_STOP_ROSPEC(string whence, MSG_STOP_ROSPEC sendMsg)
		{
			string whoami = "STOP_ROSPEC";
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			return result;
		}
		public Result Transact_ADD_ACCESSSPEC(string whence, MSG_ADD_ACCESSSPEC sendMsg)
		{
			string whoami = "ADD_ACCESSSPEC";
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			return result;
		}
		public Result Transact_DELETE_ACCESSSPEC(string whence, MSG_DELETE_ACCESSSPEC sendMsg)
		{
			string whoami = "DELETE_ACCESSSPEC";
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			return result;
		}
		public Result Transact_ENABLE_ACCESSSPEC(string whence, MSG_ENABLE_ACCESSSPEC sendMsg)
		{
			string whoami = "ENABLE_ACCESSSPEC";
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			return result;
		}
		public Result Transact_DISABLE_ACCESSSPEC(string whence, MSG_DISABLE_ACCESSSPEC sendMsg)
		{
			string whoami = "DISABLE_ACCESSSPEC";
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			return result;
		}
		public Result Transact_CLOSE_CONNECTION(string whence)
		{
			string whoami = "CLOSE_CONNECTION";
			MSG_CLOSE_CONNECTION sendMsg = new MSG_CLOSE_CONNECTION();
			Message message = null;
			Result result = this.Transact(whoami, whence, sendMsg, out message);
			return result;
		}
		/// <summary>
		/// Requests a report and waits up to 8000 ms for an RO_ACCESS_REPORT instead of a typed
		/// response; GET_REPORT is not in the response table and no LLRPStatus check applies.
		/// </summary>
		public Result Transact_GET_REPORT(string whence, out MSG_RO_ACCESS_REPORT responseMsg)
		{
			string whoami = "GET_REPORT";
			MSG_GET_REPORT getReport = new MSG_GET_REPORT();
			Type reportType = typeof(MSG_RO_ACCESS_REPORT);
			int timeoutInMs = 8000;
			Message message = null;
			responseMsg = null;
			this.logTraceEntry(whoami, whence);
			Result result;
			lock (this.transactionLock)
			{
				// The diversion flag is raised and lowered while the transaction lock is held, so
				// no other transaction runs while it is set, and it is cleared again whatever
				// result the send or wait returns.
				this.divertReportsToResponseQueue = true;
				result = this.sendMessage(getReport);
				if (Result.Success == result)
				{
					result = this.receiveMessageOfType(reportType, timeoutInMs, out message);
				}
				if (Result.Success == result)
				{
					// receiveMessageOfType returns success only for an exact MSG_RO_ACCESS_REPORT
					// match, so this cast yields the report.
					responseMsg = (message as MSG_RO_ACCESS_REPORT);
				}
				this.divertReportsToResponseQueue = false;
			}
			this.logTraceLeave(whoami, whence, result);
			return result;
		}
		/// <summary>
		/// Sends a command with the normal matched-response check, then waits up to the caller's
		/// timeout for a following RO_ACCESS_REPORT, all under one hold of the transaction lock.
		/// </summary>
		public Result Transact_ExecuteSequence(string whence, int timeoutInMs, Message sendMsg, out MSG_RO_ACCESS_REPORT roAccessReport)
		{
			string whoami = "ExecuteSequence";
			Message message = null;
			roAccessReport = null;
			Result result;
			// The nested lock taken inside Transact is on the same object and the same thread, and
			// C# monitors are re-entrant, so it does not block here.
			lock (this.transactionLock)
			{
				this.divertReportsToResponseQueue = true;
				result = this.Transact(whoami, whence, sendMsg, out message);
				if (Result.Success == result)
				{
					result = this.receiveMessageOfType(typeof(MSG_RO_ACCESS_REPORT), timeoutInMs, out message);
					// On a failed wait the message stays null, and the failing result is returned
					// with no report.
					if (null != message)
					{
						roAccessReport = (message as MSG_RO_ACCESS_REPORT);
						if (null == roAccessReport)
						{
							result = Result.Error;
						}
					}
				}
				this.divertReportsToResponseQueue = false;
			}
			return result;
		}
		/// <summary>
		/// Gets its result in three stages: send, wait for a reply whose type and MSG_ID both
		/// match, then check the reply's LLRPStatus. Any failure returns null in responseMsg.
		/// </summary>
		public Result Transact(string whoami, string whence, Message sendMsg, out Message responseMsg)
		{
			Result result = Result.Success;
			int timeoutInMs = 8000;
			responseMsg = null;
			Type responseType = null;
			this.logTraceEntry(whoami, whence);
			Type commandType = sendMsg.GetType();
			// A command with no table entry is still sent; the wait below then accepts any message
			// type and relies on MSG_ID alone.
			if (LtkProxy.responseTypeTable.ContainsKey(commandType))
			{
				responseType = LtkProxy.responseTypeTable[commandType];
			}
			else
			{
				this.Log(LogLevel.Error, LogOrigin.Internal, "Command type {0} has no associated response type", new object[]
				{
					commandType
				});
			}
			lock (this.transactionLock)
			{
				Message message;
				result = this.sendMessage(sendMsg);
				if (Result.Success == result)
				{
					// Replies of the right type but with another MSG_ID are logged and dropped,
					// and each retry waits a fresh timeout. For example, one stale reply arriving
					// after 7 s allows the total wait to approach 15 s.
					while (true)
					{
						if (null != responseType)
						{
							result = this.receiveMessageOfType(responseType, timeoutInMs, out message);
						}
						else
						{
							result = this.receiveMessage(timeoutInMs, out message);
						}
						if (Result.Success != result)
						{
							break;
						}
						// Matching on MSG_ID ties the reply to this request. sendMessage has
						// already set the ID before this comparison runs, so the assigned value is
						// the one compared.
						if (message.MSG_ID == sendMsg.MSG_ID)
						{
							result = Result.Success;
							responseMsg = message;
							break;
						}
						this.Log(LogLevel.Warning, LogOrigin.Internal, "Unexpected response {0} msg#{1} for msg#{2}, retrying", new object[]
						{
							message.GetType(),
							message.MSG_ID,
							sendMsg.MSG_ID
						});
					}
					if (Result.Success == result)
					{
						result = this.checkLLRPStatus(responseMsg);
					}
				}
			}
			// Clearing here covers both failed receives and an unsuccessful LLRPStatus, so callers
			// never see a reply alongside a failure.
			if (Result.Success != result)
			{
				responseMsg = null;
			}
			this.logTraceLeave(whoami, whence, result);
			return result;
		}
		public Result TransactNoResponse(string whoami, string whence, Message sendMsg)
		{
			this.logTraceEntry(whoami, whence);
			Result result;
			lock (this.transactionLock)
			{
				result = this.sendMessage(sendMsg);
			}
			this.logTraceLeave(whoami, whence, result);
			return result;
		}
		/// <summary>
		/// Assigns an ID only when the caller left it at zero, taking the counter value and then
		/// advancing it. If nextMessageId is 7, the message gets 7 and the counter becomes 8. A
		/// non-zero caller ID is kept unchanged.
		/// </summary>
		private Result sendMessage(Message sendMsg)
		{
			Result result = Result.Success;
			if (0u == sendMsg.MSG_ID)
			{
				sendMsg.MSG_ID = this.nextMessageId++;
			}
			this.Log(LogLevel.Debug, LogOrigin.Internal, "Sending type={0} id={1}", new object[]
			{
				sendMsg.GetType(),
				sendMsg.MSG_ID
			});
			this.Log(LogLevel.Trace, LogOrigin.Internal, "Send LTKXML {0}", new object[]
			{
				sendMsg.ToString()
			});
			// Any LtkConnResult other than Ok counts as a failed send and is reported as
			// SendMessageFailed.
			bool sent = LtkConnResult.Ok == this.readerConn.SendMessage(sendMsg);
			if (!sent)
			{
				result = Result.SendMessageFailed;
				this.Log(LogLevel.Error, LogOrigin.Trace, "Send failed: {0}", new object[]
				{
					sendMsg.GetType()
				});
			}
			return result;
		}
		/// <summary>
		/// Keeps pulling queued messages until one of exactly messageType arrives. Other types are
		/// logged and discarded, except MSG_ERROR_MESSAGE, which ends the wait with
		/// ReceivedErrorMessage.
		/// </summary>
		private Result receiveMessageOfType(Type messageType, int timeoutInMs, out Message message)
		{
			message = null;
			while (true)
			{
				Message inMsg;
				Result result = this.receiveMessage(timeoutInMs, out inMsg);
				// The switch only chooses the log text; the result itself is passed back unchanged
				// just below.
				switch (result)
				{
				case Result.Success:
					break;
				case Result.LostConnection:
					this.Log(LogLevel.Error, LogOrigin.Internal, "Lost connection while awaiting message {0}", new object[]
					{
						messageType
					});
					break;
				case Result.Timeout:
					this.Log(LogLevel.Error, LogOrigin.Internal, "Timeout while awaiting message {0}", new object[]
					{
						messageType
					});
					break;
				default:
					this.Log(LogLevel.Error, LogOrigin.Internal, "Unexpected error while awaiting message {0}", new object[]
					{
						messageType
					});
					break;
				}
				if (Result.Success != result)
				{
					return result;
				}
				this.Log(LogLevel.Trace, LogOrigin.Internal, "Receive LTKXML {0}", new object[]
				{
					inMsg.ToString()
				});
				Type inType = inMsg.GetType();
				// The type comparison is exact, so a subclass of the awaited type does not match
				// and is discarded as unexpected.
				if (inType == messageType)
				{
					message = inMsg;
					return Result.Success;
				}
				if (inType == typeof(MSG_ERROR_MESSAGE))
				{
					this.Log(LogLevel.Error, LogOrigin.Internal, "{0} message received while waiting for message {1}", new object[]
					{
						inType,
						messageType
					});
					return Result.ReceivedErrorMessage;
				}
				this.Log(LogLevel.Warning, LogOrigin.Internal, "Unexpected message {0} while waiting for message {1}, retrying", new object[]
				{
					inType,
					messageType
				});
			}
		}
		/// <summary>
		/// The first pass checks the queue without waiting, so an already queued message returns at
		/// once. Later passes wait up to timeoutInMs on responseEvent before checking again.
		/// </summary>
		private Result receiveMessage(int timeoutInMs, out Message inMsg)
		{
			Result result = Result.Success;
			bool firstPass = true;
			while (true)
			{
				bool signalled = false;
				inMsg = null;
				if (!firstPass)
				{
					signalled = this.responseEvent.WaitOne(timeoutInMs);
				}
				// The queue is read under its own lock, which responseInput also takes when it
				// adds a message.
				lock (this.responseQueue)
				{
					if (this.responseQueue.Count > 0)
					{
						inMsg = this.responseQueue.Dequeue();
					}
				}
				// A queued message takes priority over the lost-connection flag, so replies that
				// arrived before the loss are still delivered.
				if (null != inMsg)
				{
					this.Log(LogLevel.Verbose, LogOrigin.Internal, "Received {0}", new object[]
					{
						inMsg.GetType()
					});
					result = Result.Success;
					break;
				}
				if (this.lostConnection)
				{
					result = Result.LostConnection;
					break;
				}
				// Timeout is reported only when a real wait expired without a signal. A signal
				// that finds the queue empty, such as one from responseWakeup, just loops and
				// waits again with a full timeout.
				if (!firstPass && !signalled)
				{
					result = Result.Timeout;
					break;
				}
				firstPass = false;
			}
			return result;
		}
		/// <summary>
		/// Reads the public LLRPStatus field by reflection, so it works on any response type that
		/// declares it. A missing field, a read fault or a null value gives
		/// ResponseStatusMalformed; any code other than M_Success gives ResponseStatusUnsuccessful.
		/// </summary>
		private Result checkLLRPStatus(Message responseMsg)
		{
			Type type = responseMsg.GetType();
			System.Reflection.FieldInfo field = type.GetField("LLRPStatus");
			if (null == field)
			{
				this.Log(LogLevel.Error, LogOrigin.Internal, "{0} does not have a LLRPStatus field", new object[]
				{
					type
				});
				return Result.ResponseStatusMalformed;
			}
			PARAM_LLRPStatus llrpStatus = null;
			try
			{
				llrpStatus = (field.GetValue(responseMsg) as PARAM_LLRPStatus);
			}
			catch
			{
				this.Log(LogLevel.Error, LogOrigin.Internal, "{0} LLRPStatus fault", new object[]
				{
					type
				});
				return Result.ResponseStatusMalformed;
			}
			if (null == llrpStatus)
			{
				this.Log(LogLevel.Error, LogOrigin.Internal, "{0} LLRPStatus is missing", new object[]
				{
					type
				});
				return Result.ResponseStatusMalformed;
			}
			if (llrpStatus.StatusCode != ENUM_StatusCode.M_Success)
			{
				this.Log(LogLevel.Error, LogOrigin.TraceDeeper, "{0} LLRPStatus {1}", new object[]
				{
					type,
					llrpStatus.StatusCode
				});
				return Result.ResponseStatusUnsuccessful;
			}
			this.Log(LogLevel.Debug, LogOrigin.TraceDeeper, "{0} LLRPStatus good", new object[]
			{
				type,
				llrpStatus.StatusCode
			});
			return Result.Success;
		}
		/// <summary>
		/// Enqueue and signal happen under the queue lock, so a waiter that wakes on the event
		/// finds the message already queued.
		/// </summary>
		private void responseInput(Message msg)
		{
			lock (this.responseQueue)
			{
				this.responseQueue.Enqueue(msg);
				this.responseEvent.Set();
			}
		}
		/// <summary>
		/// Signals without enqueuing, so a blocked receiveMessage re-checks the queue and the
		/// lostConnection flag.
		/// </summary>
		private void responseWakeup()
		{
			this.responseEvent.Set();
		}
		/// <summary>
		/// Start and stop both target ROSpec ID 101, and each fails early with the checkConnected
		/// result when not connected.
		/// </summary>
		private Result startScanning()
		{
			string whence = "Start";
			Result result = this.checkConnected(whence);
			if (Result.Success != result)
			{
				return result;
			}
			MSG_START_ROSPEC startRoSpec = new MSG_START_ROSPEC();
			startRoSpec.ROSpecID = 101u;
			result = this.Transact_START_ROSPEC(whence, startRoSpec);
			return result;
		}
		private Result stopScanning()
		{
			string whence = "Stop";
			Result result = this.checkConnected(whence);
			if (Result.Success != result)
			{
				return result;
			}
			MSG_STOP_ROSPEC stopRoSpec = new MSG_STOP_ROSPEC();
			stopRoSpec.ROSpecID = 101u;
			result = this.Transact_STOP_ROSPEC(whence, stopRoSpec);
			return result;
		}
		/// <summary>
		/// A status refresh follows only when the enable-events send succeeded; its outcome does
		/// not change the returned result.
		/// </summary>
		private Result resumeEventsAndReports()
		{
			string whence = "ResumeEventsAndReports";
			Result result = this.checkConnected(whence);
			if (Result.Success != result)
			{
				return result;
			}
			result = this.Transact_ENABLE_EVENTS_AND_REPORTS(whence);
			if (Result.Success == result)
			{
				this.refreshStatus(whence, StatusRefresh.Everything);
			}
			return result;
		}
		/// <summary>
		/// An existing readerConn rejects the call with AlreadyConnected and reports the current
		/// state. Otherwise a new connection is opened and attached, and any failure in either step
		/// is cleaned up by detachAndClose.
		/// </summary>
		private Result connect(string readerName, int port, out ApplicationConnectionState connectionState)
		{
			string whence = "Connect";
			Result result = Result.Success;
			if (null != this.readerConn)
			{
				this.Log(LogLevel.Error, LogOrigin.ApiInput, "Connect: Already connected to a reader", new object[0]);
				connectionState = this.Status.Connection;
				return Result.AlreadyConnected;
			}
			this.Log(LogLevel.Info, LogOrigin.Internal, "Connect: OctaneSdk version {0}", new object[]
			{
				"1.0.0.240"
			});
			this.readerConn = new LtkConnection();
			bool connected = LtkConnResult.Ok == this.readerConn.Connect(readerName, port);
			if (!connected)
			{
				result = Result.ReaderNotOnNetwork;
			}
			if (Result.Success == result)
			{
				result = this.attach(whence);
			}
			if (Result.Success != result)
			{
				this.detachAndClose();
			}
			// This runs for success and failure alike, so the connection state reported through
			// the out value reflects this attempt.
			this.adjustConnectionState(whence, readerName, result);
			connectionState = this.Status.Connection;
			return result;
		}
		/// <summary>
		/// CLOSE_CONNECTION is sent only while the state is Connected, and its result is ignored;
		/// local teardown and the NotConnected state follow in every case where a connection object
		/// existed.
		/// </summary>
		private Result disconnect()
		{
			string whence = "Disconnect";
			if (null == this.readerConn)
			{
				this.Log(LogLevel.Error, LogOrigin.ApiInput, "{0}: Not connected to a reader", new object[]
				{
					whence
				});
				return Result.NotConnected;
			}
			if (ApplicationConnectionState.Connected == this.Status.Connection)
			{
				this.Transact_CLOSE_CONNECTION(whence);
			}
			this.detachAndClose();
			this.Status.Connection = ApplicationConnectionState.NotConnected;
			this.Log(LogLevel.Info, LogOrigin.Internal, "{0}: now disconnected", new object[]
			{
				whence
			});
			return Result.Success;
		}
		/// <summary>
		/// The flags and the cached FeatureSet and Settings are reset first, so a failed attach
		/// leaves no data from an earlier session. The steps then run in order and stop at the
		/// first failure: connection check, threads, extensions, capabilities, config, ROSpecs.
		/// Decoding happens last.
		/// </summary>
		private Result attach(string whence)
		{
			this.lostConnection = false;
			this.disconnectInProgress = false;
			this.FeatureSet = null;
			this.Settings = null;
			Result result = this.checkConnectionStatus();
			if (Result.Success != result)
			{
				return result;
			}
			// The threads are started before the first request below is sent.
			result = this.startThreads(whence);
			if (Result.Success != result)
			{
				return result;
			}
			result = this.Transact_IMPINJ_ENABLE_EXTENSIONS(whence);
			if (Result.Success != result)
			{
				return result;
			}
			MSG_GET_READER_CAPABILITIES_RESPONSE readerCaps = null;
			MSG_GET_READER_CONFIG_RESPONSE readerConfig = null;
			MSG_GET_ROSPECS_RESPONSE rospecs = null;
			result = this.getReaderCapabilities(whence, out readerCaps);
			if (Result.Success != result)
			{
				return result;
			}
			result = this.getReaderConfig(whence, ENUM_GetReaderConfigRequestedData.All, out readerConfig);
			if (Result.Success != result)
			{
				return result;
			}
			result = this.getRoSpecs(whence, out rospecs);
			if (Result.Success != result)
			{
				return result;
			}
			ErrorMessageReceiver errMsgReceiver = this.makeErrorMessageReceiver();
			if (Result.Success == result)
			{
				this.FeatureSet = FeatureSetDecoder.Decode(readerCaps, readerConfig, errMsgReceiver);
				if (null == this.FeatureSet)
				{
					result = Result.FailedPrepareFeatureSet;
				}
			}
			if (Result.Success == result)
			{
				result = StatusDecoder.InitializeFromFeatureSet(this.Status, this.FeatureSet, errMsgReceiver);
			}
			if (Result.Success == result)
			{
				// With no ROSpecs on the reader, the status is set to cleared settings. With
				// ROSpecs that SettingsDecoder cannot turn into Settings, the status is marked
				// ForeignSettings and the attach still succeeds.
				if (null != rospecs.ROSpec && 0 != rospecs.ROSpec.Length)
				{
					this.Settings = SettingsDecoder.Decode(rospecs, readerConfig, this.FeatureSet, errMsgReceiver);
					if (null == this.Settings)
					{
						this.Status.Operational = OperationalState.ForeignSettings;
					}
					else
					{
						StatusDecoder.ApplySettings(this.Status, this.Settings);
					}
				}
				else
				{
					StatusDecoder.ApplyClearSettings(this.Status);
				}
			}
			// The config and ROSpec replies are applied to Status last, after the feature set and
			// settings have shaped it.
			if (Result.Success == result)
			{
				StatusDecoder.DecodeInboundMessage(this.Status, readerConfig, errMsgReceiver);
				StatusDecoder.DecodeInboundMessage(this.Status, rospecs, errMsgReceiver);
			}
			return result;
		}
		/// <summary>
		/// Starts the receiver thread, then the callback thread, and returns the first failure; if
		/// the receiver fails, the callback thread is not started.
		/// </summary>
		private Result startThreads(string whence)
		{
			Result result = Result.Success;
			result = this.startReceiverThread();
			if (Result.Success != result)
			{
				return result;
			}
			result = this.startCallbackThread();
			if (Result.Success != result)
			{
				return result;
			}
			return result;
		}
	}
}
