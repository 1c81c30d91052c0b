/*
 * Finishes a ProgramUserBlock run. assignProgramUserBlockResults sorts the primitive results into
 * write, read and block-permalock slots by runtime type. verifyProgramUserBlockResults then
 * compares a successful read-back with the written block. A mismatch is recorded as
 * WriteVerifyFailure in the result object, while both methods return Success.
 */
using System;
using System.Net.Sockets;

namespace Impinj.OctaneSdk.Internals
{
    public partial class LtkProxy
    {
        // Implementation of the ProgramUserBlock API
        private Result assignProgramUserBlockResults(RunPrimitiveSequenceResult accessSequenceResult, out ProgramUserBlockResult accessResult)
        {
            accessResult = new ProgramUserBlockResult(accessSequenceResult);

            PrimitiveWriteResult writeResult;
            PrimitiveReadResult readResult;
            PrimitiveSetBlockPermalockResult blockPermalockResult;

            // The loop keeps the last result of each type and skips any result that matches none
            // of the three types.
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

                blockPermalockResult = primitiveResult as PrimitiveSetBlockPermalockResult;
                if (null != blockPermalockResult)
                {
                    accessResult.BlockPermalockResult = blockPermalockResult;
                }
            }

            return Result.Success;
        }

        /// <summary>
        /// Strips delimiters and upper-cases both sides, so "00ff" written and "00FF" read are
        /// equal. Nothing is compared when IsWriteVerified is false or the read did not succeed.
        /// </summary>
        private Result verifyProgramUserBlockResults(ProgramUserBlockParams accessParams, ProgramUserBlockResult accessResult)
        {
            if (accessParams.IsWriteVerified)
            {
                string writeData = accessParams.NewUserBlock;

                writeData = HexString.RemoveHexStringDelimiters(writeData);
                writeData = writeData.ToUpper();

                if (AccessResult.Success == accessResult.ReadResult.Result)
                {
                    string readData = accessResult.ReadResult.ReadData;

                    readData = HexString.RemoveHexStringDelimiters(readData);
                    readData = readData.ToUpper();

                    // A mismatch only changes the result object's status, never the Result
                    // returned by this method.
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
