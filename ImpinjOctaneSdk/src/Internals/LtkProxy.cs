/*
 * Logs on behalf of the owning reader, and runs one pass of tag access primitives (read, write,
 * lock, kill, block permalock, QT config) against a connected reader. runPrimitiveSequence first
 * checks that the reader is connected and that an access can start. It snapshots the current
 * Settings and can validate the request. It then builds an ADD_ACCESSSPEC and an ADD_ROSPEC,
 * resets the reader, and adds, enables and starts those specs. It turns the returned access report
 * into per-primitive results and finally restores the saved settings. Each validator adds a
 * message to the shared ErrorMessageReceiver for every problem it finds, so one call reports all
 * bad fields, and returns InvalidSettings if there was at least one.
 */
using System;
using System.Linq;

using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;
using Impinj.OctaneSdk.Generated;

namespace Impinj.OctaneSdk.Internals
{
    using Generated;

    /// <summary>
    /// Low-level transceiver class.
    /// Performs requests to send data through transport so as to engage
    /// the LLRP protocol, and matches the responses to the requests.
    /// </summary>
    public partial class LtkProxy
    {
        #region Logging
        /// <summary>
        /// Raise a log event on behalf of the LTK proxy.
        /// </summary>
        /// <param name="level">log level</param>
        /// <param name="origin">log origin category</param>
        /// <param name="format">log entry format</param>
        /// <param name="args">log entry format arguments</param>
        public void Log(LogLevel level, LogOrigin origin, string format, params object[] args)
        {
            // The entry is built, and the format arguments are formatted, only when the requested
            // level compares less than or equal to Reader.LogLevel; otherwise the call does
            // nothing and OnLogging is not raised.
            if (Reader.LogLevel >= level)
            {
                LogEntry log = new LogEntry();

                log.ReaderIdentity = Reader.ReaderIdentity;
                log.Timestamp = DateTime.Now;
                log.Level = level;
                log.Origin = origin;
                // String.Format throws FormatException when the format string refers to an
                // argument index that args does not supply, and that exception escapes Log.
                log.Message = String.Format(format, args);

                // The event args take their identity and timestamp from the entry itself, so a
                // subscriber sees the same values on both objects.
                LoggingEventArgs e = new LoggingEventArgs();

                e.ReaderIdentity = log.ReaderIdentity;
                e.Timestamp = log.Timestamp;
                e.Entry = log;

                // Delivery to subscribers is left to the reader's OnLogging; this proxy only
                // builds the entry.
                Reader.OnLogging(e);
            }
        }

        /// <summary>
        /// Trace helpers pair an Enter line with a Leave line; whence names the caller, and the
        /// Leave form also records the Result the method returned.
        /// </summary>
        private void logTraceEntry(string whoami, string whence)
        {
            Log(LogLevel.Trace, LogOrigin.LtkProxy, "Enter {0} from {1}", whoami, whence);
        }

        private void logTraceLeave(string whoami, string whence, Result result)
        {
            Log(LogLevel.Trace, LogOrigin.LtkProxy, "Leave {0} back to {1} result={2}", whoami, whence, result);
        }

        private void logTraceEntry(string whoami)
        {
            Log(LogLevel.Trace, LogOrigin.LtkProxy, "Enter {0}", whoami);
        }

        private void logTraceLeave(string whoami, Result result)
        {
            Log(LogLevel.Trace, LogOrigin.LtkProxy, "Leave {0} result={1}", whoami, result);
        }

        private ErrorMessageReceiver makeErrorMessageReceiver()
        {
            // A new receiver is made per call, so each access run collects its messages in its own
            // object.
            return new ProxyErrorMessageReceiver(this);
        }
        #endregion

        #region Access
        /// <summary>
        /// Returns Success only when every step succeeds: checks, validation, message building,
        /// reset, add, enable, start, a non-null report and result mapping. On any failure the out
        /// value stays null and the first failing step's Result is returned.
        /// </summary>
        private Result runPrimitiveSequence(
            RunPrimitiveSequenceParams runPrimitiveSequenceParams,
            bool isValidationRequired,
            out RunPrimitiveSequenceResult runPrimitiveSequenceResult)
        {
            string whoami = "RunPrimitiveSequence";
            // Every later step reads accessParams, the object built from the argument, and not the
            // argument itself.
            RunPrimitiveSequenceParams accessParams = new RunPrimitiveSequenceParams(runPrimitiveSequenceParams);
            RunPrimitiveSequenceResult accessResult = null;
            ErrorMessageReceiver errors = makeErrorMessageReceiver();
            MSG_RO_ACCESS_REPORT accessReport = null;
            // Cleared up front so that each early return leaves the caller with null rather than
            // an unassigned out value.
            runPrimitiveSequenceResult = null;
            
            Result result;
            // These two checks return before the settings snapshot is taken; nothing on the reader
            // has changed yet, so there is nothing to restore.
            result = checkConnectedAndReady(whoami);

            if (Result.Success != result)
            {
                return result;
            }

            result = checkAccessContext(whoami);
            if (Result.Success != result)
            {
                return result;
            }

            // Snapshot taken before resetToFactoryDefaults changes the reader; it is written back
            // near the end whether the run succeeded or failed.
            Settings savedSettings = new Settings(Settings);

            // With isValidationRequired false, the request goes straight to message building
            // without the field checks or the hex normalization the validators perform.
            if (isValidationRequired)
            {
                result = validatePrimitiveSequence(accessParams, FeatureSet, errors);
                if (Result.Success != result)
                {
                    return result;
                }
            }

            MSG_ADD_ACCESSSPEC req_ADD_ACCESSSPEC;
            // Both request messages are built before anything is sent. A build failure therefore
            // returns without touching the reader's configuration, which is why no restore is
            // needed on these paths.
            result = create_ADD_ACCESSSPEC(accessParams, FeatureSet, out req_ADD_ACCESSSPEC, errors);
            if (Result.Success != result)
            {
                return result;
            }

            MSG_ADD_ROSPEC req_ADD_ROSPEC;
            result = create_ADD_ROSPEC(accessParams, FeatureSet, out req_ADD_ROSPEC, errors);
            
            if (Result.Success != result)
            {
                return result;
            }

            // From here each step runs only if the previous one returned Success, so the first
            // failure's Result is carried unchanged to the restore logic at the end.
            result = resetToFactoryDefaults(whoami);

            if (Result.Success == result)
            {
                result = Transact_ADD_ACCESSSPEC(whoami, req_ADD_ACCESSSPEC);
            }
            if (Result.Success == result)
            {
                result = Transact_ADD_ROSPEC(whoami, req_ADD_ROSPEC);
            }
            if (Result.Success == result)
            {
                MSG_ENABLE_ACCESSSPEC req_ENABLE_ACCESSSPEC =
                    new MSG_ENABLE_ACCESSSPEC();
                // The spec IDs come from the messages built above, so enabling and starting target
                // exactly the specs that were just added.
                req_ENABLE_ACCESSSPEC.AccessSpecID =
                    req_ADD_ACCESSSPEC.AccessSpec.AccessSpecID;

                result = Transact_ENABLE_ACCESSSPEC(whoami, req_ENABLE_ACCESSSPEC);
            }
            if (Result.Success == result)
            {
                MSG_ENABLE_ROSPEC req_ENABLE_ROSPEC =
                    new MSG_ENABLE_ROSPEC();
                req_ENABLE_ROSPEC.ROSpecID = req_ADD_ROSPEC.ROSpec.ROSpecID;

                result = Transact_ENABLE_ROSPEC(whoami, req_ENABLE_ROSPEC);
            }

            if (Result.Success == result)
            {
                MSG_START_ROSPEC req_START_ROSPEC =
                    new MSG_START_ROSPEC();
                req_START_ROSPEC.ROSpecID = req_ADD_ROSPEC.ROSpec.ROSpecID;

                // Starts the ROSpec and waits up to accessParams.TimeoutInMs for the access report
                // that the run produces.
                result = Transact_ExecuteSequence(
                    whoami,
                    accessParams.TimeoutInMs,
                    req_START_ROSPEC,
                    out accessReport);
            }
            if (Result.Success == result)
            {
                // A successful transaction that yields no report is still treated as a failure,
                // because there are no results to map.
                if (null == accessReport)
                {
                    result = Result.Error;
                }
            }
            if (Result.Success == result)
            {
                // Maps the report back onto the primitives in accessParams; only if this succeeds
                // is the result handed to the caller.
                result = assignPrimitiveResults(accessParams, accessReport, out accessResult, errors);
            }
            if (Result.Success == result)
            {
                runPrimitiveSequenceResult = accessResult;
            }
            // Runs on both paths. Its return value is ignored and it overwrites accessReport,
            // whose contents were already consumed above.
            Transact_GET_REPORT(whoami, out accessReport);
            // On success, a failure to restore settings becomes the method's result. On failure,
            // the restore is still attempted but the earlier error is kept.
            if (Result.Success == result)
            {
                result = changeSettings(whoami, savedSettings);
            }
            else
            {
                changeSettings(whoami, savedSettings);
            }

            return result;
        }

        /// <summary>
        /// Checks the common parameters, then each primitive by its runtime type. It does not stop
        /// at the first problem, so errors receives a message for every bad field. For example, a
        /// valid read followed by a kill with a null KillPassword adds one message and returns
        /// InvalidSettings.
        /// </summary>
        private Result validatePrimitiveSequence(
            RunPrimitiveSequenceParams accessParams,
            FeatureSet featureSet,
            ErrorMessageReceiver errors)
        {
            bool isSuccessful = true;

            Result result = validateCommonParams(accessParams, FeatureSet, errors);

            if (Result.Success != result)
            {
                isSuccessful = false;
            }

            // An empty list is an error; the loop below then runs zero times and InvalidSettings
            // is returned.
            if (0 == accessParams.PrimitiveParams.Count)
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "At least one operation must be specified");
                isSuccessful = false;
            }

            foreach (var operationParams in accessParams.PrimitiveParams)
            {
                // result is reset for each item. Each block below tries one type with as and
                // validates only on a match. An item of none of these types, or a null item,
                // leaves result at Success and does not fail validation.
                result = Result.Success;
                {
                    PrimitiveGetBlockPermalockParams getBlockPermalockParams =
                        operationParams as PrimitiveGetBlockPermalockParams;

                    if (null != getBlockPermalockParams)
                    {
                        result = validateGetBlockPermalockParams(getBlockPermalockParams, FeatureSet, errors);
                    }
                }
                {
                    PrimitiveGetQtConfigParams getQtConfigParams =
                        operationParams as PrimitiveGetQtConfigParams;

                    if (null != getQtConfigParams)
                    {
                        result = validateGetQtConfigParams(getQtConfigParams, FeatureSet, errors);
                    }
                }
                {
                    PrimitiveKillParams killParams =
                        operationParams as PrimitiveKillParams;

                    if (null != killParams)
                    {
                        result = validateKillParams(killParams, FeatureSet, errors);
                    }
                }
                {
                    PrimitiveLockParams lockParams =
                        operationParams as PrimitiveLockParams;

                    if (null != lockParams)
                    {
                        result = validateLockParams(lockParams, FeatureSet, errors);
                    }
                }
                {
                    PrimitiveReadParams readParams =
                        operationParams as PrimitiveReadParams;

                    if (null != readParams)
                    {
                        result = validateReadParams(readParams, FeatureSet, errors);
                    }
                }
                {
                    PrimitiveSetBlockPermalockParams setBlockPermalockParams =
                        operationParams as PrimitiveSetBlockPermalockParams;

                    if (null != setBlockPermalockParams)
                    {
                        result = validateSetBlockPermalockParams(setBlockPermalockParams, FeatureSet, errors);
                    }
                }
                {
                    PrimitiveSetQtConfigParams setQtConfigParams =
                        operationParams as PrimitiveSetQtConfigParams;

                    if (null != setQtConfigParams)
                    {
                        result = validateSetQtConfigParams(setQtConfigParams, FeatureSet, errors);
                    }
                }
                {
                    PrimitiveWriteParams writeParams =
                        operationParams as PrimitiveWriteParams;

                    if (null != writeParams)
                    {
                        result = validateWriteParams(writeParams, FeatureSet, errors);
                    }
                }

                // A failure in any one item fails the whole sequence, but the loop continues so
                // that later items still report their own errors.
                if (Result.Success != result)
                {
                    isSuccessful = false;
                }
            }

            if (!isSuccessful)
            {
                return Result.InvalidSettings;
            }

            return Result.Success;
        }

        /// <summary>
        /// Accepts only the User bank, a non-negative BlockPointer, and a BlockRange of exactly 1.
        /// For example, a BlockRange of 0 or 2 is rejected by the range test below.
        /// </summary>
        private Result validateGetBlockPermalockParams(
            PrimitiveGetBlockPermalockParams getBlockPermalockParams,
            FeatureSet featureSet,
            ErrorMessageReceiver errors)
        {
            bool isSuccessful = true;

            if (MemoryBank.User != getBlockPermalockParams.MemoryBank)
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for GetBlockPermalock MemoryBank field ({0})",
                    getBlockPermalockParams.MemoryBank);
                isSuccessful = false;
            }

            if (0 > getBlockPermalockParams.BlockPointer)
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for GetBlockPermalock BlockPointer field ({0})",
                    getBlockPermalockParams.BlockPointer);
                isSuccessful = false;
            }

            // The two bounds together leave 1 as the only accepted value.
            if (0 >= getBlockPermalockParams.BlockRange ||
                1 < getBlockPermalockParams.BlockRange)
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for GetBlockPermalock BlockRange field ({0})",
                    getBlockPermalockParams.BlockRange);
                isSuccessful = false;
            }

            if (!isSuccessful)
            {
                return Result.InvalidSettings;
            }

            return Result.Success;
        }

        /// <summary>
        /// Has no fields to check, so every GetQtConfig primitive passes.
        /// </summary>
        private Result validateGetQtConfigParams(
            PrimitiveGetQtConfigParams getQtConfigParams,
            FeatureSet featureSet,
            ErrorMessageReceiver errors)
        {
            return Result.Success;
        }

        /// <summary>
        /// A kill needs a KillPassword of exactly eight hex characters, that is 32 bits. The
        /// password is normalized in place on the params object before it is checked.
        /// </summary>
        private Result validateKillParams(
            PrimitiveKillParams killParams,
            FeatureSet featureSet,
            ErrorMessageReceiver errors)
        {
            bool isSuccessful = true;

            Result result;

            if (null != killParams.KillPassword)
            {
                // normalize string representation
                killParams.KillPassword =
                    HexString.RemoveHexStringDelimiters(killParams.KillPassword);

                result = HexString.ValidateHexStringContent(killParams.KillPassword);
                if (Result.Success != result)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "KillPassword string contains invalid content");
                    isSuccessful = false;
                }

                // The length is measured after delimiters are removed, so only the hex digits
                // count toward the eight.
                if (8 != killParams.KillPassword.Length)
                {
                    errors.Add(
                        LogLevel.Error,
                        LogOrigin.ApiInput,
                        "KillPassword length is out of range ({0})",
                        killParams.KillPassword.Length);
                    isSuccessful = false;
                }
            }
            else
            {
                // A missing password is reported and no other checks run for this primitive.
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "KillPassword is a mandatory parameter and was omitted");
                isSuccessful = false;
            }

            if (!isSuccessful)
            {
                return Result.InvalidSettings;
            }

            return Result.Success;
        }

        /// <summary>
        /// Each of the five lock fields must be a defined LockType. lockCount counts the fields
        /// that are not None, and at least one is required. For example, setting only
        /// LockUserMemory gives a count of 1 and passes, while leaving all five at None fails.
        /// </summary>
        private Result validateLockParams(
            PrimitiveLockParams lockParams,
            FeatureSet featureSet,
            ErrorMessageReceiver errors)
        {
            int lockCount = 0;
            bool isSuccessful = true;

            LockType lockType = lockParams.LockAccessPassword;

            // Enum.IsDefined rejects integers cast to LockType that match no named member. Such a
            // value is reported but still counts toward lockCount, because it is not None.
            if (!Enum.IsDefined(typeof(LockType), lockType))
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for LockAccessPassword field ({0})",
                    lockType);
                isSuccessful = false;
            }
            if ((LockType.None != lockType))
            {
                ++lockCount;
            }

            lockType = lockParams.LockKillPassword;

            if (!Enum.IsDefined(typeof(LockType), lockType))
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for LockKillPassword field ({0})",
                    lockType);
                isSuccessful = false;
            }
            if ((LockType.None != lockType))
            {
                ++lockCount;
            }

            lockType = lockParams.LockEpcMemory;

            if (!Enum.IsDefined(typeof(LockType), lockType))
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for LockEpc field ({0})",
                    lockType);
                isSuccessful = false;
            }
            if ((LockType.None != lockType))
            {
                ++lockCount;
            }

            lockType = lockParams.LockTidMemory;

            if (!Enum.IsDefined(typeof(LockType), lockType))
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for LockTid field ({0})",
                    lockType);
                isSuccessful = false;
            }
            if ((LockType.None != lockType))
            {
                ++lockCount;
            }

            lockType = lockParams.LockUserMemory;

            if (!Enum.IsDefined(typeof(LockType), lockType))
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for LockUser field ({0})",
                    lockType);
                isSuccessful = false;
            }
            if ((LockType.None != lockType))
            {
                ++lockCount;
            }

            // Checked after all five fields, so an all-None request is reported alongside any enum
            // errors.
            if (0 == lockCount)
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "At least one memory bank must be locked");
                isSuccessful = false;
            }

            if (!isSuccessful)
            {
                return Result.InvalidSettings;
            }

            return Result.Success;
        }

        /// <summary>
        /// Checks a read: the bank must be a named MemoryBank, WordPointer must be non-negative,
        /// and WordCount must fall between 1 and 32 inclusive. For example, 32 passes while 0 and
        /// 33 fail.
        /// </summary>
        private Result validateReadParams(
            PrimitiveReadParams readParams,
            FeatureSet featureSet,
            ErrorMessageReceiver errors)
        {
            bool isSuccessful = true;

            if (!Enum.IsDefined(typeof(MemoryBank), readParams.MemoryBank))
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for Read MemoryBank field ({0})",
                    readParams.MemoryBank);
                isSuccessful = false;
            }

            if (0 > readParams.WordPointer)
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Read WordPointer out of range ({0})",
                    readParams.WordPointer);
                isSuccessful = false;
            }

            if (0 >= readParams.WordCount ||
                readParams.WordCount > 32)
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Read WordCount out of range ({0})",
                    readParams.WordCount);
                isSuccessful = false;
            }

            if (!isSuccessful)
            {
                return Result.InvalidSettings;
            }

            return Result.Success;
        }

        /// <summary>
        /// SetBlockPermalock allows only the User bank and a non-negative BlockPointer. It needs a
        /// BlockMask that, after normalization in place, is valid hex whose length is a multiple of
        /// four characters and at most four.
        /// </summary>
        private Result validateSetBlockPermalockParams(
            PrimitiveSetBlockPermalockParams setBlockPermalockParams,
            FeatureSet featureSet,
            ErrorMessageReceiver errors)
        {
            bool isSuccessful = true;

            Result result;

            if (MemoryBank.User != setBlockPermalockParams.MemoryBank)
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for SetBlockPermalock MemoryBank field ({0})",
                    setBlockPermalockParams.MemoryBank);
                isSuccessful = false;
            }

            if (0 > setBlockPermalockParams.BlockPointer)
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for SetBlockPermalock BlockPointer field ({0})",
                    setBlockPermalockParams.BlockPointer);
                isSuccessful = false;
            }

            if (null != setBlockPermalockParams.BlockMask)
            {
                // normalize string representation
                setBlockPermalockParams.BlockMask =
                    HexString.RemoveHexStringDelimiters(setBlockPermalockParams.BlockMask);

                result = HexString.ValidateHexStringContent(setBlockPermalockParams.BlockMask);
                if (Result.Success != result)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "SetBlockPermalock BlockMask string contains invalid content");
                    isSuccessful = false;
                }

                // Four hex characters make one 16-bit word, so a length such as 6 fails here.
                if (0 != setBlockPermalockParams.BlockMask.Length % 4)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "SetBlockPermalock BlockMask must be word (16-bit) aligned");
                    isSuccessful = false;
                }

                // Together with the alignment check, this allows a mask of at most one word. For
                // example, "FFFF" passes, while "FFFFFFFF" has a length of 8 and is rejected.
                if (4 < setBlockPermalockParams.BlockMask.Length)
                {
                    errors.Add(
                        LogLevel.Error,
                        LogOrigin.ApiInput,
                        "SetBlockPermalock BlockMask exceeds maximum word count {0}",
                        setBlockPermalockParams.BlockMask.Length);
                    isSuccessful = false;
                }
            }
            else
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "SetBlockPermalock BlockMask is a mandatory parameter and was omitted");
                isSuccessful = false;
            }

            if (!isSuccessful)
            {
                return Result.InvalidSettings;
            }

            return Result.Success;
        }

        /// <summary>
        /// Each of DataProfile, AccessRange and Persistence must be a named member of its enum and
        /// must not be Unknown, so a request that leaves any of them at Unknown fails.
        /// </summary>
        private Result validateSetQtConfigParams(
            PrimitiveSetQtConfigParams setQtConfigParams,
            FeatureSet featureSet,
            ErrorMessageReceiver errors)
        {
            bool isSuccessful = true;

            if (!Enum.IsDefined(typeof(QtDataProfile), setQtConfigParams.DataProfile) ||
                QtDataProfile.Unknown == setQtConfigParams.DataProfile)
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for SetQtConfig DataProfile field ({0})",
                    setQtConfigParams.DataProfile);
                isSuccessful = false;
            }

            if (!Enum.IsDefined(typeof(QtAccessRange), setQtConfigParams.AccessRange) ||
                QtAccessRange.Unknown == setQtConfigParams.AccessRange)
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for SetQtConfig AccessRange field ({0})",
                    setQtConfigParams.AccessRange);
                isSuccessful = false;
            }

            if (!Enum.IsDefined(typeof(QtPersistence), setQtConfigParams.Persistence) ||
                QtPersistence.Unknown == setQtConfigParams.Persistence)
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for SetQtConfig Persistence field ({0})",
                    setQtConfigParams.Persistence);
                isSuccessful = false;
            }

            if (!isSuccessful)
            {
                return Result.InvalidSettings;
            }

            return Result.Success;
        }

        /// <summary>
        /// Checks a write: the bank must be named, WordPointer must be non-negative, and the
        /// BlockWrite options and WriteData must follow the rules below. WriteData is normalized in
        /// place like the other hex fields.
        /// </summary>
        private Result validateWriteParams(
            PrimitiveWriteParams writeParams,
            FeatureSet featureSet,
            ErrorMessageReceiver errors)
        {
            bool isSuccessful = true;

            Result result;

            if (!Enum.IsDefined(typeof(MemoryBank), writeParams.MemoryBank))
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Invalid value for Write MemoryBank field ({0})",
                    writeParams.MemoryBank);
                isSuccessful = false;
            }

            if (0 > writeParams.WordPointer)
            {
                errors.Add(
                    LogLevel.Error,
                    LogOrigin.ApiInput,
                    "Write WordPointer out of range ({0})",
                    writeParams.WordPointer);
                isSuccessful = false;
            }

            // BlockWriteWordCount is checked only when block write is used; otherwise its value is
            // ignored.
            if (writeParams.IsBlockWriteUsed)
            {
                // This check uses the featureSet parameter. A count of 2 needs multiword block
                // write support, and a count of 3 without that support triggers both this error
                // and the range error below.
                if (1 < writeParams.BlockWriteWordCount &&
                    !featureSet.IsMultiwordBlockWriteAvailable)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Multiword BlockWriteWordCount not available");
                    isSuccessful = false;
                }

                // Only 1 and 2 are accepted, whatever the feature set allows.
                if (1 != writeParams.BlockWriteWordCount && 2 != writeParams.BlockWriteWordCount)
                {
                    errors.Add(
                        LogLevel.Error,
                        LogOrigin.ApiInput,
                        "Write BlockWriteWordCount out of range ({0})",
                        writeParams.BlockWriteWordCount);
                    isSuccessful = false;
                }
            }

            if (null != writeParams.WriteData)
            {
                // normalize string representation
                writeParams.WriteData =
                    HexString.RemoveHexStringDelimiters(writeParams.WriteData);

                result = HexString.ValidateHexStringContent(writeParams.WriteData);
                if (Result.Success != result)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Write WriteData string contains invalid content");
                    isSuccessful = false;
                }

                // WriteData must be whole 16-bit words, which is four hex characters each. For
                // example, "ABCDEF" (6 characters) fails.
                if (0 != writeParams.WriteData.Length % 4)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Write WriteData must be word (16-bit) aligned");
                    isSuccessful = false;
                }

                // 128 hex characters make 32 words, the largest write accepted. A 132-character
                // string would be rejected here.
                if (128 < writeParams.WriteData.Length)
                {
                    errors.Add(
                        LogLevel.Error,
                        LogOrigin.ApiInput,
                        "Write WriteData exceeds maximum word count {0}",
                        writeParams.WriteData.Length);
                    isSuccessful = false;
                }
            }
            else
            {
                // WriteData is mandatory. When it is null, only this message is added for the data
                // and the hex checks are skipped.
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Write WriteData is a mandatory parameter and was omitted");
                isSuccessful = false;
            }

            if (!isSuccessful)
            {
                return Result.InvalidSettings;
            }

            return Result.Success;
        }
        #endregion
    }
}
