using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;

using Org.LLRP.LTK.LLRPV1;      // protocol definitions
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Impinj.OctaneSdk.Internals
{
//////////////////////////////////////////////////////////////////////////
//
public partial class LtkProxy
{
    //////////////////////////////////////////////////////////////////////////
    //
    //  API methods first
    //
    //  Whole body of each method is wrapped in a critical section, so proxy
    //  API as a whole is thread-safe, while individual APIs are not.
    //
    //////////////////////////////////////////////////////////////////////////
    //
    #region PublicApiMethods

    ////////////////////////////////////////////////////////////////
    //
    public Result ProgramUserMemory(
        ProgramUserMemoryParams programUserMemoryParams,
        out ProgramUserMemoryResult programUserMemoryResult)
    {
        // The out value is cleared before the lock is taken, so a caller that gets an error Result
        // always sees null rather than a partial result.
        string operation = "ProgramUserMemory";
        programUserMemoryResult = null;
        logTraceEntry(operation);
        Result result;

        // All public operations share apiLock, so only one runs at a time; a second caller blocks
        // here until the first returns.
        lock (apiLock)
        {
            try
            {
                result = programUserMemory(programUserMemoryParams, out programUserMemoryResult);
            }
            catch (Exception e)
            {
                // Any exception from the operation becomes a Result here, so no exception reaches
                // the caller and the lock is released normally.
                result = unhandledException(operation, e);
            }
        }

        // Trace logging of the leave runs outside the lock, so its ordering against other callers'
        // logs is not guaranteed.
        logTraceLeave(operation, result);
        return result;
    } // end ProgramUserMemory()


    ////////////////////////////////////////////////////////////////
    //
    public Result ReadAccessPassword(
        ReadAccessPasswordParams readAccessPasswordParams,
        out ReadAccessPasswordResult readAccessPasswordResult)
    {
        // Same pattern as ProgramUserMemory: null out value, serialize on apiLock, turn exceptions
        // into a Result.
        string operation = "ReadAccessPassword";
        readAccessPasswordResult = null;
        logTraceEntry(operation);
        Result result;

        lock (apiLock)
        {
            try
            {
                result = readAccessPassword(readAccessPasswordParams, out readAccessPasswordResult);
            }
            catch (Exception e)
            {
                result = unhandledException(operation, e);
            }
        }

        logTraceLeave(operation, result);
        return result;
    } // end ReadAccessPassword()


    ////////////////////////////////////////////////////////////////
    //
    public Result ReadKillPassword(
        ReadKillPasswordParams readKillPasswordParams,
        out ReadKillPasswordResult readKillPasswordResult)
    {
        string operation = "ReadKillPassword";
        readKillPasswordResult = null;
        logTraceEntry(operation);
        Result result;

        lock (apiLock)
        {
            try
            {
                result = readKillPassword(readKillPasswordParams, out readKillPasswordResult);
            }
            catch (Exception e)
            {
                result = unhandledException(operation, e);
            }
        }

        logTraceLeave(operation, result);
        return result;
    } // end ReadKillPassword()


    ////////////////////////////////////////////////////////////////
    //
    public Result ReadTidMemory(
        ReadTidMemoryParams readTidMemoryParams,
        out ReadTidMemoryResult readTidMemoryResult)
    {
        string operation = "ReadTidMemory";
        readTidMemoryResult = null;
        logTraceEntry(operation);
        Result result;

        lock (apiLock)
        {
            try
            {
                result = readTidMemory(readTidMemoryParams, out readTidMemoryResult);
            }
            catch (Exception e)
            {
                result = unhandledException(operation, e);
            }
        }

        logTraceLeave(operation, result);
        return result;
    } // end ReadTidMemory()


    ////////////////////////////////////////////////////////////////
    //
    public Result ReadUserMemory(
        ReadUserMemoryParams readUserMemoryParams,
        out ReadUserMemoryResult readUserMemoryResult)
    {
        string operation = "ReadUserMemory";
        readUserMemoryResult = null;
        logTraceEntry(operation);
        Result result;

        lock (apiLock)
        {
            try
            {
                result = readUserMemory(readUserMemoryParams, out readUserMemoryResult);
            }
            catch (Exception e)
            {
                result = unhandledException(operation, e);
            }
        }

        logTraceLeave(operation, result);
        return result;
    } // end ReadUserMemory()


    ////////////////////////////////////////////////////////////////
    //
    public Result RunPrimitiveSequence(
        RunPrimitiveSequenceParams runPrimitiveSequenceParams,
        out RunPrimitiveSequenceResult runPrimitiveSequenceResult)
    {
        string operation = "RunPrimitiveSequence";
        runPrimitiveSequenceResult = null;
        logTraceEntry(operation);
        Result result;

        lock (apiLock)
        {
            try
            {
                result = runPrimitiveSequence(
                    runPrimitiveSequenceParams, true, out runPrimitiveSequenceResult);
            }
            catch (Exception e)
            {
                result = unhandledException(operation, e);
            }
        }

        logTraceLeave(operation, result);
        return result;
    } // end RunPrimitiveSequence()
    #endregion PublicApiMethods

    ////////////////////////////////////////////////////////////////
    //
    private void receiverDispose()
    {
        if (null != readerConn)
        {
            readerConn.Close();
        }
    }


    ////////////////////////////////////////////////////////////////
    //
    // Start the receiver thread.  It connects to the LLRP port,
    // so I/O failures will happen here.
    private Result startReceiverThread()
    {
        // Only one receiver thread may exist; a second start is refused rather than replacing the
        // running one.
        if(isReceiverThreadRunning)
        {
            Log(LogLevel.Error, LogOrigin.OctaneSdkLibrary,
                "Receiver thread start but thread is already running");
            return Result.ThreadingError;
        }

        // Set state variables
        isReceiverThreadStopPending = false;
        isReceiverThreadAbortPending = false;

        // Create and start thread
        Thread recvThreadId = new Thread(receiverThread);
        // As a background thread it does not keep the process alive if it stays blocked in
        // ReceiveMessage.
        recvThreadId.IsBackground = true;
        recvThreadId.Start();

        // Until thread outs itself as running...
        while (!isReceiverThreadRunning)
        {
            // Put our part of the reader connection setup thread to sleep
            // A tenth of a second doesn't fool around any, and keeps us from
            // spinning
            Thread.Sleep(100/*msecs*/);
        }

        Log(LogLevel.Verbose, LogOrigin.OctaneSdkLibrary,
            "Receiver thread started");
        return Result.Success;
    }



    ////////////////////////////////////////////////////////////////
    //
    private Result stopReceiverThread()
    {
        // Stopping a thread that is not running counts as success, so calling stop twice is
        // harmless.
        if(!isReceiverThreadRunning)
        {
            Log(LogLevel.Verbose, LogOrigin.OctaneSdkLibrary,
                "Receiver thread stop but thread is not running");
            return Result.Success;
        }

        // Set the thread stop bit to make the thread exit the next opportunity it gets.
        isReceiverThreadStopPending = true;

        // Wait for the thread to respond.
        awaitReceiverThreadStopped();

        // In the event the receiver thread was stuck in readerConn.ReceiveMessage, it didn't
        // die, so we kill the connection, which wakes up the thread, and then the thread
        // determines if it is supposed to stop.
        if(isReceiverThreadRunning)
        {
            isReceiverThreadAbortPending = true;

            // Wait for the thread to respond.
            awaitReceiverThreadStopped();
        }

        // Is the thread dead yet?
        if (isReceiverThreadRunning)
        {
            Log(LogLevel.Error, LogOrigin.OctaneSdkLibrary,
                "Receiver thread will not stop");
            return Result.ThreadingError;
        }

        Log(LogLevel.Verbose, LogOrigin.OctaneSdkLibrary,
            "Receiver thread stopped");

        return Result.Success;
    } // end stopReceiverThread()


    ////////////////////////////////////////////////////////////////
    //
    private void awaitReceiverThreadStopped()
    {
        // Wait up to two seconds.
        for (int i = 0;
            i < 20
            && isReceiverThreadRunning;
            i++)
        {
            System.Threading.Thread.Sleep (100/*msecs*/);
        }
    }


    ////////////////////////////////////////////////////////////////
    //
    // Thread runs independently from application thread.  Handles
    // all inbound transactions from reader.
    //
    private void receiverThread()
    {
        // Setting this flag first is what releases the polling loop in startReceiverThread.
        isReceiverThreadRunning = true;

        // Loop until requested to stop.
        while (true)
        {
            Message msg = null;
            LtkConnResult lcRes;

            // The receiver thread spends most of its life right here, with its
            // thread stuck in ReceiveMessage().  Closing the connection unblocks
            // the receive with an EOF condition, which is reported as a non-Ok
            // LtkConnResult status.  That causes us to exit the loop just fine.
            if (!isReceiverThreadAbortPending)
            {
                // A timeout of -1 blocks until a message arrives or the connection fails; a stop
                // request is seen only after this returns.
                lcRes = readerConn.ReceiveMessage(-1/*permanent timeout*/, out msg);
                if (LtkConnResult.Ok != lcRes)
                {
                    Log(LogLevel.Error, LogOrigin.OctaneSdkLibrary,
                        "RecvMsg res={0}, break", lcRes);

                    // Set the flag that tells the callback thread to make the call to the
                    // callback that tells the application we just lost the connection.
                    lostConnection = true;
                    break;
                }

                if (null != msg)
                {
                    // Dispatch happens before the close check, so the close response still reaches
                    // both the response waiter and the callback queue.
                    dispatchReceivedMessage(msg);

                    // Check for a Goodbye close response.  Just after we dispatch that
                    // we want our thread to exit.
                    if (msg is MSG_CLOSE_CONNECTION_RESPONSE)
                    {
                        // We're stopped
                        break;
                    }
                }
                else
                {
                // Handle case where receive timed out without error
                    if(lostConnection)
                    {
                        break;
                    }
                    if(isReceiverThreadStopPending)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Abort requested
                break;
            }
        }  // End while loop

        // Wake up anyone waiting on a response, so that the waiter can
        // detect the problem and end.
        responseWakeup();

        // Wake up the callback thread to deliver disconnect event.
        callbackWakeup();
        // Cleared last, after both wakeups, so a stopper that sees the thread as not running knows
        // the wakeups have been sent.
        isReceiverThreadRunning = false;
    } // end receiverThread()


    ////////////////////////////////////////////////////////////////
    //
    // We have a verified message to handle.
    //
    private void dispatchReceivedMessage(Message msg)
    {
        // Correction is applied before status decoding and routing, so every consumer sees reader
        // timestamps shifted onto host time.
        if(applyTimeCorrection)
        {
            if(msg is MSG_READER_EVENT_NOTIFICATION)
            {
                MSG_READER_EVENT_NOTIFICATION notification =
                    msg as MSG_READER_EVENT_NOTIFICATION;
                PARAM_ReaderEventNotificationData
                    readerEventNotificationData = notification.ReaderEventNotificationData;
                adjustTimestamp(readerEventNotificationData.Timestamp);
            }
            else if(msg is MSG_RO_ACCESS_REPORT)
            {
                MSG_RO_ACCESS_REPORT roAccessReport =
                    msg as MSG_RO_ACCESS_REPORT;
                foreach (PARAM_TagReportData tagReportData
                    in roAccessReport.TagReportData)
                {
                    if(null != tagReportData.FirstSeenTimestampUTC)
                    {
                        // The signed correction is cast to UInt64 and added in the default
                        // unchecked context, so a negative value wraps and subtracts: a correction
                        // of -300 lowers the timestamp by 300 microseconds.
                        tagReportData.FirstSeenTimestampUTC.Microseconds +=
                            (UInt64)timeCorrectionInMicroseconds;
                    }

                    if(null != tagReportData.LastSeenTimestampUTC)
                    {
                        tagReportData.LastSeenTimestampUTC.Microseconds +=
                            (UInt64)timeCorrectionInMicroseconds;
                    }
                }
            }
        }

        // Tag reports are left out of status decoding; every other inbound message is passed to
        // the status decoder first.
        if (null != this.Status
            && !(msg is MSG_RO_ACCESS_REPORT))
        {
            ErrorMessageReceiver receiver = makeErrorMessageReceiver();
            StatusDecoder.DecodeInboundMessage(this.Status, msg, receiver);
        }

        // Completion of a pseudo-synchronous operation?
        // All responses go to waiters.

        // Special handling for TagReport.
        if(msg is MSG_RO_ACCESS_REPORT)
        {
            // While this flag is set, tag reports go to the response queue and the application's
            // tag callback never sees them.
            if (divertReportsToResponseQueue)
            {
                responseInput(msg);
            }
            else
            {
                callbackInput(msg);
            }
            return;
        }

        // Special handling for other unsolicited message types.
        if (msg is MSG_READER_EVENT_NOTIFICATION)
        {
            callbackInput(msg);
            return;
        }

        // The close response goes to both queues. The callback queue gets a new, empty instance,
        // not the object given to the response waiter.
        if (msg is MSG_CLOSE_CONNECTION_RESPONSE)
        {
            // Unblock whoever blocked to wait for a response, such as the Goodbye
            // method's invoking thread.
            responseInput(msg);
        
            // And the callback thread must deliver callback to our user.
            callbackInput(new MSG_CLOSE_CONNECTION_RESPONSE());
            return;
        }

        // Who are we delivering this response to?
        responseInput(msg);
    } // dispatchReceivedMessage



    ////////////////////////////////////////////////////////////////
    //
    private void adjustTimestamp(
        UNION_Timestamp timestamp)
    {
        // Only a UTC timestamp is corrected; a missing timestamp or any other kind is left
        // unchanged.
        if(((null != timestamp)
            && (null != timestamp[0])
            && (timestamp[0] is PARAM_UTCTimestamp)))
        {
            PARAM_UTCTimestamp utcTimestamp = timestamp[0] as PARAM_UTCTimestamp;
            utcTimestamp.Microseconds += (UInt64)timeCorrectionInMicroseconds;
        }
    }



    //////////////////////////////////////////////////////////////////////////
    //
    private Result checkConnectionStatus()
    {
        // wait 10 seconds for ReaderEventNotificationType.ConnectionAttemptEvent
        Message respMsg = null;
        // Reads straight from the connection with a 10-second limit; the first message received
        // must be the connection attempt notification.
        LtkConnResult lcRes = readerConn.ReceiveMessage(
            10000/*timeoutInMsecs*/, out respMsg);

        // The LtkConnResult is not examined; any receive that yields no message within the wait is
        // reported as a timeout.
        if(null == respMsg)
        {
            Log(LogLevel.Error, LogOrigin.Reader,
                "Connection status message did not arrive in time");
            return Result.ConnectionStatusTimeout;
        }
        
        // Host time is sampled right after the message arrives, so the offset includes transit
        // delay but no later processing.
        UInt64 hostTimestampInMicroseconds = LlrpTime.NowMicroseconds;

        MSG_READER_EVENT_NOTIFICATION notification = respMsg as MSG_READER_EVENT_NOTIFICATION;
        PARAM_ReaderEventNotificationData
            readerEventNotificationData = null;
        PARAM_ConnectionAttemptEvent 
            connectionAttemptEvent = null;
        PARAM_UTCTimestamp readerTimestamp = null;
        // Every part from the notification down to a UTC timestamp must be present; if any is
        // missing the result is malformed and the correction is not changed.
        if ((null == notification)
            || (null == (readerEventNotificationData
                         = notification.ReaderEventNotificationData))
            || (null == (connectionAttemptEvent
                         = readerEventNotificationData.ConnectionAttemptEvent))
            || (null == readerEventNotificationData.Timestamp)
            || (null == readerEventNotificationData.Timestamp[0]
                || (null == (readerTimestamp = readerEventNotificationData.Timestamp[0]
                    as PARAM_UTCTimestamp))))
        {
            Log(LogLevel.Error, LogOrigin.Reader,
                "Connection status message is malformed");
            return Result.ConnectionStatusMalformed;
        }

        ENUM_ConnectionAttemptStatusType attemptStatusType =
            connectionAttemptEvent.Status;
        // Host minus reader time. For example, host 5,000,000 and reader 5,000,300 give -300. The
        // UInt64 subtraction wraps and the cast back to Int64 recovers the negative value. The
        // correction is stored even when the status below is a refusal.
        timeCorrectionInMicroseconds = (Int64) (
            hostTimestampInMicroseconds - readerTimestamp.Microseconds);
        switch (attemptStatusType)
        {
        case ENUM_ConnectionAttemptStatusType.Success:
            Log(LogLevel.Trace, LogOrigin.OctaneSdkLibrary,
                "Good connection status, correction={0}", timeCorrectionInMicroseconds);
            return Result.Success;

        case ENUM_ConnectionAttemptStatusType.Failed_A_Reader_Initiated_Connection_Already_Exists:
        case ENUM_ConnectionAttemptStatusType.Failed_A_Client_Initiated_Connection_Already_Exists:
            Log(LogLevel.Error, LogOrigin.Reader,
                "Reader is already connected to another application.");
            return Result.ReaderConnectedToAnother;

        default:
            // Any status other than success or an existing connection counts as a refusal.
            Log(LogLevel.Error, LogOrigin.Reader, "Reader refused connection");
            return Result.ReaderRefusedConnection;
        }
    } // end checkConnectionStatus



    //////////////////////////////////////////////////////////////////////////
    //
    public void AddRawMessageHandler(
        Type type,
        EventHandler<RawMessageHandler> rawHandler)
    {
        rawMessageHandlers.Add(type, rawHandler);
    } // end AddRawMessageHandler()



    //////////////////////////////////////////////////////////////////////////
    //
    private void callbackDispose()
    {
        callbackEvent.Close();
    } // end callbackDispose()


    //////////////////////////////////////////////////////////////////////////
    //
    // Start the callback thread.  It doesn't connect to the LLRP port,
    // rather, it uses an existing connection provided by the receiver.
    private Result startCallbackThread()
    {
        if(isCallbackThreadRunning)
        {
            Log(LogLevel.Error, LogOrigin.OctaneSdkLibrary,
                "Callback thread start but thread is already running");
            return Result.ThreadingError;
        }

        // Set state variables
        isCallbackThreadStopPending = false;
        isCallbackThreadAbortPending = false;
        // Clearing the queue before the thread starts keeps messages from a previous session from
        // reaching the new one.
        callbackQueue.Clear();

        // Create and start thread
        callbackThreadId = new Thread(callbackThread);
        callbackThreadId.IsBackground = true;
        // Background thread, so a handler that never returns does not keep the process alive.
        callbackThreadId.Start();

        // Until thread outs itself as running...
        while (!isCallbackThreadRunning)
        {
            // Put our part of the reader connection setup thread to sleep
            // A tenth of a second doesn't fool around any, and keeps us from
            // spinning
            Thread.Sleep (100/*msecs*/);
        }

        Log(LogLevel.Verbose, LogOrigin.OctaneSdkLibrary,
            "Callback thread started");
        return Result.Success;
    } // end startCallbackThread()


    private Result stopCallbackThread()
    {
        if(!isCallbackThreadRunning)
        {
            Log(LogLevel.Verbose, LogOrigin.OctaneSdkLibrary,
                "Callback thread stop but thread is not running");
            return Result.Success;
        }

        // Set the thread stop bit to make the thread exit the next opportunity it gets.
        isCallbackThreadStopPending = true;

        // Wakes the thread out of WaitOne so it sees the stop flag; without this it could stay
        // blocked.
        callbackEvent.Set();

        // Wait for the thread to respond.
        awaitCallbackThreadStopped();

        // In the event the callback thread wasn't awake, it didn't stop, so wake it.
        if (isCallbackThreadRunning)
        {
            // Abort is checked at the top of each loop pass before the queue is read, so any
            // messages still queued are dropped.
            isCallbackThreadAbortPending = true;

            callbackEvent.Set();

            // Wait for the thread to respond.
            awaitCallbackThreadStopped();
        }

        // Did we get any sort of satisfaction from that hard shutdown?
        if (isCallbackThreadRunning)
        {
            Log(LogLevel.Error, LogOrigin.OctaneSdkLibrary,
                "Callback thread will not stop");
            return Result.ThreadingError;
        }

        Log(LogLevel.Verbose, LogOrigin.OctaneSdkLibrary,
            "Callback thread stopped");

        return Result.Success;
    } // end stopCallbackThread()



    private void awaitCallbackThreadStopped()
    {
        // Wait up to two seconds.
        for (int i = 0;
            i < 20
            && isCallbackThreadRunning;
            i++)
        {
            System.Threading.Thread.Sleep (100/*msecs*/);
        }
    }


    ////////////////////////////////////////////////////////////////
    //
    // Thread runs independently from application thread.  Invokes
    // callbacks on application's event handlers.
    //
    private delegate void CompleteCallbackInvoker();
    private void callbackThread()
    {
        isCallbackThreadRunning = true;

        // Wait for a new message every iteration,
        // and let the wait do the sleep/block.
        while (true)
        {
            Message msg = null;

            if (!isCallbackThreadAbortPending)
            {
                // The queue is read under the same lock callbackInput uses for enqueue and signal,
                // so a message cannot be added between the check and the wait without also setting
                // the event.
                lock (callbackQueue)
                {
                    if (callbackQueue.Count > 0)
                    {
                        msg = callbackQueue.Dequeue();
                    }
                }
                if (null != msg)
                {
                    // Handlers run on this thread one at a time; a slow handler delays every later
                    // callback.
                    dispatchCallbackMessage(msg);

                    // We break out of the loop _after_ the goodbye response
                    // message gets delivered to handler.
                    if (msg is MSG_CLOSE_CONNECTION_RESPONSE)
                    {
                        // Set only after the close callback has returned, so handlers still see
                        // the earlier connection state.
                        this.Status.Connection = ApplicationConnectionState.Disconnected;
                        break;
                    }
                }
                else if(lostConnection)
                {
                    dispatchLostConnection();
                    break;
                }
                else
                {
                    // A stop request also waits for the queue to drain, unlike abort.
                    if (isCallbackThreadStopPending)
                    {
                        break;
                    }

                    callbackEvent.WaitOne();
                }
            }
            else
            {
                // Abort requested
                break;
            }
        }  // End while loop.

        isCallbackThreadRunning = false;
    } // end callbackThread()


    ////////////////////////////////////////////////////////////////
    //
    // We have a verified message to handle.
    //
    // Note that messages that arrived in the connection setup time
    // window are handed to the response queue and ignore this
    // callback thread.
    private void dispatchCallbackMessage(Message msg)
    {
        // Identify callback
        foreach (KeyValuePair<Type, EventHandler<RawMessageHandler>> handler
                 in rawMessageHandlers)
        {
            Type type = handler.Key;
            // Raw handlers run for every message of their type or a type derived from it, before
            // the typed handlers below, including types those handlers ignore.
            if (type.IsAssignableFrom(msg.GetType()))
            { 
                EventHandler<RawMessageHandler> eventHandler = handler.Value;
                if (null != eventHandler)
                {
                    RawMessageHandler rawMessageHandler = new RawMessageHandler();
                    rawMessageHandler.message = msg;
                    eventHandler.Invoke(this, rawMessageHandler);
                }
            }
        }

        MSG_RO_ACCESS_REPORT roAccessReport = msg as MSG_RO_ACCESS_REPORT;
        if (null != roAccessReport)
        {
            on_RO_ACCESS_REPORT(roAccessReport);
        }
        else
        {
            MSG_READER_EVENT_NOTIFICATION notification = msg as MSG_READER_EVENT_NOTIFICATION;
            if (null != notification)
            {
                on_READER_EVENT_NOTIFICATION(notification);
            }
        }
        // Ignore anything else.
    } // end dispatchCallbackMessage()


    ////////////////////////////////////////////////////////////////
    //
    private void on_READER_EVENT_NOTIFICATION(MSG_READER_EVENT_NOTIFICATION msg)
    {
        PARAM_ReaderEventNotificationData
            ntfData = msg.ReaderEventNotificationData;

        if (null == ntfData)
        {
            // malformed message...
            return;
        }

        // If the notification has no UTC timestamp, the host's current time is used instead.
        UInt64 timestampInMicroseconds;
        if ((null != ntfData.Timestamp)
            && (null != ntfData.Timestamp[0])
            && (ntfData.Timestamp[0] is PARAM_UTCTimestamp))
        {
            PARAM_UTCTimestamp utcTimestamp =
                ntfData.Timestamp[0] as PARAM_UTCTimestamp;
            timestampInMicroseconds = utcTimestamp.Microseconds;
        }
        else
        {
            timestampInMicroseconds = LlrpTime.NowMicroseconds;
        }

        // Is this event ConnectionAttempt, reporting that another
        // connection was attempted?
        if (null != ntfData.ConnectionAttemptEvent)
        {
            PARAM_ConnectionAttemptEvent cnAttemptEvt = ntfData.ConnectionAttemptEvent;
            if (ENUM_ConnectionAttemptStatusType.Another_Connection_Attempted
                == cnAttemptEvt.Status)
            {
                raiseConnectionAttempted(timestampInMicroseconds);
            }
        }

        // Is this event ROSpecStarted or ROSpecStopped?
        if (null != ntfData.ROSpecEvent)
        {
            PARAM_ROSpecEvent oevt = ntfData.ROSpecEvent;
            switch (oevt.EventType)
            {
            case ENUM_ROSpecEventType.Start_Of_ROSpec:
                raiseStarted(timestampInMicroseconds);
                break;

            case ENUM_ROSpecEventType.End_Of_ROSpec:
                raiseStopped(timestampInMicroseconds);
                break;
            }
        }

        if (null != ntfData.GPIEvent)
        {
            PARAM_GPIEvent gpiEvent = ntfData.GPIEvent;
            int port = gpiEvent.GPIPortNumber;
            bool state = gpiEvent.GPIEvent;

            raiseGpiChanged (timestampInMicroseconds, port, state);
        }

        if (null != ntfData.AntennaEvent)
        {
            PARAM_AntennaEvent antEvent = ntfData.AntennaEvent;
            int port = antEvent.AntennaID;
            bool isConnected;
            switch (antEvent.EventType)
            {
            case ENUM_AntennaEventType.Antenna_Connected:
                isConnected = true;
                break;

            case ENUM_AntennaEventType.Antenna_Disconnected:
                isConnected = false;
                break;

            // Any other antenna event type is reported as disconnected.
            default:
                // Should never happen
                isConnected = false;
                break;
            }

            raiseAntennaChanged(timestampInMicroseconds, port, isConnected);
        }

        if (null != ntfData.ReportBufferLevelWarningEvent)
        {
            PARAM_ReportBufferLevelWarningEvent bufferLevelWarningEvent =
                ntfData.ReportBufferLevelWarningEvent;
            int bufferLevelInPercent =
                bufferLevelWarningEvent.ReportBufferPercentageFull;

            raiseReportBufferWarned(timestampInMicroseconds, bufferLevelInPercent);
        }

        if (null != ntfData.ReportBufferOverflowErrorEvent)
        {
            raiseReportBufferOverflowed(timestampInMicroseconds);
        }

        if (null != ntfData.ReaderExceptionEvent)
        {
            PARAM_ReaderExceptionEvent exceptionEvent = ntfData.ReaderExceptionEvent;
            raiseReaderException (
                timestampInMicroseconds, exceptionEvent.Message);
        }
    } // end on_READER_EVENT_NOTIFICATION()


    ////////////////////////////////////////////////////////////////
    //
    // We have an unsolicited TagReport message.  Decode it and
    // raise the tags reported callback.
    //
    private void on_RO_ACCESS_REPORT(MSG_RO_ACCESS_REPORT msg)
    {
        ErrorMessageReceiver receiver = makeErrorMessageReceiver();
        TagReport tagReport = TagReportDecoder.Decode(msg, FeatureSet, Reader.ReaderIdentity, receiver);

        raiseTagsReported (tagReport);
    } // end on_RO_ACCESS_REPORT()



    ////////////////////////////////////////////////////////////////
    //
    private void dispatchLostConnection()
    {
        // Status is updated before raising so handlers that read it see ConnectionLost.
        Status.Connection = ApplicationConnectionState.ConnectionLost;
        raiseConnectionChanged(ApplicationConnectionState.ConnectionLost);
    }



    //////////////////////////////////////////////////////////////////////////
    //
    private void callbackInput(Message msg)
    {
        lock (callbackQueue)
        {
            // Signalling inside the lock makes the enqueue and the wakeup a single step as seen by
            // the callback thread.
            callbackQueue.Enqueue(msg);
            callbackEvent.Set();
        }
    }


    //////////////////////////////////////////////////////////////////////////
    //
    private void callbackWakeup()
    {
        callbackEvent.Set();
    }



    //////////////////////////////////////////////////////////////////////////
    //
    static private System.Collections.Generic.Dictionary<Type, Type> responseTypeTable = null;


    //////////////////////////////////////////////////////////////////////////
    //
    // For wiring up LTK's I/O failures and message decoding problems (invalid LLRP)
    // into our logging.
    private class ProxyErrorMessageReceiver : ErrorMessageReceiver
    {
        private LtkProxy ltkProxy;


        ////////////////////////////////////////////////////////////////
        //
        public ProxyErrorMessageReceiver( LtkProxy argProxy)
        {
            ltkProxy = argProxy;
        }
        

        ////////////////////////////////////////////////////////////////
        //
        public override void Add(LogLevel level, LogOrigin origin,
            string format, params object[] args)
        {
            // The text is formatted here and passed as a single "{0}" argument, so braces in the
            // formatted text are not read as format items a second time.
            string s = string.Format (format, args);
            // The base Add is not called, so ErrorCount is not incremented for this receiver.
            ltkProxy.Log(level, origin, "{0}", s);
        }
    }
} // end LtkProxy


//////////////////////////////////////////////////////////////////////////
//
// Receives error reports raised while decoding reader messages,
// and counts them.
// 
public class ErrorMessageReceiver
{
    // Number of errors reported.
    public int ErrorCount;


    ////////////////////////////////////////////////////////////////
    //
    public virtual void Add(LogLevel level, LogOrigin origin,
        string format, params object[] args)
    {
        // Counts only; the level, origin and message text are discarded.
        ++ErrorCount;
    }
}

} // end namespace Impinj.OctaneSdk.Internals
