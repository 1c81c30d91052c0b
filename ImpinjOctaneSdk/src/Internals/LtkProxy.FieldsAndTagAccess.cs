/*
 * Holds the state this partial proxy class shares across its parts, and exposes the tag-access
 * calls. Two queue-and-event pairs, one for responses and one for callbacks, use auto-reset
 * events, so each Set wakes one waiting thread and then clears itself. Every public method here
 * follows one wrapper. It nulls its out result, logs entry and takes apiLock so these calls run
 * one at a time. It then delegates to the lowercase private method of the same name and turns any
 * thrown exception into a Result through unhandledException. Finally it logs the result on leave
 * and returns it.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;

namespace Impinj.OctaneSdk.Internals
{
    public partial class LtkProxy
    {
        private Queue<Org.LLRP.LTK.LLRPV1.DataType.Message> responseQueue = new Queue<Org.LLRP.LTK.LLRPV1.DataType.Message>();
        /// <summary>
        /// Starts unsignalled, so a thread waiting on it blocks until a Set. The AutoReset mode
        /// resets it as soon as one waiter is released.
        /// </summary>
        private EventWaitHandle responseEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        private uint nextMessageId = 1000;
        /// <summary>
        /// A separate lock object from apiLock, so holding one does not block code that takes only
        /// the other.
        /// </summary>
        private System.Object transactionLock = new System.Object();
        /// <summary>
        /// Held for the whole of each public tag-access call below, so two of them on one proxy
        /// cannot interleave their steps.
        /// </summary>
        private System.Object apiLock = new System.Object();
        public SpeedwayReader Reader = null;
        private LtkConnection readerConn = null;
        private bool divertReportsToResponseQueue = false;

        private bool isReceiverThreadRunning = false;
        private bool isReceiverThreadStopPending = false;
        private bool isReceiverThreadAbortPending = false;

        private bool disconnectInProgress = false;
        private bool lostConnection = false;

        private long timeCorrectionInMicroseconds = 0;
        private bool applyTimeCorrection = false;

        public Status Status = new Status();
        public FeatureSet FeatureSet = null;
        public Settings Settings = null;

        private Queue<Org.LLRP.LTK.LLRPV1.DataType.Message> callbackQueue = new Queue<Org.LLRP.LTK.LLRPV1.DataType.Message>();
        /// <summary>
        /// Pairs with callbackQueue the same way responseEvent pairs with responseQueue: it starts
        /// unsignalled and resets after releasing one waiter.
        /// </summary>
        private EventWaitHandle callbackEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        private Thread callbackThreadId = null;
        private bool isCallbackThreadRunning = false;
        private bool isCallbackThreadStopPending = false;
        private bool isCallbackThreadAbortPending = false;

        /// <summary>
        /// Keyed by Type, so at most one handler delegate is stored per message type.
        /// </summary>
        private Dictionary<Type, EventHandler<RawMessageHandler>> rawMessageHandlers = new Dictionary<Type, EventHandler<RawMessageHandler>>();

        /// <summary>
        /// Stores the reader before initializeTransactLayer runs, so that setup can already see
        /// Reader.
        /// </summary>
        public LtkProxy(SpeedwayReader reader)
        {
            Reader = reader;
            initializeTransactLayer();
        }

        // ---------------------------------------------- PUBLIC API  -----------------------------------------------

        public Result KillTag(KillTagParams killTagParams, out KillTagResult killTagResult)
        {
            string apiName = "KillTag";
            // Cleared before the lock is taken, so the caller gets null and not a stale value
            // whenever the call fails before the inner method assigns it.
            killTagResult = null;
            logTraceEntry(apiName);

            Result result;

            lock (apiLock)
            {
                try
                {
                    // The out value is passed by reference, so the caller sees whatever the inner
                    // method last assigned, including null when it returned early.
                    result = killTag(killTagParams, out killTagResult);
                }
                catch (Exception ex)
                {
                    // Any exception from the inner call becomes a Result here instead of
                    // propagating, so callers of this method only ever get a Result back.
                    result = unhandledException(apiName, ex);
                }
            }

            // Logged after the lock has been released, so tracing does not extend the time other
            // API calls wait.
            logTraceLeave(apiName, result);
            return result;
        }

        /// <summary>
        /// Same wrapper as KillTag: null the out value, trace, lock, delegate, map exceptions to a
        /// Result, then trace the result.
        /// </summary>
        public Result LockTag(LockTagParams lockTagParams, out LockTagResult lockTagResult)
        {
            string apiName = "LockTag";
            lockTagResult = null;
            logTraceEntry(apiName);

            Result result;

            lock (apiLock)
            {
                try
                {
                    result = lockTag(lockTagParams, out lockTagResult);
                }
                catch (Exception ex)
                {
                    result = unhandledException(apiName, ex);
                }
            }

            logTraceLeave(apiName, result);
            return result;
        }

        /// <summary>
        /// Same wrapper as KillTag, around the access-password write.
        /// </summary>
        public Result ProgramAccessPassword(ProgramAccessPasswordParams programAccessPasswordParams, out ProgramAccessPasswordResult programAccessPasswordResult)
        {
            string apiName = "ProgramAccessPassword";
            programAccessPasswordResult = null;
            logTraceEntry(apiName);

            Result result;

            lock (apiLock)
            {
                try
                {
                    result = programAccessPassword(programAccessPasswordParams, out programAccessPasswordResult);
                }
                catch (Exception ex)
                {
                    result = unhandledException(apiName, ex);
                }
            }

            logTraceLeave(apiName, result);
            return result;
        }

        /// <summary>
        /// Same wrapper as KillTag, around the kill-password write.
        /// </summary>
        public Result ProgramKillPassword(ProgramKillPasswordParams programKillPasswordParams, out ProgramKillPasswordResult programKillPasswordResult)
        {
            string apiName = "ProgramKillPassword";
            programKillPasswordResult = null;
            logTraceEntry(apiName);

            Result result;

            lock (apiLock)
            {
                try
                {
                    result = programKillPassword(programKillPasswordParams, out programKillPasswordResult);
                }
                catch (Exception ex)
                {
                    result = unhandledException(apiName, ex);
                }
            }

            logTraceLeave(apiName, result);
            return result;
        }

        /// <summary>
        /// Same wrapper as KillTag, around programEpc.
        /// </summary>
        public Result ProgramEpc(ProgramEpcParams programEpcParams, out ProgramEpcResult programEpcResult)
        {
            string apiName = "ProgramEpc";
            programEpcResult = null;
            logTraceEntry(apiName);

            Result result;

            lock (apiLock)
            {
                try
                {
                    result = programEpc(programEpcParams, out programEpcResult);
                }
                catch (Exception ex)
                {
                    result = unhandledException(apiName, ex);
                }
            }

            logTraceLeave(apiName, result);
            return result;
        }

        /// <summary>
        /// Same wrapper as KillTag, around programUserBlock.
        /// </summary>
        public Result ProgramUserBlock(ProgramUserBlockParams programUserBlockParams, out ProgramUserBlockResult programUserBlockResult)
        {
            string apiName = "ProgramUserBlock";
            programUserBlockResult = null;
            logTraceEntry(apiName);

            Result result;

            lock (apiLock)
            {
                try
                {
                    result = programUserBlock(programUserBlockParams, out programUserBlockResult);
                }
                catch (Exception ex)
                {
                    result = unhandledException(apiName, ex);
                }
            }

            logTraceLeave(apiName, result);
            return result;
        }
    }
}
