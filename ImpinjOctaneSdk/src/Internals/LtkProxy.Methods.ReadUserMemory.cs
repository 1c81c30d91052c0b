/*
 * Reads words from a tag's User memory bank. readUserMemory copies the params, checks the
 * connection and access context, and validates the pointer and count. It then builds a sequence
 * with one read primitive on MemoryBank.User, runs it, and takes the read result from what comes
 * back. Any non-Success step returns at once and leaves the out result null. There is no
 * verification step, since nothing is written.
 */
using System.Net.Sockets;

namespace Impinj.OctaneSdk.Internals
{
    public partial class LtkProxy
    {
        // ReadUserMemory
        private Result readUserMemory(ReadUserMemoryParams readUserMemoryParams, out ReadUserMemoryResult readUserMemoryResult)
        {
            ReadUserMemoryParams accessParams = new ReadUserMemoryParams(readUserMemoryParams);
            ReadUserMemoryResult accessResult;

            RunPrimitiveSequenceParams sequenceParams;
            RunPrimitiveSequenceResult sequenceResult;

            ErrorMessageReceiver errors = makeErrorMessageReceiver();

            string apiName = "ReadUserMemory";
            readUserMemoryResult = null;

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

            // On bad input the call returns InvalidSettings here, before any sequence is built or
            // run against the tag.
            result = validateReadUserMemory(accessParams, this.FeatureSet, errors);
            if (Result.Success != result)
            {
                return result;
            }

            result = createReadUserMemorySequence(accessParams, out sequenceParams);
            if (Result.Success != result)
            {
                return result;
            }

            result = runPrimitiveSequence(sequenceParams, false, out sequenceResult);
            if (Result.Success != result)
            {
                return result;
            }

            result = assignReadUserMemoryResults(sequenceResult, out accessResult);
            if (Result.Success != result)
            {
                return result;
            }

            readUserMemoryResult = accessResult;
            return result;
        }

        /// <summary>
        /// Both range checks always run, so a bad pointer and a bad count are reported together.
        /// </summary>
        private Result validateReadUserMemory(ReadUserMemoryParams accessParams, FeatureSet featureSet, ErrorMessageReceiver errors)
        {
            bool success = true;

            Result result = validateCommonParams(accessParams, featureSet, errors);
            if (Result.Success != result)
            {
                success = false;
            }

            // Zero is the first word of the bank. Only negative pointers are rejected, and no
            // upper bound is checked here.
            if (!(0 <= accessParams.WordPointer))
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "ReadUserMemory WordPointer out of range ({0})", accessParams.WordPointer);
                success = false;
            }

            // Accepts 1 to 32 inclusive; a count of 0 or 33 is rejected with its value in the
            // message.
            if (!((0 < accessParams.WordCount) && (32 >= accessParams.WordCount)))
            {
                errors.Add(LogLevel.Error, LogOrigin.ApiInput, "ReadUserMemory WordCount out of range ({0})", accessParams.WordCount);
                success = false;
            }

            if (!success)
            {
                return Result.InvalidSettings;
            }

            return Result.Success;
        }

        private Result createReadUserMemorySequence(
            ReadUserMemoryParams accessParams,
            out RunPrimitiveSequenceParams accessSequenceParams)
        {
            accessSequenceParams = new RunPrimitiveSequenceParams(accessParams);

            PrimitiveReadParams primitiveReadParams = new PrimitiveReadParams();
            primitiveReadParams.MemoryBank = MemoryBank.User;
            primitiveReadParams.WordPointer = accessParams.WordPointer;
            // Passes the validated pointer and count through unchanged, so pointer 4 with count 2
            // reads words 4 and 5.
            primitiveReadParams.WordCount = accessParams.WordCount;
            accessSequenceParams.PrimitiveParams.Add(primitiveReadParams);

            return Result.Success;
        }

        /// <summary>
        /// Keeps the last PrimitiveReadResult found and ignores results of other types.
        /// </summary>
        private Result assignReadUserMemoryResults(RunPrimitiveSequenceResult accessSequenceResult, out ReadUserMemoryResult accessResult)
        {
            accessResult = new ReadUserMemoryResult(accessSequenceResult);

            PrimitiveReadResult readResult;

            foreach (PrimitiveResult primitiveResult in accessSequenceResult.PrimitiveResult)
            {
                readResult = primitiveResult as PrimitiveReadResult;
                if (null != readResult)
                {
                    accessResult.ReadResult = readResult;
                }
            }

            return Result.Success;
        }
    }
}
