/*
 * Converts LLRP access operation results into SDK primitive results, manages the reader's settings
 * lifecycle, and runs the ProgramUserMemory access command. The assign*Result methods each fill in
 * one entry of a RunPrimitiveSequenceResult and can downgrade the overall result of that
 * container. The settings methods share this.Settings, this.Status and this.FeatureSet: every path
 * that changes the reader first resets it to factory defaults, which clears this.Settings and the
 * status. A settings change then sends SET_READER_CONFIG, ADD_ROSPEC and ENABLE_ROSPEC in that
 * order. ProgramUserMemory validates its parameters, builds a write, optional read and optional
 * lock sequence, runs it, collects the typed results and then compares the read-back data with
 * what was written.
 */
using System;
using System.Linq;

using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;
using Org.LLRP.LTK.LLRPV1.Impinj;
using OctaneSdk=Impinj.OctaneSdk;
using System.Xml.Serialization;


namespace Impinj.OctaneSdk.Internals
	{
	#region LtkProxy
	public partial class LtkProxy
		{
        /// <summary>
        /// Translates a kill op spec result into a primitive kill result and adds it
        /// to the access result container; a failed kill marks the whole access as failed.
        /// </summary>
        /// <param name="accessResult">Access result container</param>
        /// <param name="resultParam">LTK-DotNET parameter to process</param>
        /// <param name="errors">error message receiver</param>
        private Result assignKillResult(RunPrimitiveSequenceResult accessResult, IParameter resultParam, ErrorMessageReceiver errors)
            {
            // The primitive result is created before any checks and is always appended at the end,
            // so even a null or unexpected parameter takes a slot in PrimitiveResult. When
            // resultParam is null, no Result is assigned and the container's overall result is
            // left as it was.
            PrimitiveKillResult primitiveKillResult = new PrimitiveKillResult();
            if (null != resultParam)
                {
                // A parameter of some other LLRP type gives null here and falls through to the
                // InternalError branch, not to the switch.
                PARAM_C1G2KillOpSpecResult successParam = resultParam as PARAM_C1G2KillOpSpecResult;
                if (null != successParam)
                    {
                    // Each LLRP kill status maps to the AccessResult of the same meaning; any
                    // value not listed, including one added by a newer LTK, becomes the generic
                    // Error.
                    switch (successParam.Result)
                        {
                        case ENUM_C1G2KillResultType.Success:
                            primitiveKillResult.Result = AccessResult.Success;
                            break;
                        case ENUM_C1G2KillResultType.Zero_Kill_Password_Error:
                            primitiveKillResult.Result = AccessResult.ZeroKillPassword;
                            break;
                        case ENUM_C1G2KillResultType.Insufficient_Power:
                            primitiveKillResult.Result = AccessResult.InsufficientPower;
                            break;
                        case ENUM_C1G2KillResultType.Non_Specific_Tag_Error:
                            primitiveKillResult.Result = AccessResult.NonSpecificTagError;
                            break;
                        case ENUM_C1G2KillResultType.No_Response_From_Tag:
                            primitiveKillResult.Result = AccessResult.NoResponseFromTag;
                            break;
                        case ENUM_C1G2KillResultType.Non_Specific_Reader_Error:
                            primitiveKillResult.Result = AccessResult.NonSpecificReaderError;
                            break;
                        default:
                            primitiveKillResult.Result = AccessResult.Error;
                            break;
                        }
                    // Only the overall result is downgraded here, never upgraded. If several
                    // primitives fail, each failing call overwrites accessResult.Result, so the
                    // one processed last decides which *Failure value the caller sees.
                    if (AccessResult.Success != primitiveKillResult.Result)
                        {
                        accessResult.Result = AccessResult.KillFailure;
                        }
                    }
                else
                    {
                    // A type mismatch is recorded on this primitive and logged, but the overall
                    // result is not changed to KillFailure.
                    primitiveKillResult.Result = AccessResult.InternalError;
                    errors.Add(LogLevel.Error, LogOrigin.OctaneSdkLibrary, "Expected result {0} but got result {1}", typeof(PARAM_C1G2KillOpSpecResult), resultParam.GetType());
                    }
                }
            accessResult.PrimitiveResult.Add(primitiveKillResult);
            // Returns Success even for failed or mismatched kills; the outcome is carried only
            // through primitiveKillResult.Result and accessResult.Result.
            return Result.Success;
            }
        /// <summary>
        /// Translates a lock op spec result into a primitive lock result and adds it
        /// to the access result container; a failed lock marks the whole access as failed.
        /// </summary>
        /// <param name="accessResult">Access result container</param>
        /// <param name="resultParam">LTK-DotNET parameter to process</param>
        /// <param name="errors">error message receiver</param>
        private Result assignLockResult(RunPrimitiveSequenceResult accessResult, IParameter resultParam, ErrorMessageReceiver errors)
            {
            // Follows the same pattern as assignKillResult: append one entry, map the LLRP status,
            // and set LockFailure on the container when the status is anything other than Success.
            PrimitiveLockResult lockResult = new PrimitiveLockResult();
            if (null != resultParam)
                {
                PARAM_C1G2LockOpSpecResult successParam = resultParam as PARAM_C1G2LockOpSpecResult;
                if (null != successParam)
                    {
                    // The lock result enumeration has no zero-password case, so five named
                    // statuses are mapped and everything else becomes Error.
                    switch (successParam.Result)
                        {
                        case ENUM_C1G2LockResultType.Success:
                            lockResult.Result = AccessResult.Success;
                            break;
                        case ENUM_C1G2LockResultType.Insufficient_Power:
                            lockResult.Result = AccessResult.InsufficientPower;
                            break;
                        case ENUM_C1G2LockResultType.Non_Specific_Tag_Error:
                            lockResult.Result = AccessResult.NonSpecificTagError;
                            break;
                        case ENUM_C1G2LockResultType.No_Response_From_Tag:
                            lockResult.Result = AccessResult.NoResponseFromTag;
                            break;
                        case ENUM_C1G2LockResultType.Non_Specific_Reader_Error:
                            lockResult.Result = AccessResult.NonSpecificReaderError;
                            break;
                        default:
                            lockResult.Result = AccessResult.Error;
                            break;
                        }
                    if (AccessResult.Success != lockResult.Result)
                        {
                        accessResult.Result = AccessResult.LockFailure;
                        }
                    }
                else
                    {
                    // The mismatch path logs the expected and actual parameter types through the
                    // shared error receiver and leaves the container's result alone.
                    lockResult.Result = AccessResult.InternalError;
                    errors.Add(LogLevel.Error, LogOrigin.OctaneSdkLibrary, "Expected result {0} but got result {1}", typeof(PARAM_C1G2LockOpSpecResult), resultParam.GetType());
                    }
                }
            accessResult.PrimitiveResult.Add(lockResult);
            return Result.Success;
            }
        /// <summary>
        /// Translates a read op spec result into a primitive read result and adds it
        /// to the access result container; a failed read marks the whole access as failed.
        /// </summary>
        /// <param name="accessResult">Access result container</param>
        /// <param name="resultParam">LTK-DotNET parameter to process</param>
        /// <param name="errors">error message receiver</param>
        private Result assignReadResult(RunPrimitiveSequenceResult accessResult, IParameter resultParam, ErrorMessageReceiver errors)
            {
            // verifyProgramUserMemoryResults later reads ReadData from this object, so this entry
            // must reach PrimitiveResult for a verified write to be checked.
            PrimitiveReadResult readResult = new PrimitiveReadResult();
            if (null != resultParam)
                {
                PARAM_C1G2ReadOpSpecResult successParam = resultParam as PARAM_C1G2ReadOpSpecResult;
                if (null != successParam)
                    {
                    switch (successParam.Result)
                        {
                        case ENUM_C1G2ReadResultType.Success:
                            readResult.Result = AccessResult.Success;
                            // ReadData is filled only when the read succeeds; on any failure
                            // status it keeps whatever the PrimitiveReadResult constructor left
                            // there.
                            readResult.ReadData = successParam.ReadData.ToHexString();
                            break;
                        case ENUM_C1G2ReadResultType.Non_Specific_Tag_Error:
                            readResult.Result = AccessResult.NonSpecificTagError;
                            break;
                        case ENUM_C1G2ReadResultType.No_Response_From_Tag:
                            readResult.Result = AccessResult.NoResponseFromTag;
                            break;
                        case ENUM_C1G2ReadResultType.Non_Specific_Reader_Error:
                            readResult.Result = AccessResult.NonSpecificReaderError;
                            break;
                        default:
                            readResult.Result = AccessResult.Error;
                            break;
                        }
                    if (AccessResult.Success != readResult.Result)
                        {
                        // ReadFailure is written into the same container that write and lock
                        // results use, so a failed verify read can replace an earlier WriteFailure
                        // or be replaced by a later LockFailure.
                        accessResult.Result = AccessResult.ReadFailure;
                        }
                    }
                else
                    {
                    readResult.Result = AccessResult.InternalError;
                    errors.Add(LogLevel.Error, LogOrigin.OctaneSdkLibrary, "Expected result {0} but got result {1}", typeof(PARAM_C1G2ReadOpSpecResult), resultParam.GetType());
                    }
                }
            accessResult.PrimitiveResult.Add(readResult);
            return Result.Success;
            }
        /// <summary>
        /// Translates a block permalock op spec result into a primitive result and adds it
        /// to the access result container; a failure marks the whole access as failed.
        /// </summary>
        /// <param name="accessResult">Access result container</param>
        /// <param name="resultParam">LTK-DotNET parameter to process</param>
        /// <param name="errors">error message receiver</param>
        private Result assignSetBlockPermalockResult(RunPrimitiveSequenceResult accessResult, IParameter resultParam, ErrorMessageReceiver errors)
            {
            // Handles the Impinj block permalock extension result, not a standard C1G2 one, and
            // adds it to the container in the same way as the other primitives.
            PrimitiveSetBlockPermalockResult setBlockPermalockResult = new PrimitiveSetBlockPermalockResult();
            if (null != resultParam)
                {
                PARAM_ImpinjBlockPermalockOpSpecResult successParam = resultParam as PARAM_ImpinjBlockPermalockOpSpecResult;
                if (null != successParam)
                    {
                    switch (successParam.Result)
                        {
                        case ENUM_ImpinjBlockPermalockResultType.Success:
                            setBlockPermalockResult.Result = AccessResult.Success;
                            break;
                        case ENUM_ImpinjBlockPermalockResultType.Insufficient_Power:
                            setBlockPermalockResult.Result = AccessResult.InsufficientPower;
                            break;
                        // The memory-overrun status of the block permalock result is reported with
                        // the same TagMemoryOverrun value that writes use.
                        case ENUM_ImpinjBlockPermalockResultType.Value_0X09_Memory_Overrun_Bad_PC:
                            setBlockPermalockResult.Result = AccessResult.TagMemoryOverrun;
                            break;
                        case ENUM_ImpinjBlockPermalockResultType.Non_Specific_Tag_Error:
                            setBlockPermalockResult.Result = AccessResult.NonSpecificTagError;
                            break;
                        case ENUM_ImpinjBlockPermalockResultType.No_Response_From_Tag:
                            setBlockPermalockResult.Result = AccessResult.NoResponseFromTag;
                            break;
                        case ENUM_ImpinjBlockPermalockResultType.Non_Specific_Reader_Error:
                            setBlockPermalockResult.Result = AccessResult.NonSpecificReaderError;
                            break;
                        // Unlike kill, lock and read, this operation can report a wrong access
                        // password, which maps to IncorrectPassword.
                        case ENUM_ImpinjBlockPermalockResultType.Incorrect_Password_Error:
                            setBlockPermalockResult.Result = AccessResult.IncorrectPassword;
                            break;
                        default:
                            setBlockPermalockResult.Result = AccessResult.Error;
                            break;
                        }
                    if (AccessResult.Success != setBlockPermalockResult.Result)
                        {
                        accessResult.Result = AccessResult.SetBlockPermalockFailure;
                        }
                    }
                else
                    {
                    setBlockPermalockResult.Result = AccessResult.InternalError;
                    errors.Add(LogLevel.Error, LogOrigin.OctaneSdkLibrary, "Expected result {0} but got result {1}", typeof(PARAM_ImpinjBlockPermalockOpSpecResult), resultParam.GetType());
                    }
                }
            accessResult.PrimitiveResult.Add(setBlockPermalockResult);
            return Result.Success;
            }
        /// <summary>
        /// Translates a set QT config op spec result into a primitive result and adds it
        /// to the access result container; a failure marks the whole access as failed.
        /// </summary>
        /// <param name="accessResult">Access result container</param>
        /// <param name="resultParam">LTK-DotNET parameter to process</param>
        /// <param name="errors">error message receiver</param>
        private Result assignSetQtConfigResult(RunPrimitiveSequenceResult accessResult, IParameter resultParam, ErrorMessageReceiver errors)
            {
            // Handles the Impinj SetQTConfig extension result; its status set matches block
            // permalock except that it has no memory-overrun case.
            PrimitiveSetQtConfigResult setQtConfigResult = new PrimitiveSetQtConfigResult();
            if (null != resultParam)
                {
                PARAM_ImpinjSetQTConfigOpSpecResult successParam = resultParam as PARAM_ImpinjSetQTConfigOpSpecResult;
                if (null != successParam)
                    {
                    switch (successParam.Result)
                        {
                        case ENUM_ImpinjSetQTConfigResultType.Success:
                            setQtConfigResult.Result = AccessResult.Success;
                            break;
                        case ENUM_ImpinjSetQTConfigResultType.Insufficient_Power:
                            setQtConfigResult.Result = AccessResult.InsufficientPower;
                            break;
                        case ENUM_ImpinjSetQTConfigResultType.Non_Specific_Tag_Error:
                            setQtConfigResult.Result = AccessResult.NonSpecificTagError;
                            break;
                        case ENUM_ImpinjSetQTConfigResultType.No_Response_From_Tag:
                            setQtConfigResult.Result = AccessResult.NoResponseFromTag;
                            break;
                        case ENUM_ImpinjSetQTConfigResultType.Non_Specific_Reader_Error:
                            setQtConfigResult.Result = AccessResult.NonSpecificReaderError;
                            break;
                        case ENUM_ImpinjSetQTConfigResultType.Incorrect_Password_Error:
                            setQtConfigResult.Result = AccessResult.IncorrectPassword;
                            break;
                        default:
                            setQtConfigResult.Result = AccessResult.Error;
                            break;
                        }
                    if (AccessResult.Success != setQtConfigResult.Result)
                        {
                        // Any non-Success status, including an unmapped one, marks the whole
                        // access as SetQtConfigFailure.
                        accessResult.Result = AccessResult.SetQtConfigFailure;
                        }
                    }
                else
                    {
                    setQtConfigResult.Result = AccessResult.InternalError;
                    errors.Add(LogLevel.Error, LogOrigin.OctaneSdkLibrary, "Expected result {0} but got result {1}", typeof(PARAM_ImpinjSetQTConfigOpSpecResult), resultParam.GetType());
                    }
                }
            accessResult.PrimitiveResult.Add(setQtConfigResult);
            return Result.Success;
            }
        /// <summary>
        /// Translates a write op spec result into a primitive write result and adds it
        /// to the access result container; a failed write marks the whole access as failed.
        /// </summary>
        /// <param name="accessResult">Access result container</param>
        /// <param name="resultParam">LTK-DotNET parameter to process</param>
        /// <param name="errors">error message receiver</param>
        private Result assignWriteResult(RunPrimitiveSequenceResult accessResult, IParameter resultParam, ErrorMessageReceiver errors)
            {
            PrimitiveWriteResult writeResult = new PrimitiveWriteResult();
            if (null != resultParam)
                {
                PARAM_C1G2WriteOpSpecResult successParam = resultParam as PARAM_C1G2WriteOpSpecResult;
                if (null != successParam)
                    {
                    // NumWordsWritten is copied before the status is examined, so a partly
                    // successful write still reports how many words reached the tag.
                    writeResult.NumWordsWritten = successParam.NumWordsWritten;
                    switch (successParam.Result)
                        {
                        case ENUM_C1G2WriteResultType.Success:
                            writeResult.Result = AccessResult.Success;
                            break;
                        // Writes can fail for memory reasons that other primitives do not report:
                        // running past the end of the bank (TagMemoryOverrun) or hitting locked
                        // memory (TagMemoryLocked).
                        case ENUM_C1G2WriteResultType.Tag_Memory_Overrun_Error:
                            writeResult.Result = AccessResult.TagMemoryOverrun;
                            break;
                        case ENUM_C1G2WriteResultType.Tag_Memory_Locked_Error:
                            writeResult.Result = AccessResult.TagMemoryLocked;
                            break;
                        case ENUM_C1G2WriteResultType.Insufficient_Power:
                            writeResult.Result = AccessResult.InsufficientPower;
                            break;
                        case ENUM_C1G2WriteResultType.Non_Specific_Tag_Error:
                            writeResult.Result = AccessResult.NonSpecificTagError;
                            break;
                        case ENUM_C1G2WriteResultType.No_Response_From_Tag:
                            writeResult.Result = AccessResult.NoResponseFromTag;
                            break;
                        case ENUM_C1G2WriteResultType.Non_Specific_Reader_Error:
                            writeResult.Result = AccessResult.NonSpecificReaderError;
                            break;
                        default:
                            writeResult.Result = AccessResult.Error;
                            break;
                        }
                    if (AccessResult.Success != writeResult.Result)
                        {
                        accessResult.Result = AccessResult.WriteFailure;
                        }
                    }
                else
                    {
                    writeResult.Result = AccessResult.InternalError;
                    errors.Add(LogLevel.Error, LogOrigin.OctaneSdkLibrary, "Expected result {0} but got result {1}", typeof(PARAM_C1G2WriteOpSpecResult), resultParam.GetType());
                    }
                }
            // Appended after the status mapping, so assignProgramUserMemoryResults finds this
            // entry by its type no matter which status it carries.
            accessResult.PrimitiveResult.Add(writeResult);
            return Result.Success;
            }
        /// <summary>
        /// ClearSettings implementation
        /// </summary>
        private Result clearSettings()
            {
            // The whence string labels log and error messages from the helpers so failures can be
            // traced back to the public call.
            string whence = "ClearSettings";
            Result result = checkConnected(whence);
            if (Result.Success != result)
                {
                return result;
                }
            // Clearing only resets the reader; no ROSpec is added or enabled, and
            // resetToFactoryDefaults leaves this.Settings null, so querySettings returns
            // ReaderNotSet until settings are applied again.
            result = resetToFactoryDefaults(whence);
            return result;
            }
        /// <summary>
        /// QueryFactorySettings implementation
        /// </summary>
        private Result queryFactorySettings(out Settings settings)
            {
            string whence = "QueryFactorySettings";
            // The out parameter is set to null first, so every early return hands back null
            // together with its error code.
            settings = null;
            Result result = checkConnected(whence);
            if (Result.Success != result)
                {
                return result;
                }
            // The factory settings depend on the reader's feature set; without it there is nothing
            // to derive them from.
            if (null == this.FeatureSet)
                {
                Log(LogLevel.Error, LogOrigin.OctaneSdkLibrary, "{0}: No feature set?", whence);
                return Result.MissingFeatureSet;
                }
            // Settings is assigned before the null check, so on BadFeatureSet the caller also
            // receives null.
            settings = this.FeatureSet.QueryFactorySettings();
            if (null == settings)
                {
                Log(LogLevel.Error, LogOrigin.OctaneSdkLibrary, "Failed to derive factory settings from feature set");
                return Result.BadFeatureSet;
                }
            return Result.Success;
            }
        /// <summary>
        /// QuerySettings implementation
        /// </summary>
        private Result querySettings(out Settings settings)
            {
            string whence = "QuerySettings";
            settings = null;
            Result result = checkConnected(whence);
            if (Result.Success != result)
                {
                return result;
                }
            // this.Settings is null after any factory reset and before the first successful
            // change, so this reports that the reader has not been configured yet.
            if (null == this.Settings)
                {
                return Result.ReaderNotSet;
                }
            // Hands back a new Settings instance built from the stored one, not the object held in
            // this.Settings.
            settings = new Settings(this.Settings);
            return Result.Success;
            }
        /// <summary>
        /// ApplySettings implementation.
        /// </summary>
        private Result applySettings(Settings settings)
            {
            string whence = "ApplySettings";
            Result result = checkConnected(whence);
            if (Result.Success != result)
                {
                return result;
                }
            // All real work, including validation against the feature set, happens in
            // changeSettings; this wrapper only adds the connection check and its whence label.
            result = changeSettings(whence, settings);
            return result;
            }
        /// <summary>
        /// Applies the factory settings for the effective feature set.
        /// </summary>
        private Result applyFactorySettings()
            {
            string whence = "ApplyFactorySettings";
            Result result = checkConnected(whence);
            if (Result.Success != result)
                {
                return result;
                }
            // Same feature-set checks as queryFactorySettings, but here the derived settings are
            // actually applied to the reader.
            if (null == this.FeatureSet)
                {
                Log(LogLevel.Error, LogOrigin.OctaneSdkLibrary, "{0}: No feature set?", whence);
                return Result.MissingFeatureSet;
                }
            Settings factorySettings = this.FeatureSet.QueryFactorySettings();
            if (null == factorySettings)
                {
                Log(LogLevel.Error, LogOrigin.OctaneSdkLibrary, "Failed to derive factory settings from feature set");
                return Result.BadFeatureSet;
                }
            // Applying factory settings goes through the full change path, so after success
            // this.Settings holds the factory settings instead of null, which differs from
            // clearSettings.
            result = changeSettings(whence, factorySettings);
            return result;
            }
        /// <summary>
        /// Applies a settings set.
        /// </summary>
        private Result changeSettings(string whence, Settings settings)
            {
            #region Validate Settings
            // The connection is checked again here even though the public wrappers already check
            // it.
            Result result = checkConnected(whence);
            if (Result.Success != result)
                {
                return result;
                }
            ErrorMessageReceiver errors = makeErrorMessageReceiver();
            // Both messages are encoded before anything is sent, so settings that fail to encode
            // return InvalidSettings and leave the reader and this.Settings untouched. The details
            // are left in the errors receiver.
            MSG_ADD_ROSPEC rospec = SettingsEncoder.Encode_ADD_ROSPEC(settings, this.FeatureSet, errors);
            if (null == rospec)
                {
                return Result.InvalidSettings;
                }
            MSG_SET_READER_CONFIG readerConfig = SettingsEncoder.Encode_SET_READER_CONFIG(settings, this.FeatureSet, errors);
            if (null == readerConfig)
                {
                return Result.InvalidSettings;
                }
            #endregion
            #region Apply Settings
            // The reader is reset first so the new configuration and ROSpec are not mixed with a
            // previous one; this also clears this.Settings and the status before anything is sent.
            result = resetToFactoryDefaults(whence);
            if (Result.Success == result)
                {
                // Each step runs only if every earlier step succeeded; the order is reset, reader
                // configuration, add ROSpec, then enable ROSpec.
                result = Transact_SET_READER_CONFIG(whence, readerConfig);
                }
            if (Result.Success == result)
                {
                result = Transact_ADD_ROSPEC(whence, rospec);
                }
            if (Result.Success == result)
                {
                // apply the settings to the status dict
                StatusDecoder.ApplySettings(this.Status, settings);
                // The status is updated before the ROSpec is enabled. If enabling fails, the
                // revert below clears the status again through resetToFactoryDefaults. The ROSpec
                // ID is cast from uint to int here and back in enableRoSpec; both casts are
                // unchecked, so the bits survive, for example 0xFFFFFFFF becomes -1 and then
                // 0xFFFFFFFF again.
                result = enableRoSpec(whence, unchecked((int) rospec.ROSpec.ROSpecID));
                }
            // this.Settings is updated only after the whole sequence succeeds. On any failure the
            // reader is reset to an unconfigured state, the result of that reset is ignored, and
            // the first failure is what gets returned.
            if (Result.Success == result)
                {
                this.Settings = new Settings(settings);
                }
            else
                {
                // revert to an unconfigured state
                resetToFactoryDefaults(whence);
                }
            return result;
            }
        #endregion
        #region Library implementation
        /// <summary>
        /// Internal implementation of a reset to the firmware's factory defaults.
        /// </summary>
        /// <param name="whence">string labeling the originator of this call for error reporting</param>
        /// <returns>Success or could not factory reset</returns>
        private Result resetToFactoryDefaults(string whence)
            {
            Result result;
            MSG_SET_READER_CONFIG oSET_READER_CONFIG = new MSG_SET_READER_CONFIG();
            // A SET_READER_CONFIG carrying only the reset flag asks the reader to return to its
            // factory default configuration.
            oSET_READER_CONFIG.ResetToFactoryDefault = true;
            result = Transact_SET_READER_CONFIG(whence, oSET_READER_CONFIG);
            // The cached settings and status are cleared even when the transaction fails, so local
            // state never claims a configuration that may no longer be on the reader.
            this.Settings = null;
            StatusDecoder.ApplyClearSettings(this.Status);
            return result;
            }
        /// <summary>
        /// Internal implementation of enabling a particular RoSpec. This is generally the
        /// last step in putting the reader in a state where it will issue EPC reports.
        /// </summary>
        /// <param name="whence">string labeling the originator of this call for error reporting</param>
        /// <param name="roSpecId">the id of the RoSpec to enable</param>
        private Result enableRoSpec(string whence, int roSpecId)
            {
            Result result;
            MSG_ENABLE_ROSPEC oENABLE_ROSPEC = new MSG_ENABLE_ROSPEC();
            // Reverses the unchecked int cast made in changeSettings, giving back the original
            // 32-bit ROSpec ID.
            oENABLE_ROSPEC.ROSpecID = unchecked((uint) roSpecId);
            result = Transact_ENABLE_ROSPEC(whence, oENABLE_ROSPEC);
            return result;
            }
        /// <summary>
        /// ProgramUserMemory implementation
        /// </summary>
        private Result programUserMemory(ProgramUserMemoryParams programUserMemoryParams, out ProgramUserMemoryResult programUserMemoryResult)
            {
            // Validation below changes NewUserMemory, so it works on this instance built from the
            // caller's parameters rather than reassigning the property on the argument itself.
            ProgramUserMemoryParams accessParams = new ProgramUserMemoryParams(programUserMemoryParams);
            ErrorMessageReceiver errors = makeErrorMessageReceiver();
            string whence = "ProgramUserMemory";
            // Null until every step has succeeded; each early return leaves the caller with no
            // result object.
            programUserMemoryResult = null;
            Result result = checkConnected(whence);
            if (Result.Success != result)
                {
                return result;
                }
            // Beyond being connected, the access command must also pass checkAccessContext before
            // any validation or tag traffic.
            result = checkAccessContext(whence);
            if (Result.Success != result)
                {
                return result;
                }
            // All parameter problems are collected into errors, and one InvalidSettings is
            // returned for the whole set.
            result = validateProgramUserMemory(accessParams, this.FeatureSet, errors);
            if (Result.Success != result)
                {
                return result;
                }
            RunPrimitiveSequenceParams accessSequenceParams;
            result = createProgramUserMemorySequence(accessParams, out accessSequenceParams);
            if (Result.Success != result)
                {
                return result;
                }
            RunPrimitiveSequenceResult accessSequenceResult;
            // The sequence runs as one access; its per-primitive entries are filled in by the
            // assign*Result methods above.
            result = runPrimitiveSequence(accessSequenceParams, false, out accessSequenceResult);
            if (Result.Success != result)
                {
                return result;
                }
            ProgramUserMemoryResult accessResult;
            result = assignProgramUserMemoryResults(accessSequenceResult, out accessResult);
            if (Result.Success != result)
                {
                return result;
                }
            // Verification runs last because it needs both the original request and the assembled
            // read result; a mismatch is reported inside accessResult, not through the returned
            // code.
            result = verifyProgramUserMemoryResults(accessParams, accessResult);
            if (Result.Success != result)
                {
                return result;
                }
            programUserMemoryResult = accessResult;
            return result;
            }
        /// <summary>
        /// Validation function for the ProgramUserMemory access command.
        /// </summary>
        /// <param name="errors">error message receiver</param>
        private Result validateProgramUserMemory(ProgramUserMemoryParams accessParams, FeatureSet featureSet, ErrorMessageReceiver errors)
            {
            bool goodParams = true;
            // A failed common check does not stop validation; the remaining checks still run, so
            // one call reports every problem at once.
            Result result = this.validateCommonParams(accessParams, featureSet, errors);
            if (Result.Success != result)
                {
                goodParams = false;
                }
            if (null != accessParams.NewUserMemory)
                {
                // Delimiters are removed before the checks so the length tests count only hex
                // digits. For example, "0123 4567" would become "01234567", length 8, which is two
                // words.
                accessParams.NewUserMemory = HexString.RemoveHexStringDelimiters(accessParams.NewUserMemory);
                result = HexString.ValidateHexStringContent(accessParams.NewUserMemory);
                if (Result.Success != result)
                    {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewUserMemory hex string contains invalid content");
                    goodParams = false;
                    }
                // Four hex digits make one 16-bit word, so the length must be a multiple of 4; a
                // length of 6 would be rejected.
                if (0 != (accessParams.NewUserMemory.Length % 4))
                    {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewUserMemory must be word (16-bit) aligned");
                    goodParams = false;
                    }
                // The limit of 128 hex digits allows at most 32 words.
                if (128 < accessParams.NewUserMemory.Length)
                    {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewUserMemory exceeds maximum word count ({0})", accessParams.NewUserMemory.Length);
                    goodParams = false;
                    }
                }
            else
                {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewUserMemory is a mandatory parameter and was omitted");
                goodParams = false;
                }
            // The block write settings are checked only when block write is requested; otherwise
            // BlockWriteWordCount is ignored.
            if (accessParams.IsBlockWriteUsed)
                {
                // A count of 2 also needs the feature-set flag for multiword block writes. A count
                // of 3 fails the next check as well, so both errors can be logged for one value.
                if ((1 < accessParams.BlockWriteWordCount) &&
                    (false == featureSet.IsMultiwordBlockWriteAvailable))
                    {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Multiword BlockWriteWordCount not available");
                    goodParams = false;
                    }
                if ((1 != accessParams.BlockWriteWordCount) &&
                    (2 != accessParams.BlockWriteWordCount))
                    {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Invalid BlockWriteWordCount specified ({0})", accessParams.BlockWriteWordCount);
                    goodParams = false;
                    }
                }
            // Rejects LockType values that are not named members of the enumeration, such as an
            // integer cast into it.
            if (false == Enum.IsDefined(typeof(LockType), accessParams.LockType))
                {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Invalid value for LockType field ({0})", accessParams.LockType);
                goodParams = false;
                }
            if (false == goodParams)
                {
                return Result.InvalidSettings;
                }
            return Result.Success;
            }
        /// <summary>
        /// Create method for an RPSP to implement the ProgramUserMemory access command.
        /// </summary>
        /// <param name="accessSequenceParams"> on success, a valid RPSP</param>
        /// <returns>
        /// Success or device lacked feature
        /// </returns>
        private Result createProgramUserMemorySequence(ProgramUserMemoryParams accessParams, out RunPrimitiveSequenceParams accessSequenceParams)
            {
            // Primitives are added in order: write, then an optional read-back, then an optional
            // lock. The read therefore comes before the lock, and the results come back in the
            // same order.
            accessSequenceParams = new RunPrimitiveSequenceParams(accessParams);
            // write
            PrimitiveWriteParams writeParams = new PrimitiveWriteParams();
            writeParams.MemoryBank = MemoryBank.User;
            // The write always starts at word 0 of the user bank, so NewUserMemory replaces the
            // start of user memory.
            writeParams.WordPointer = 0;
            writeParams.WriteData = accessParams.NewUserMemory;
            writeParams.IsBlockWriteUsed = accessParams.IsBlockWriteUsed;
            writeParams.BlockWriteWordCount = accessParams.BlockWriteWordCount;
            accessSequenceParams.PrimitiveParams.Add(writeParams);
            // optional verify
            if (accessParams.IsWriteVerified)
                {
                PrimitiveReadParams readParams = new PrimitiveReadParams();
                readParams.MemoryBank = MemoryBank.User;
                readParams.WordPointer = 0;
                // The read-back covers exactly the words written, for example 8 hex digits give a
                // WordCount of 2. This relies on validation having already removed the delimiters
                // from NewUserMemory.
                readParams.WordCount = (accessParams.NewUserMemory.Length / 4); // hex string length is 4 times the word count
                accessSequenceParams.PrimitiveParams.Add(readParams);
                }
            // optional sticky lock
            if (LockType.None != accessParams.LockType)
                {
                PrimitiveLockParams lockParams = new PrimitiveLockParams();
                lockParams.LockUserMemory = accessParams.LockType;
                accessSequenceParams.PrimitiveParams.Add(lockParams);
                }
            // Always returns Success; any invalid input must already have been rejected by
            // validateProgramUserMemory.
            return Result.Success;
            }
        /// <summary>
        /// Assembles a ProgramUserMemory access result object from the raw response from firmware.
        /// </summary>
        /// <param name="accessResult"> on success, the assembled access response</param>
        /// <returns>
        /// Success or could not assemble because of device error
        /// </returns>
        private Result assignProgramUserMemoryResults(RunPrimitiveSequenceResult accessSequenceResult, out ProgramUserMemoryResult accessResult)
            {
            // The result is built from the sequence result, and the typed primitive results are
            // then attached by matching their runtime type.
            accessResult = new ProgramUserMemoryResult(accessSequenceResult);
            // The sequence holds at most one primitive of each kind, but if several of one type
            // were present, the last one would win. Any kind that is missing leaves its property
            // as the constructor set it.
            foreach (PrimitiveResult primitiveResult in accessSequenceResult.PrimitiveResult)
                {
                PrimitiveWriteResult writeResult = primitiveResult as PrimitiveWriteResult;
                if (null != writeResult)
                    {
                    accessResult.WriteResult = writeResult;
                    }
                PrimitiveReadResult readResult = primitiveResult as PrimitiveReadResult;
                if (null != readResult)
                    {
                    accessResult.ReadResult = readResult;
                    }
                PrimitiveLockResult lockResult = primitiveResult as PrimitiveLockResult;
                if (null != lockResult)
                    {
                    accessResult.LockResult = lockResult;
                    }
                }
            return Result.Success;
            }
        /// <summary>
        /// Verifies that the response received from firmware matches the request
        /// that was sent.
        /// </summary>
        /// <returns>
        /// Success or response didn't match the request
        /// </returns>
        private Result verifyProgramUserMemoryResults(ProgramUserMemoryParams accessParams, ProgramUserMemoryResult accessResult)
            {
            // Verification is done only when a read-back was requested, and only acts when that
            // read succeeded; a failed read leaves the result as the read step set it.
            if (accessParams.IsWriteVerified)
                {
                string sourceUserMemory = accessParams.NewUserMemory;
                sourceUserMemory = HexString.RemoveHexStringDelimiters(sourceUserMemory);
                // Both sides have delimiters removed and are upper-cased, so "ab cd" and "ABCD"
                // compare as equal; only the hex digits themselves count.
                sourceUserMemory = sourceUserMemory.ToUpper();
                if (AccessResult.Success == accessResult.ReadResult.Result)
                    {
                    string readBackUserMemory = accessResult.ReadResult.ReadData;
                    readBackUserMemory = HexString.RemoveHexStringDelimiters(readBackUserMemory);
                    readBackUserMemory = readBackUserMemory.ToUpper();
                    if (false == readBackUserMemory.Equals(sourceUserMemory))
                        {
                        // A mismatch overwrites the overall result with WriteVerifyFailure, even
                        // if the lock step had already set LockFailure.
                        accessResult.Result = AccessResult.WriteVerifyFailure;
                        }
                    }
                }
            // Always returns Success; the verify outcome is carried in accessResult.Result.
            return Result.Success;
            }
        #endregion
		}
	#endregion
	}
