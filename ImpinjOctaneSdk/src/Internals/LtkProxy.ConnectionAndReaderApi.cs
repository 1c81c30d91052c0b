/*
 * Connects to, checks and drives a reader over the LLRP toolkit on behalf of the public API. Each
 * public method logs entry, takes apiLock, hands off to a lower-case worker, turns any exception
 * from that worker into Result.UnhandledException, and logs the result on the way out. The
 * tag-access helpers for locking, kill-password reads and user-block programming share one
 * pipeline: check the connection and access context, validate a params object while collecting
 * errors, build a list of primitives, run it, then pull typed results from the sequence result.
 * Connection state lives in Status.Connection, which adjustConnectionState writes and
 * checkConnected reads.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Org.LLRP.LTK;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.Impinj;

namespace Impinj.OctaneSdk.Internals
{
    /// <summary>
    /// This class is used to mediate between the end-user API and the lower-level LTK/LLRP stack
    /// </summary>
    public partial class LtkProxy
    {
        //
        // Reader communications threads
        //
        private void stopThreads()
        {
            // Each thread is stopped only when its running flag is set, so this can be called when
            // either thread never started without stopping it a second time.
            if (isReceiverThreadRunning)
                stopReceiverThread();
            if (isCallbackThreadRunning)
                stopCallbackThread();
        }

        //
        // Lower-level send/response transactions
        //
        private Result getReaderCapabilities(string whence, out MSG_GET_READER_CAPABILITIES_RESPONSE capaRsp)
        {
            // Builds the request, sends it through Transact_GET_READER_CAPABILITIES and returns
            // that call's Result unchanged; whence is only passed through.
            MSG_GET_READER_CAPABILITIES capaCmd = new MSG_GET_READER_CAPABILITIES();
            capaRsp = null;

            // All asks for every capability section in one response rather than a single category.
            capaCmd.RequestedData = ENUM_GetReaderCapabilitiesRequestedData.All;
            Result result = Transact_GET_READER_CAPABILITIES(whence, capaCmd, out capaRsp);
            return result;
        }

        /// <summary>
        /// Unlike getReaderCapabilities, the caller picks which configuration sections to request
        /// through requestedData.
        /// </summary>
        private Result getReaderConfig(string whence, ENUM_GetReaderConfigRequestedData requestedData,
            out MSG_GET_READER_CONFIG_RESPONSE confRsp)
        {
            MSG_GET_READER_CONFIG confCmd = new MSG_GET_READER_CONFIG();
            confRsp = null;

            confCmd.RequestedData = requestedData;
            Result result = Transact_GET_READER_CONFIG(whence, confCmd, out confRsp);
            return result;
        }

        private Result getRoSpecs(string whence, out MSG_GET_ROSPECS_RESPONSE getRoRsp)
        {
            // No fields are set on this request, so it is sent exactly as constructed.
            MSG_GET_ROSPECS getRoCmd = new MSG_GET_ROSPECS();
            getRoRsp = null;

            Result result = Transact_GET_ROSPECS(whence, getRoCmd, out getRoRsp);
            return result;
        }

        //
        // Connect to a reader
        //
        private void detachAndClose()
        {
            // The flag is raised before the connection is closed and the threads are stopped, so
            // it already reads true while those steps run.
            disconnectInProgress = true;
            if (null != readerConn)
                readerConn.Close();
            // Threads are stopped only after the connection is closed, and readerConn is cleared
            // last, so checkConnected reports NotConnected from then on.
            stopThreads();
            readerConn = null;
        }

        private void adjustConnectionState(string whence, string readerName, Result result)
        {
            // failDetail stays null only on Success; every other case fills it, which is what
            // decides whether an error is logged below.
            string failDetail;
            ApplicationConnectionState newConnectionState;

            switch(result)
            {

            case Result.Success:
                Log(LogLevel.Info, LogOrigin.Internal, "{0}: {1} is now connected", whence, readerName);
                failDetail = null;
                newConnectionState = ApplicationConnectionState.Connected;
                break;

            case Result.AlreadyConnected:
                failDetail = "this connection is already connected";
                // The current state is written back unchanged, so a repeated connect attempt does
                // not mark a live connection as failed.
                newConnectionState = Status.Connection;
                break;

            case Result.ReaderNotOnNetwork:
                failDetail = "is not on the network";
                newConnectionState = ApplicationConnectionState.FailedReaderNotOnNetwork;
                break;
                 
            case Result.ConnectionStatusTimeout:
                failDetail = "did not send connection status notification";
                // Timeout, a malformed status, refusal, a bad capabilities response and any
                // unlisted result all map to FailedReaderOtherReason; only the logged detail tells
                // them apart.
                newConnectionState = ApplicationConnectionState.FailedReaderOtherReason;
                break;
     
            case Result.ConnectionStatusMalformed:
                failDetail = "sent a bad connection status notification";
                newConnectionState = ApplicationConnectionState.FailedReaderOtherReason;
                break;
       
            case Result.ReaderConnectedToAnother:
                failDetail = "connected to another application (busy)";
                newConnectionState = ApplicationConnectionState.FailedReaderConnectedToAnother;
                break;

            case Result.ReaderRefusedConnection:
                failDetail = "unavailable, check the reader's log";
                newConnectionState = ApplicationConnectionState.FailedReaderOtherReason;
                break;

            case Result.FailedPrepareFeatureSet:
                failDetail = "sent a bad capabilities response";
                newConnectionState = ApplicationConnectionState.FailedReaderOtherReason;
                break;
                 
            default:                 
                failDetail = "strange result";
                newConnectionState = ApplicationConnectionState.FailedReaderOtherReason;
                break;
            }
            // Status is updated before logging. For example, with whence "Connect", reader "r1"
            // and ReaderNotOnNetwork, the state becomes FailedReaderNotOnNetwork and the log reads
            // "Connect: r1 is not on the network".
            Status.Connection = newConnectionState;
            if (null != failDetail)
                Log(LogLevel.Error, LogOrigin.Api, "{0}: {1} {2}",
                    whence, readerName, failDetail);
        }

        //
        // Connection and readiness checks
        //
        private Result checkConnected(string whence)
        {
            // A missing readerConn and a state other than Connected both yield NotConnected; only
            // the log text distinguishes them.
            Result result = Result.Success;

            if (null == readerConn)
            {
                Log(LogLevel.Error, LogOrigin.ApiInput, "{0}: Not connected to a reader", whence);
                result = Result.NotConnected;
            }
            else if (ApplicationConnectionState.Connected != Status.Connection)
            {
                // A connection object alone is not enough: Status.Connection must also read
                // Connected, so a failed state recorded by adjustConnectionState blocks use here.
                Log(LogLevel.Error, LogOrigin.ApiInput, "{0}: Unusable connection to reader", whence);
                result = Result.NotConnected;
            }

            return result;
        }

        private Result checkConnectedAndReady(string whence)
        {
            // Readiness builds on the connection check and returns that check's failure unchanged,
            // so NotConnected takes precedence over any readiness result.
            Result result = checkConnected(whence);

            if (Result.Success != result)
                return result;

            // A null Settings is reported as ReaderNotSet before Status.Operational is examined.
            if (null == Settings)
            {
                Log(LogLevel.Error, LogOrigin.ApiInput, "{0}: Reader is not set", whence);
                return Result.ReaderNotSet;
            }

            // Only Ready passes. Singulating yields ReaderNotIdle, while NotSet and any other
            // value both yield ReaderNotSet.
            switch (Status.Operational)
            {
            case OperationalState.NotSet:
                Log(LogLevel.Error, LogOrigin.ApiInput, "{0}: Reader is not set", whence);
                return Result.ReaderNotSet;

            case OperationalState.Ready:
                break;

            case OperationalState.Singulating:
                Log(LogLevel.Error, LogOrigin.ApiInput, "{0}: Reader is active but must be idle", whence);
                return Result.ReaderNotIdle;

            default:
                Log(LogLevel.Error, LogOrigin.ApiInput, "{0}: Reader operational status cannot be determined", whence);
                return Result.ReaderNotSet;
            }

            return Result.Success;
        }

        //
        // LockTag
        //
        private Result lockTag(LockTagParams lockTagParams, out LockTagResult lockTagResult)
        {
            // All later steps work on this accessParams instance rather than on the caller's
            // argument directly.
            LockTagParams accessParams = new LockTagParams(lockTagParams);
            LockTagResult accessResult;
            RunPrimitiveSequenceParams accessSequenceParams;
            RunPrimitiveSequenceResult accessSequenceResult;

            var errors = makeErrorMessageReceiver();
            string whoami = "LockTag";

            // The out value is null after every early return and is assigned only once every step
            // has succeeded.
            lockTagResult = null;

            // General readiness
            Result result = checkConnected(whoami);
            if (Result.Success != result)
                return result;
            // The access context is checked after the connection, so a disconnected proxy reports
            // NotConnected first.
            result = checkAccessContext(whoami);
            if (Result.Success != result)
                return result;

            // Specific validity
            result = validateLockTag(accessParams, FeatureSet, errors);
            if (Result.Success != result)
                return result;

            // Construction
            result = createLockTagSequence(accessParams, out accessSequenceParams);
            if (Result.Success != result)
                return result;
            // The sequence holds the single lock primitive built above; on failure its Result is
            // returned as is and nothing is assigned.
            result = runPrimitiveSequence(accessSequenceParams, false, out accessSequenceResult);
            if (Result.Success != result)
                return result;

            // Results
            result = assignLockTagResults(accessSequenceResult, out accessResult);
            if (Result.Success != result)
                return result;
            lockTagResult = accessResult;

            return result;
        }

        private Result validateLockTag(LockTagParams accessParams, FeatureSet featureSet, ErrorMessageReceiver errors)
        {
            // The method checks each field independently and clears isValid instead of returning
            // early, so errors collects a message for every bad field in one pass.
            int numberOfLocks = 0;
            bool isValid = true;

            Result result = validateCommonParams(accessParams, featureSet, errors);
            if (Result.Success != result)
                isValid = false;

            LockType lockType = accessParams.LockAccessPassword;
            // Enum.IsDefined catches integers cast to LockType that match no declared member, such
            // as (LockType)99.
            if (!Enum.IsDefined(typeof(LockType), lockType))
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "LockTag Invalid value for LockAccessPassword field ({0})", lockType);
                isValid = false;
            }
            // A field counts toward numberOfLocks whenever it is not None, even when it was just
            // flagged as undefined; isValid is already false in that case.
            if (LockType.None != lockType)
                numberOfLocks++;

            lockType = accessParams.LockKillPassword;
            if (!Enum.IsDefined(typeof(LockType), lockType))
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "LockTag Invalid value for LockKillPassword field ({0})", lockType);
                isValid = false;
            }
            if (LockType.None != lockType)
                numberOfLocks++;

            lockType = accessParams.LockEpcMemory;
            if (!Enum.IsDefined(typeof(LockType), lockType))
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "LockTag Invalid value for LockEpc field ({0})", lockType);
                isValid = false;
            }
            if (LockType.None != lockType)
                numberOfLocks++;

            lockType = accessParams.LockTidMemory;
            if (!Enum.IsDefined(typeof(LockType), lockType))
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "LockTag Invalid value for LockTid field ({0})", lockType);
                isValid = false;
            }
            if (LockType.None != lockType)
                numberOfLocks++;

            lockType = accessParams.LockUserMemory;
            if (!Enum.IsDefined(typeof(LockType), lockType))
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "LockTag Invalid value for LockUser field ({0})", lockType);
                isValid = false;
            }
            if (LockType.None != lockType)
                numberOfLocks++;

            // If all five fields are None the count is 0 and the request is rejected; setting only
            // LockUserMemory gives a count of 1, which passes.
            if (0 == numberOfLocks)
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "At least one memory bank must be locked");
                isValid = false;
            }

            // Any failure, common or lock-specific, is reported as InvalidSettings.
            if (!isValid)
                return Result.InvalidSettings;
            else
                return Result.Success;
        }

        private Result createLockTagSequence(LockTagParams accessParams, 
            out RunPrimitiveSequenceParams accessSequenceParams)
        {
            accessSequenceParams = new RunPrimitiveSequenceParams(accessParams);
            
            // One lock primitive carries all five bank settings, so a single lock operation covers
            // every bank the caller named.
            PrimitiveLockParams lockParams = new PrimitiveLockParams();
            lockParams.LockAccessPassword = accessParams.LockAccessPassword;
            lockParams.LockKillPassword = accessParams.LockKillPassword;
            lockParams.LockEpcMemory = accessParams.LockEpcMemory;
            lockParams.LockTidMemory = accessParams.LockTidMemory;
            lockParams.LockUserMemory = accessParams.LockUserMemory;

            accessSequenceParams.PrimitiveParams.Add(lockParams);

            return Result.Success;
        }

        private Result assignLockTagResults(RunPrimitiveSequenceResult accessSequenceResult, out LockTagResult accessResult)
        {
            // The loop scans every primitive result and keeps a PrimitiveLockResult, ignoring
            // other types. If several are present the last one wins; if none is present,
            // LockResult is left as the constructor set it. The method always returns Success.
            accessResult = new LockTagResult(accessSequenceResult);

            foreach (PrimitiveResult primitiveResult in accessSequenceResult.PrimitiveResult)
            {
                PrimitiveLockResult lockResult = primitiveResult as PrimitiveLockResult;

                if (null != lockResult)
                    accessResult.LockResult = lockResult;
            }

            return Result.Success;
        }

        //
        // ReadKillPassword
        //
        private Result readKillPassword(ReadKillPasswordParams readKillPasswordParams, 
            out ReadKillPasswordResult readKillPasswordResult)
        {
            // The method follows the same readiness, validate, build, run and assign pipeline as
            // lockTag, with no caller-supplied memory location.
            ReadKillPasswordParams accessParams = new ReadKillPasswordParams(readKillPasswordParams);
            ReadKillPasswordResult accessResult;
            RunPrimitiveSequenceParams accessSequenceParams;
            RunPrimitiveSequenceResult accessSequenceResult;

            var errors = makeErrorMessageReceiver();
            string whoami = "ReadKillPassword";

            readKillPasswordResult = null;

            // General readiness
            Result result = checkConnected(whoami);
            if (Result.Success != result)
                return result;
            result = checkAccessContext(whoami);
            if (Result.Success != result)
                return result;

            // Specific validity
            result = validateReadKillPassword(accessParams, FeatureSet, errors);
            if (Result.Success != result)
                return result;

            // Construction
            result = createReadKillPasswordSequence(accessParams, out accessSequenceParams);
            if (Result.Success != result)
                return result;
            result = runPrimitiveSequence(accessSequenceParams, false, out accessSequenceResult);
            if (Result.Success != result)
                return result;

            // Results
            result = assignReadKillPasswordResults(accessSequenceResult, out accessResult);
            if (Result.Success != result)
                return result;
            readKillPasswordResult = accessResult;

            return result;
        }

        private Result validateReadKillPassword(ReadKillPasswordParams accessParams, FeatureSet featureSet, ErrorMessageReceiver errors)
        {
            bool isValid = true;

            // Only the common parameters are validated, since this operation takes no parameters
            // of its own.
            Result result = validateCommonParams(accessParams, featureSet, errors);
            if (Result.Success != result)
                isValid = false;

            if (!isValid)
                return Result.InvalidSettings;
            else
                return Result.Success;
        }

        private Result createReadKillPasswordSequence(ReadKillPasswordParams accessParams, 
            out RunPrimitiveSequenceParams accessSequenceParams)
        {
            accessSequenceParams = new RunPrimitiveSequenceParams(accessParams);

            PrimitiveReadParams readParams = new PrimitiveReadParams();
            // In EPC Gen2, words 0–1 of the reserved bank hold the 32-bit kill password, so
            // pointer 0 with a count of 2 reads exactly those two 16-bit words.
            readParams.MemoryBank = MemoryBank.Reserved;
            readParams.WordPointer = 0;
            readParams.WordCount = 2;

            accessSequenceParams.PrimitiveParams.Add(readParams);
            return Result.Success;
        }

        private Result assignReadKillPasswordResults(
            RunPrimitiveSequenceResult accessSequenceResult, out ReadKillPasswordResult accessResult)
        {
            accessResult = new ReadKillPasswordResult(accessSequenceResult);

            // As with the lock result, the last PrimitiveReadResult found is kept, and other
            // result types are ignored.
            foreach (PrimitiveResult primitiveResult in accessSequenceResult.PrimitiveResult)
            {
                PrimitiveReadResult readResult = primitiveResult as PrimitiveReadResult;

                if (null != readResult)
                    accessResult.ReadResult = readResult;
            }

            return Result.Success;
        }

        /* Connect
         */ 
        public Result Connect(string readerName, int port, out ApplicationConnectionState connectionState)
        {
            string whoami = "Connect";
            // stateChanged becomes true whenever connect returns without throwing, including when
            // it returns a failure result, so subscribers also hear about failed states.
            bool stateChanged = false;
            logTraceEntry(whoami);
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    result = connect(readerName, port, out connectionState);
                    stateChanged = true;
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                    // On an exception the out parameter is taken from Status.Connection so it is
                    // still assigned, and no event is raised.
                    connectionState = Status.Connection;
                    stateChanged = false;
                }
            }

            // The event is raised after apiLock is released, so handlers run without holding the
            // lock.
            if(stateChanged)
                raiseConnectionChanged(connectionState);

            logTraceLeave(whoami, result);
            return result;
        } /* Connect */

        /* Disconnect
         */ 
        public Result Disconnect()
        {
            string whoami = "Disconnect";
            logTraceEntry(whoami);
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    // The worker runs inside apiLock, so it cannot overlap with any other public
                    // call on this proxy that takes the same lock.
                    result = disconnect();
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                }
            }

            logTraceLeave(whoami, result);

            // Disconnected is raised only on Success; a failure result or an exception raises no
            // event.
            if (Result.Success == result)
            {
                raiseConnectionChanged(ApplicationConnectionState.Disconnected);
            }
            return result;
        } /* Disconnect */

        /* ClearSettings
         */ 
        public Result ClearSettings()
        {
            string whoami = "ClearSettings";
            logTraceEntry(whoami);
            // InternalError is only a starting value, because both the try and catch branches
            // overwrite result.
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    result = clearSettings();
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                }
            }

            logTraceLeave(whoami, result);
            return result;
        } /* ClearSettings */

        /* QueryFeatureSet
         */ 
        public Result QueryFeatureSet(out FeatureSet featureSet)
        {
            string whoami = "QueryFeatureSet";
            // The out value is set to null before the lock is taken, so an exception in the worker
            // leaves the caller with null.
            featureSet = null;
            logTraceEntry(whoami);
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    result = queryFeatureSet(out featureSet);
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                }
            }

            logTraceLeave(whoami, result);
            return result;
        } /* QueryFeatureSet */

        /* QueryStatus
         */ 
        public Result QueryStatus(StatusRefresh statusRefresh, out Status status)
        {
            string whoami = "QueryStatus";
            status = null;
            logTraceEntry(whoami);
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    // statusRefresh is passed straight to the worker; the proxy applies no check
                    // to it here.
                    result = queryStatus(statusRefresh, out status);
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                }
            }

            logTraceLeave(whoami, result);
            return result;
        } /* QueryStatus */

        /* QueryFactorySettings
         */ 
        public Result QueryFactorySettings(out Settings settings)
        {
            string whoami = "QueryFactorySettings";
            settings = null;
            logTraceEntry(whoami);
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    result = queryFactorySettings(out settings);
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                }
            }

            logTraceLeave(whoami, result);
            return result;
        } /* QueryFactorySettings */

        /* QuerySettings
         */ 
        public Result QuerySettings(out Settings settings)
        {
            string whoami = "QuerySettings";
            settings = null;
            logTraceEntry(whoami);
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    result = querySettings(out settings);
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                }
            }

            logTraceLeave(whoami, result);
            return result;
        } /* QuerySettings */

        /* ApplySettings
         */ 
        public Result ApplySettings(Settings settings)
        {
            string whoami = "ApplySettings";
            logTraceEntry(whoami);
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    // settings is handed to applySettings unchecked; any null or validation
                    // handling happens in that worker.
                    result = applySettings(settings);
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                }
            }

            logTraceLeave(whoami, result);
            return result;
        } /* ApplySettings */

        /* ApplyFactorySettings
         */ 
        public Result ApplyFactorySettings()
        {
            string whoami = "ApplyFactorySettings";
            logTraceEntry(whoami);
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    result = applyFactorySettings();
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                }
            }

            logTraceLeave(whoami, result);
            return result;
        } /* ApplyFactorySettings */

        /* ResumeEventsAndReports
         */ 
        public Result ResumeEventsAndReports()
        {
            string whoami = "ResumeEventsAndReports";
            logTraceEntry(whoami);
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    result = resumeEventsAndReports();
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                }
            }

            logTraceLeave(whoami, result);
            return result;
        } /* ResumeEventsAndReports */

        /* QueryTags
         */ 
        public Result QueryTags(int milliseconds, out TagReport tagReport)
        {
            string whoami = "QueryTags";
            tagReport = null;
            logTraceEntry(whoami);
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    // milliseconds is passed unchanged, with no range check at this level.
                    result = queryTags(milliseconds, out tagReport);
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                }
            }

            logTraceLeave(whoami, result);
            return result;
        } /* QueryTags */

        /* QueryTagReport
         */ 
        public Result QueryTagReport(out TagReport tagReport)
        {
            string whoami = "QueryTagReport";
            tagReport = null;
            logTraceEntry(whoami);
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    result = queryTagReport(out tagReport);
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                }
            }

            logTraceLeave(whoami, result);
            return result;
        } /* QueryTagReport */

        /* SetGpo
         */ 
        public Result SetGpo(int gpoPortNumber, bool level)
        {
            string whoami = "SetGpo";
            logTraceEntry(whoami);
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    // The port number and level are passed through unchecked; any range check is
                    // left to setGpo.
                    result = setGpo(gpoPortNumber, level);
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                }
            }

            logTraceLeave(whoami, result);
            return result;
        } /* SetGpo */

        /* Start
         */ 
        public Result Start()
        {
            string whoami = "Start";
            logTraceEntry(whoami);
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    // The public Start name maps onto startScanning, and Stop maps onto
                    // stopScanning in the same way.
                    result = startScanning();
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                }
            }

            logTraceLeave(whoami, result);
            return result;
        } /* Start */

        /* Stop
         */ 
        public Result Stop()
        {
            string whoami = "Stop";
            logTraceEntry(whoami);
            Result result = Result.InternalError;

            lock (apiLock)
            {
                try
                {
                    result = stopScanning();
                }
                catch (Exception ex)
                {
                    result = unhandledException(whoami, ex);
                }
            }

            logTraceLeave(whoami, result);
            return result;
        } /* Stop */

        private Result unhandledException(string whoami, Exception ex)
        {
            // The whole exception, including its ToString text, is logged under the caller's name,
            // and a fixed Result is returned so that worker exceptions become a code instead of
            // propagating.
            Log(LogLevel.Error, LogOrigin.Internal, "{0}: Unhandled exception: {1}", whoami, ex);
            return Result.UnhandledException;
        }

        //
        // ProgramUserBlock
        //
        private Result programUserBlock(ProgramUserBlockParams programUserBlockParams,
            out ProgramUserBlockResult programUserBlockResult)
        {
            // This is the same pipeline as lockTag, plus a verification step after the results are
            // assigned.
            ProgramUserBlockParams accessParams = new ProgramUserBlockParams(programUserBlockParams);
            ProgramUserBlockResult accessResult;
            RunPrimitiveSequenceParams accessSequenceParams;
            RunPrimitiveSequenceResult accessSequenceResult;

            var errors = makeErrorMessageReceiver();
            string whoami = "ProgramUserBlock";

            programUserBlockResult = null;

            // General readiness
            Result result = checkConnected(whoami);
            if (Result.Success != result)
                return result;
            result = checkAccessContext(whoami);
            if (Result.Success != result)
                return result;

            // Specific validity
            result = validateProgramUserBlock(accessParams, FeatureSet, errors);
            if (Result.Success != result)
                return result;

            // Construction
            result = createProgramUserBlockSequence(accessParams, out accessSequenceParams);
            if (Result.Success != result)
                return result;
            result = runPrimitiveSequence(accessSequenceParams, false, out accessSequenceResult);
            if (Result.Success != result)
                return result;

            // Results
            result = assignProgramUserBlockResults(accessSequenceResult, out accessResult);
            if (Result.Success != result)
                return result;
            // The verification Result decides whether the caller gets the result: on failure the
            // out parameter stays null, even though the sequence has already run on the tag.
            result = verifyProgramUserBlockResults(accessParams, accessResult);
            if (Result.Success != result)
                return result;
            programUserBlockResult = accessResult;

            return result;
        }

        private Result validateProgramUserBlock(ProgramUserBlockParams accessParams,
            FeatureSet featureSet, ErrorMessageReceiver errors)
        {
            bool isValid = true;

            Result result = validateCommonParams(accessParams, featureSet, errors);
            if(Result.Success != result)
                isValid = false;

            // ArgWriteData
            if (0 > accessParams.WordPointer)
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "WordPointer out of range ({0})", accessParams.WordPointer);
                isValid = false;
            }

            if (null != accessParams.NewUserBlock)
            {
                // Delimiters are stripped and the cleaned string is stored back, so the length
                // checks here and the write data built later all use the stripped form.
                accessParams.NewUserBlock = HexString.RemoveHexStringDelimiters(accessParams.NewUserBlock);
                result = HexString.ValidateHexStringContent(accessParams.NewUserBlock);
                if (Result.Success != result)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewUserBlock hex string contains invalid content");
                    isValid = false;
                }

                // Four hex characters make one 16-bit word. For example, "ABCD1234" (8 characters)
                // passes, while "ABC" (3 characters) fails.
                if (0 != accessParams.NewUserBlock.Length % 4)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewUserBlock must be word (16-bit) aligned");
                    isValid = false;
                }

                // 128 hex characters are 64 bytes, or 32 words, which is the largest block
                // accepted; a 132-character string fails.
                if (128 < accessParams.NewUserBlock.Length)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewUserBlock exceeds maximum word count ({0})",
                        accessParams.NewUserBlock.Length);
                    isValid = false;
                }
            }
            else
            {
                // A null block is rejected here. The sequence builder runs only after validation
                // succeeds, so it never reads Length on a null string.
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewUserBlock is a mandatory parameter and was omitted");
                isValid = false;
            }

            if (accessParams.IsBlockWriteUsed)
            {
                // Together with the next check, a count of 1 is always allowed, while 2 needs
                // IsMultiwordBlockWriteAvailable. A count of 3 with no multiword support produces
                // two errors. Neither check runs unless IsBlockWriteUsed is set.
                if (1 < accessParams.BlockWriteWordCount && !featureSet.IsMultiwordBlockWriteAvailable)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Multiword BlockWriteWordCount not available");
                    isValid = false;
                }

                if (1 != accessParams.BlockWriteWordCount && 2 != accessParams.BlockWriteWordCount)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Invalid BlockWriteWordCount specified ({0})",
                        accessParams.BlockWriteWordCount);
                    isValid = false;
                }
            }

            // ArgLockType
            if (LockType.None != accessParams.LockType && LockType.PermaLocked != accessParams.LockType)
            {
                // Only None and PermaLocked are accepted for a user block; any other LockType
                // member is rejected.
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Invalid value for LockType field ({0})",
                       accessParams.LockType);
                isValid = false;
            }

            // ArgBlockNumber
            if (LockType.PermaLocked == accessParams.LockType && 0 >= accessParams.BlockNumber)
            {
                // BlockNumber is 1-based and is checked only when permalocking, so 0 or a negative
                // value is ignored when LockType is None.
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "BlockNumber out of range ({0})",
                       accessParams.BlockNumber);
                isValid = false;
            }

            if (!isValid)
                return Result.InvalidSettings;
            else
                return Result.Success;
        } // end proc validateProgramUserBlock

        private Result createProgramUserBlockSequence(ProgramUserBlockParams accessParams,
            out RunPrimitiveSequenceParams accessSequenceParams)
        {
            // The primitives are added in a fixed order: write, then an optional read-back of the
            // same words, then an optional block permalock.
            accessSequenceParams = new RunPrimitiveSequenceParams(accessParams);

            // WriteUserMemory
            PrimitiveWriteParams writeParams = new PrimitiveWriteParams();
            writeParams.MemoryBank        = MemoryBank.User;
            writeParams.WordPointer       = accessParams.WordPointer;
            writeParams.WriteData         = accessParams.NewUserBlock;
            writeParams.IsBlockWriteUsed  = accessParams.IsBlockWriteUsed;
            // The block-write settings are forwarded unchanged; validation has already limited the
            // count to 1 or 2.
            writeParams.BlockWriteWordCount = accessParams.BlockWriteWordCount;
            accessSequenceParams.PrimitiveParams.Add(writeParams);

            // ReadUserMemory
            if (accessParams.IsWriteVerified)
            {
                PrimitiveReadParams readParams = new PrimitiveReadParams();
                readParams.MemoryBank  = MemoryBank.User;
                readParams.WordPointer = accessParams.WordPointer;
                // The read-back covers exactly the written words. For example, "0123ABCD" is 8
                // characters, giving 2 words read from the same WordPointer.
                readParams.WordCount   = accessParams.NewUserBlock.Length / 4;
                accessSequenceParams.PrimitiveParams.Add(readParams);
            }

            // BlockPermalock
            if (LockType.PermaLocked == accessParams.LockType)
            {
                PrimitiveSetBlockPermalockParams permalockParams = new PrimitiveSetBlockPermalockParams();
                permalockParams.MemoryBank   = MemoryBank.User;
                // BlockNumber is 1-based, so it is shifted to a 0-based index; validation
                // guarantees BlockNumber is at least 1 here.
                int blockIndex               = accessParams.BlockNumber - 1;
                // Each mask word covers 16 blocks. For example, BlockNumber 18 gives index 17, so
                // the pointer is 17 / 16 = 1.
                permalockParams.BlockPointer = blockIndex / 16;
                // Bits are assigned most-significant first within each word. Index 17 has 17 % 16
                // = 1, so the mask is 1 << 14 = 0x4000; BlockNumber 1 gives 0x8000.
                int mask                     = 1 << (15 - (blockIndex % 16));
                // "x4" formats four lowercase hex digits, so 0x4000 becomes "4000" and BlockNumber
                // 16 (mask 1 << 0) becomes "0001".
                permalockParams.BlockMask    = mask.ToString("x4");
                accessSequenceParams.PrimitiveParams.Add(permalockParams);
            }

            return Result.Success;
        } // end proc createProgramUserBlockSequence
    }
}
