/*
 * Carries out the access-password write, the kill-password write and the kill command on a tag.
 * Each operation runs the same chain: copy the caller's params, check the connection and access
 * context, and validate the copy. It then builds a primitive sequence, runs it through
 * runPrimitiveSequence and sorts the returned primitive results by type. For the two password
 * writes it also compares a verification read with the written data. Each step returns its
 * non-Success Result at once and leaves the out result null, so only a complete run assigns it.
 * Validation writes the delimiter-stripped passwords back into the copied params, so every later
 * step sees that form.
 */
using System;
using System.Net.Sockets;

namespace Impinj.OctaneSdk.Internals
{
    public partial class LtkProxy
    {
        // ProgramAccessPassword
        private Result programAccessPassword(ProgramAccessPasswordParams programAccessPasswordParams, out ProgramAccessPasswordResult programAccessPasswordResult)
        {
            // Later steps work on this object, and validation replaces its NewAccessPassword with
            // the stripped string.
            ProgramAccessPasswordParams accessParams = new ProgramAccessPasswordParams(programAccessPasswordParams);
            ProgramAccessPasswordResult accessResult;

            RunPrimitiveSequenceParams sequenceParams;
            RunPrimitiveSequenceResult sequenceResult;

            // Collects validation messages. Validators add to it and keep checking, so one call
            // can report several problems.
            ErrorMessageReceiver errors = makeErrorMessageReceiver();

            string apiName = "ProgramAccessPassword";
            programAccessPasswordResult = null;

            // The connection is checked before context and input, so a disconnected proxy reports
            // that and not an input error.
            Result result = checkConnected(apiName);
            if (Result.Success != result)
            {
                return result;
            }

            result = checkAccessContext(apiName);
            if (Result.Success != result)
            {
                return result;
            }

            result = validateProgramAccessPassword(accessParams, this.FeatureSet, errors);
            if (Result.Success != result)
            {
                return result;
            }

            result = createProgramAccessPasswordSequence(accessParams, out sequenceParams);
            if (Result.Success != result)
            {
                return result;
            }

            result = runPrimitiveSequence(sequenceParams, false, out sequenceResult);
            if (Result.Success != result)
            {
                return result;
            }

            result = assignProgramAccessPasswordResults(sequenceResult, out accessResult);
            if (Result.Success != result)
            {
                return result;
            }

            // Verification only changes accessResult.Result and its own return is always Success,
            // so the chain never stops here.
            result = verifyProgramAccessPasswordResults(accessParams, accessResult);
            if (Result.Success != result)
            {
                return result;
            }

            programAccessPasswordResult = accessResult;
            return result;
        }

        /// <summary>
        /// Runs every check even after one fails and collects all messages in errors. It returns
        /// InvalidSettings once at the end if any check failed.
        /// </summary>
        private Result validateProgramAccessPassword(ProgramAccessPasswordParams accessParams, FeatureSet featureSet, ErrorMessageReceiver errors)
        {
            bool success = true;

            // A failure in the shared checks only marks the call as failed; the specific checks
            // below still run and add their messages.
            Result result = validateCommonParams(accessParams, featureSet, errors);
            if (Result.Success != result)
            {
                success = false;
            }

            if (null != accessParams.NewAccessPassword)
            {
                // Delimiters are removed first, so the content and length checks apply to the
                // stripped string.
                accessParams.NewAccessPassword = HexString.RemoveHexStringDelimiters(accessParams.NewAccessPassword);

                result = HexString.ValidateHexStringContent(accessParams.NewAccessPassword);
                if (Result.Success != result)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewAccessPassword hex string contains invalid content");
                    success = false;
                }

                // Requires exactly 8 hex digits, which is 32 bits or two 16-bit words. A 6- or
                // 10-digit value is rejected with its length in the message.
                if (8 != accessParams.NewAccessPassword.Length)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewAccessPassword length is out of range ({0})", accessParams.NewAccessPassword.Length);
                    success = false;
                }
            }
            else
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewAccessPassword is a mandatory parameter and was omitted");
                success = false;
            }

            if (accessParams.IsBlockWriteUsed)
            {
                // Word counts of 0 or 1 pass this test whatever the features; 2 or more need
                // IsMultiwordBlockWriteAvailable. With count 2 and no support only this error is
                // added; with count 3 and support only the next check fails.
                if (!((1 >= accessParams.BlockWriteWordCount) || featureSet.IsMultiwordBlockWriteAvailable))
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Multiword BlockWriteWordCount not available");
                    success = false;
                }

                // Only 1 or 2 are accepted. A count of 0 passes the check above but fails here,
                // and 3 without multiword support fails both and adds two messages.
                if (!(
                    (1 == accessParams.BlockWriteWordCount)
                    || (2 == accessParams.BlockWriteWordCount)
                    ))
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Invalid BlockWriteWordCount specified ({0})", accessParams.BlockWriteWordCount);
                    success = false;
                }
            }

            // Rejects integer values cast to LockType that name no member, since an enum variable
            // can hold any value of its underlying type.
            if (!Enum.IsDefined(typeof(LockType), accessParams.LockType))
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Invalid value for LockType field ({0})", accessParams.LockType);
                success = false;
            }

            if (!success)
            {
                return Result.InvalidSettings;
            }

            return Result.Success;
        }

        /// <summary>
        /// Builds the ordered primitive list: the write always, then a read-back if
        /// IsWriteVerified, then a lock unless LockType is None. Always returns Success.
        /// </summary>
        private Result createProgramAccessPasswordSequence(
            ProgramAccessPasswordParams accessParams,
            out RunPrimitiveSequenceParams accessSequenceParams)
        {
            accessSequenceParams = new RunPrimitiveSequenceParams(accessParams);

            PrimitiveWriteParams writeParams = new PrimitiveWriteParams();
            writeParams.MemoryBank = MemoryBank.Reserved;
            // In the EPC Gen2 Reserved bank the access password occupies words 2 and 3, after the
            // kill password at words 0 and 1.
            writeParams.WordPointer = 2;
            writeParams.WriteData = accessParams.NewAccessPassword;
            writeParams.IsBlockWriteUsed = accessParams.IsBlockWriteUsed;
            writeParams.BlockWriteWordCount = accessParams.BlockWriteWordCount;
            accessSequenceParams.PrimitiveParams.Add(writeParams);

            if (accessParams.IsWriteVerified)
            {
                PrimitiveReadParams readParams = new PrimitiveReadParams();
                readParams.MemoryBank = MemoryBank.Reserved;
                readParams.WordPointer = 2;
                // Each 16-bit word is four hex digits, so the validated 8-digit password gives 8 /
                // 4 = 2 words to read back.
                readParams.WordCount = accessParams.NewAccessPassword.Length / 4;
                accessSequenceParams.PrimitiveParams.Add(readParams);
            }

            // LockType.None adds no lock primitive at all, rather than a lock with a None setting.
            if (LockType.None != accessParams.LockType)
            {
                PrimitiveLockParams lockParams = new PrimitiveLockParams();
                lockParams.LockAccessPassword = accessParams.LockType;
                accessSequenceParams.PrimitiveParams.Add(lockParams);
            }

            return Result.Success;
        }

        /// <summary>
        /// Maps each primitive result to a slot by its runtime type. A result of an unmatched type
        /// is ignored, and if two results share a type the later one overwrites the earlier.
        /// </summary>
        private Result assignProgramAccessPasswordResults(RunPrimitiveSequenceResult accessSequenceResult, out ProgramAccessPasswordResult accessResult)
        {
            accessResult = new ProgramAccessPasswordResult(accessSequenceResult);

            PrimitiveWriteResult writeResult;
            PrimitiveReadResult readResult;
            PrimitiveLockResult lockResult;

            foreach (PrimitiveResult primitiveResult in accessSequenceResult.PrimitiveResult)
            {
                writeResult = primitiveResult as PrimitiveWriteResult;
                if (null != writeResult)
                {
                    accessResult.WriteResult = writeResult;
                }

                readResult = primitiveResult as PrimitiveReadResult;
                if (null != readResult)
                {
                    accessResult.ReadResult = readResult;
                }

                lockResult = primitiveResult as PrimitiveLockResult;
                if (null != lockResult)
                {
                    accessResult.LockResult = lockResult;
                }
            }

            return Result.Success;
        }

        /// <summary>
        /// Compares upper-cased, delimiter-stripped forms, so "1234abcd" written and "1234ABCD"
        /// read count as equal. If the read-back itself did not succeed, the comparison is skipped
        /// and accessResult.Result is left unchanged.
        /// </summary>
        private Result verifyProgramAccessPasswordResults(ProgramAccessPasswordParams accessParams, ProgramAccessPasswordResult accessResult)
        {
            if (accessParams.IsWriteVerified)
            {
                string writeData = accessParams.NewAccessPassword;

                writeData = HexString.RemoveHexStringDelimiters(writeData);
                writeData = writeData.ToUpper();

                if (AccessResult.Success == accessResult.ReadResult.Result)
                {
                    string readData = accessResult.ReadResult.ReadData;

                    readData = HexString.RemoveHexStringDelimiters(readData);
                    readData = readData.ToUpper();

                    if (!readData.Equals(writeData))
                    {
                        accessResult.Result = AccessResult.WriteVerifyFailure;
                    }
                }
            }

            return Result.Success;
        }

        // KillTag
        private Result killTag(KillTagParams killTagParams, out KillTagResult killTagResult)
        {
            KillTagParams accessParams = new KillTagParams(killTagParams);
            KillTagResult accessResult;

            RunPrimitiveSequenceParams sequenceParams;
            RunPrimitiveSequenceResult sequenceResult;

            ErrorMessageReceiver errors = makeErrorMessageReceiver();

            string apiName = "KillTag";
            killTagResult = null;

            Result result = checkConnected(apiName);
            if (Result.Success != result)
            {
                return result;
            }

            result = checkAccessContext(apiName);
            if (Result.Success != result)
            {
                return result;
            }

            // Applies to KillPassword the same presence, hex-content and 8-digit rules that the
            // password writers apply to their new passwords.
            result = validateKillTag(accessParams, this.FeatureSet, errors);
            if (Result.Success != result)
            {
                return result;
            }

            result = createKillTagSequence(accessParams, out sequenceParams);
            if (Result.Success != result)
            {
                return result;
            }

            result = runPrimitiveSequence(sequenceParams, false, out sequenceResult);
            if (Result.Success != result)
            {
                return result;
            }

            result = assignKillTagResults(sequenceResult, out accessResult);
            if (Result.Success != result)
            {
                return result;
            }

            killTagResult = accessResult;
            return result;
        }

        /// <summary>
        /// Uses the same accumulate-then-fail pattern: the shared checks run first, then
        /// KillPassword must be present, valid hex and exactly 8 digits after stripping delimiters.
        /// </summary>
        private Result validateKillTag(KillTagParams accessParams, FeatureSet featureSet, ErrorMessageReceiver errors)
        {
            bool success = true;

            Result result = validateCommonParams(accessParams, featureSet, errors);
            if (Result.Success != result)
            {
                success = false;
            }

            // A null KillPassword is reported as omitted and never reaches the hex helpers.
            if (null != accessParams.KillPassword)
            {
                accessParams.KillPassword = HexString.RemoveHexStringDelimiters(accessParams.KillPassword);

                result = HexString.ValidateHexStringContent(accessParams.KillPassword);
                if (Result.Success != result)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "KillTag KillPassword string contains invalid content");
                    success = false;
                }

                if (8 != accessParams.KillPassword.Length)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "KillTag KillPassword length is out of range ({0})", accessParams.KillPassword.Length);
                    success = false;
                }
            }
            else
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "KillTag KillPassword is a mandatory parameter and was omitted");
                success = false;
            }

            if (!success)
            {
                return Result.InvalidSettings;
            }

            return Result.Success;
        }

        private Result createKillTagSequence(
            KillTagParams accessParams,
            out RunPrimitiveSequenceParams accessSequenceParams)
        {
            accessSequenceParams = new RunPrimitiveSequenceParams(accessParams);

            PrimitiveKillParams primitiveKillParams = new PrimitiveKillParams();
            // Passes on the stripped password that validation wrote back.
            primitiveKillParams.KillPassword = accessParams.KillPassword;
            accessSequenceParams.PrimitiveParams.Add(primitiveKillParams);

            return Result.Success;
        }

        /// <summary>
        /// Keeps the last PrimitiveKillResult in the list and ignores other result types.
        /// </summary>
        private Result assignKillTagResults(RunPrimitiveSequenceResult accessSequenceResult, out KillTagResult accessResult)
        {
            accessResult = new KillTagResult(accessSequenceResult);

            PrimitiveKillResult killResult;

            foreach (PrimitiveResult primitiveResult in accessSequenceResult.PrimitiveResult)
            {
                killResult = primitiveResult as PrimitiveKillResult;
                if (null != killResult)
                {
                    accessResult.KillResult = killResult;
                }
            }

            return Result.Success;
        }

        // ProgramKillPassword
        private Result programKillPassword(ProgramKillPasswordParams programKillPasswordParams, out ProgramKillPasswordResult programKillPasswordResult)
        {
            ProgramKillPasswordParams accessParams = new ProgramKillPasswordParams(programKillPasswordParams);
            ProgramKillPasswordResult accessResult;

            RunPrimitiveSequenceParams sequenceParams;
            RunPrimitiveSequenceResult sequenceResult;

            ErrorMessageReceiver errors = makeErrorMessageReceiver();

            string apiName = "ProgramKillPassword";
            programKillPasswordResult = null;

            Result result = checkConnected(apiName);
            if (Result.Success != result)
            {
                return result;
            }

            result = checkAccessContext(apiName);
            if (Result.Success != result)
            {
                return result;
            }

            result = validateProgramKillPassword(accessParams, this.FeatureSet, errors);
            if (Result.Success != result)
            {
                return result;
            }

            result = createProgramKillPasswordSequence(accessParams, out sequenceParams);
            if (Result.Success != result)
            {
                return result;
            }

            result = runPrimitiveSequence(sequenceParams, false, out sequenceResult);
            if (Result.Success != result)
            {
                return result;
            }

            result = assignProgramKillPasswordResults(sequenceResult, out accessResult);
            if (Result.Success != result)
            {
                return result;
            }

            result = verifyProgramKillPasswordResults(accessParams, accessResult);
            if (Result.Success != result)
            {
                return result;
            }

            programKillPasswordResult = accessResult;
            return result;
        }

        /// <summary>
        /// Applies the same rules as validateProgramAccessPassword to NewKillPassword: 8 hex
        /// digits, a block-write count of 1 or 2 with multiword support needed above 1, and a
        /// defined LockType.
        /// </summary>
        private Result validateProgramKillPassword(ProgramKillPasswordParams accessParams, FeatureSet featureSet, ErrorMessageReceiver errors)
        {
            bool success = true;

            Result result = validateCommonParams(accessParams, featureSet, errors);
            if (Result.Success != result)
            {
                success = false;
            }

            if (null != accessParams.NewKillPassword)
            {
                accessParams.NewKillPassword = HexString.RemoveHexStringDelimiters(accessParams.NewKillPassword);

                result = HexString.ValidateHexStringContent(accessParams.NewKillPassword);
                if (Result.Success != result)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewKillPassword hex string contains invalid content");
                    success = false;
                }

                if (8 != accessParams.NewKillPassword.Length)
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewKillPassword length is out of range ({0})", accessParams.NewKillPassword.Length);
                    success = false;
                }
            }
            else
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewKillPassword is a mandatory parameter and was omitted");
                success = false;
            }

            if (accessParams.IsBlockWriteUsed)
            {
                if (!((1 >= accessParams.BlockWriteWordCount) || featureSet.IsMultiwordBlockWriteAvailable))
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Multiword BlockWriteWordCount not available");
                    success = false;
                }

                if (!(
                    (1 == accessParams.BlockWriteWordCount)
                    || (2 == accessParams.BlockWriteWordCount)
                    ))
                {
                    errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Invalid BlockWriteWordCount specified ({0})", accessParams.BlockWriteWordCount);
                    success = false;
                }
            }

            if (!Enum.IsDefined(typeof(LockType), accessParams.LockType))
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Invalid value for LockType field ({0})", accessParams.LockType);
                success = false;
            }

            if (!success)
            {
                return Result.InvalidSettings;
            }

            return Result.Success;
        }

        private Result createProgramKillPasswordSequence(
            ProgramKillPasswordParams accessParams,
            out RunPrimitiveSequenceParams accessSequenceParams)
        {
            accessSequenceParams = new RunPrimitiveSequenceParams(accessParams);

            PrimitiveWriteParams writeParams = new PrimitiveWriteParams();
            writeParams.MemoryBank = MemoryBank.Reserved;
            // The kill password sits at the start of the Reserved bank, in words 0 and 1.
            writeParams.WordPointer = 0;
            writeParams.WriteData = accessParams.NewKillPassword;
            writeParams.IsBlockWriteUsed = accessParams.IsBlockWriteUsed;
            writeParams.BlockWriteWordCount = accessParams.BlockWriteWordCount;
            accessSequenceParams.PrimitiveParams.Add(writeParams);

            if (accessParams.IsWriteVerified)
            {
                PrimitiveReadParams readParams = new PrimitiveReadParams();
                readParams.MemoryBank = MemoryBank.Reserved;
                readParams.WordPointer = 0;
                // 8 hex digits at 4 per word gives 2 words to read back.
                readParams.WordCount = accessParams.NewKillPassword.Length / 4;
                accessSequenceParams.PrimitiveParams.Add(readParams);
            }

            if (LockType.None != accessParams.LockType)
            {
                PrimitiveLockParams lockParams = new PrimitiveLockParams();
                // Sets the kill-password lock field, where the access-password sequence sets
                // LockAccessPassword instead.
                lockParams.LockKillPassword = accessParams.LockType;
                accessSequenceParams.PrimitiveParams.Add(lockParams);
            }

            return Result.Success;
        }

        /// <summary>
        /// Uses the same type-based sorting as for the access password, so the last result of each
        /// type wins.
        /// </summary>
        private Result assignProgramKillPasswordResults(RunPrimitiveSequenceResult accessSequenceResult, out ProgramKillPasswordResult accessResult)
        {
            accessResult = new ProgramKillPasswordResult(accessSequenceResult);

            PrimitiveWriteResult writeResult;
            PrimitiveReadResult readResult;
            PrimitiveLockResult lockResult;

            foreach (PrimitiveResult primitiveResult in accessSequenceResult.PrimitiveResult)
            {
                writeResult = primitiveResult as PrimitiveWriteResult;
                if (null != writeResult)
                {
                    accessResult.WriteResult = writeResult;
                }

                readResult = primitiveResult as PrimitiveReadResult;
                if (null != readResult)
                {
                    accessResult.ReadResult = readResult;
                }

                lockResult = primitiveResult as PrimitiveLockResult;
                if (null != lockResult)
                {
                    accessResult.LockResult = lockResult;
                }
            }

            return Result.Success;
        }

        /// <summary>
        /// Makes the same comparison as verifyProgramAccessPasswordResults, applied to
        /// NewKillPassword. A mismatch is recorded in accessResult.Result while Success is
        /// returned.
        /// </summary>
        private Result verifyProgramKillPasswordResults(ProgramKillPasswordParams accessParams, ProgramKillPasswordResult accessResult)
        {
            if (accessParams.IsWriteVerified)
            {
                string writeData = accessParams.NewKillPassword;

                writeData = HexString.RemoveHexStringDelimiters(writeData);
                writeData = writeData.ToUpper();

                if (AccessResult.Success == accessResult.ReadResult.Result)
                {
                    string readData = accessResult.ReadResult.ReadData;

                    readData = HexString.RemoveHexStringDelimiters(readData);
                    readData = readData.ToUpper();

                    if (!readData.Equals(writeData))
                    {
                        accessResult.Result = AccessResult.WriteVerifyFailure;
                    }
                }
            }

            return Result.Success;
        }
    }
}
