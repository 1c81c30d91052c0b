/*
 * Programs a tag's EPC. It validates the parameters and builds a primitive sequence: a write into
 * EPC memory, an optional read-back and an optional lock. It runs the sequence, sorts the
 * per-primitive results and checks the read-back against the written data. Each stage returns a
 * Result, and the first one that is not Success ends the call. The same accessParams instance
 * passes through validation, sequence building and verification because each stage relies on the
 * earlier stage's edits to NewEpc.
 */
using System;

namespace Impinj.OctaneSdk.Internals
{
  // All of the useful C# SDK methods that use the services of the LTK .NET assembly are implemented as partial
  // methods in the LtkProxy class.  The methods presented in this file straigtforwardly transform the calling
  // arguments into an equivalent sequence of primitive operations and package and execute that sequence.
  public partial class LtkProxy
  {
    // Refer to the LtkProxy class for an overview of the class's mechanics.
    //
    // Input:  A ProgramEpcParams structure that specifies the access parameters.
    // Output: A ProgramEpcResult structure that provides the access result.
    private Result programEpc(ProgramEpcParams programEpcParams, out ProgramEpcResult programEpcResult)
    {
      string whence = "ProgramEpc";
      programEpcResult = null;
      ProgramEpcParams accessParams = new ProgramEpcParams(programEpcParams);
      ErrorMessageReceiver errors = makeErrorMessageReceiver();

      Result result;
      result = checkConnected(whence);
      if (Common.Result.Success != result) return result;
      result = checkAccessContext(whence);
      if (Common.Result.Success != result) return result;
      // Validation strips delimiters from NewEpc on accessParams in place, so later stages see
      // bare hex digits.
      result = validateProgramEpc(accessParams, FeatureSet, errors);
      if (Common.Result.Success != result) return result;
      RunPrimitiveSequenceParams accessSequenceParams;
      result = createProgramEpcSequence(accessParams, out accessSequenceParams);
      if (Common.Result.Success != result) return result;
      RunPrimitiveSequenceResult accessSequenceResult;
      result = runPrimitiveSequence(accessSequenceParams, false, out accessSequenceResult);
      if (Common.Result.Success != result) return result;
      result = assignProgramEpcResults(accessSequenceResult, out programEpcResult);
      if (Common.Result.Success != result) return result;
      // Verification can only downgrade the access result to WriteVerifyFailure; its own return
      // value is Success.
      result = verifyProgramEpcResults(accessParams, programEpcResult);
      if (Common.Result.Success != result) return result;
      return result;
    }

    private Result validateProgramEpc(ProgramEpcParams accessParams, FeatureSet featureSet, ErrorMessageReceiver errors)
    {
      // Every check runs even after one fails, so errors collects all problems, but the caller
      // gets the single Result InvalidSettings.
      bool valid = true;

      Result result;
      result = validateCommonParams(accessParams, featureSet, errors);
      if (Common.Result.Success != result) valid = false;

      if (null != accessParams.NewEpc)
      {
        // Delimiters are removed before the length checks so that only hex digits are counted.
        accessParams.NewEpc = HexString.RemoveHexStringDelimiters(accessParams.NewEpc);

        result = HexString.ValidateHexStringContent(accessParams.NewEpc);
        if (Common.Result.Success != result)
        {
          errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewEpc hex string contains invalid content");
          valid = false;
        }
        // 8/2 is 4 hex digits per 16-bit word; "3000AB" has 6 digits, 6 % 4 = 2, so it is
        // rejected.
        if (0 < accessParams.NewEpc.Length % (8/2))
        {
          errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewEpc must be word (16-bit) aligned");
          valid = false;
        }
        // The limit is measured in hex digits: 124 digits is 31 words, so a 128-digit EPC is
        // rejected.
        if ((124) < accessParams.NewEpc.Length)
        {
          errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewEpc exceeds maximum word count ({0})", accessParams.NewEpc.Length);
          valid = false;
        }
      }
      else
      {
        errors.Add(LogLevel.Error, LogOrigin.ApiInput, "NewEpc is a mandatory parameter and was omitted");
        valid = false;
      }

      if (accessParams.IsBlockWriteUsed)
      {
        // A count of 2 needs reader support for multiword block writes; a count of 3 fails here
        // too when that support is missing, giving two errors.
        if (1 < accessParams.BlockWriteWordCount)
        {
          if (!featureSet.IsMultiwordBlockWriteAvailable)
          {
            errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Multiword BlockWriteWordCount not available");
            valid = false;
          }
        }
        // Only 1 or 2 pass this check, so 0 and negative counts are rejected here.
        if (1 != accessParams.BlockWriteWordCount && 2 != accessParams.BlockWriteWordCount)
        {
          errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Invalid BlockWriteWordCount specified ({0})",
            accessParams.BlockWriteWordCount);
          valid = false;
        }
      }

      // Catches integers cast to LockType that match no named value.
      if (!Enum.IsDefined(typeof(LockType), accessParams.LockType))
      {
        errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Invalid value for LockType field ({0})", accessParams.LockType);
        valid = false;
      }

      if (!valid) return Result.InvalidSettings;
      return Result.Success;
    }

    private Result createProgramEpcSequence(ProgramEpcParams accessParams, out RunPrimitiveSequenceParams accessSequenceParams)
    {
      accessSequenceParams = new RunPrimitiveSequenceParams(accessParams);

      // The calculated PC word is prepended, so the write at word pointer 1 covers the PC word and
      // then the EPC. NewEpc stays changed for the read-back length and for verification.
      accessParams.NewEpc = HexString.CalculatePcWordHexString(accessParams.NewEpc) + accessParams.NewEpc;

      PrimitiveWriteParams primitiveWriteParams = new PrimitiveWriteParams();
      primitiveWriteParams.MemoryBank = MemoryBank.Epc;
      primitiveWriteParams.WordPointer = 1;
      primitiveWriteParams.WriteData = accessParams.NewEpc;
      primitiveWriteParams.IsBlockWriteUsed = accessParams.IsBlockWriteUsed;
      primitiveWriteParams.BlockWriteWordCount = accessParams.BlockWriteWordCount;
      accessSequenceParams.PrimitiveParams.Add(primitiveWriteParams);

      if (accessParams.IsWriteVerified)
      {
        PrimitiveReadParams primitiveReadParams = new PrimitiveReadParams();
        primitiveReadParams.MemoryBank = MemoryBank.Epc;
        primitiveReadParams.WordPointer = 1;
        // Four hex digits per word: a 24-digit EPC becomes 28 digits with the PC word, so 7 words
        // are read back.
        primitiveReadParams.WordCount = accessParams.NewEpc.Length / 4;
        accessSequenceParams.PrimitiveParams.Add(primitiveReadParams);
      }

      // The lock is added after the write and the optional read, so it runs last in the sequence.
      if (LockType.None != accessParams.LockType)
      {
        PrimitiveLockParams primitiveLockParams = new PrimitiveLockParams();
        primitiveLockParams.LockEpcMemory = accessParams.LockType;
        accessSequenceParams.PrimitiveParams.Add(primitiveLockParams);
      }

      return Result.Success;
    }

    private Result assignProgramEpcResults(RunPrimitiveSequenceResult accessSequenceResult, out ProgramEpcResult accessResult)
    {
      accessResult = new ProgramEpcResult(accessSequenceResult);

      // Each primitive is matched by runtime type; if two results of one kind appear, the later
      // one overwrites the earlier.
      foreach (PrimitiveResult primitiveResult in accessSequenceResult.PrimitiveResult)
      {
        PrimitiveWriteResult writeResult = primitiveResult as PrimitiveWriteResult;
        if (null != writeResult) accessResult.WriteResult = writeResult;
        PrimitiveReadResult readResult = primitiveResult as PrimitiveReadResult;
        if (null != readResult) accessResult.ReadResult = readResult;
        PrimitiveLockResult lockResult = primitiveResult as PrimitiveLockResult;
        if (null != lockResult) accessResult.LockResult = lockResult;
      }

      return Result.Success;
    }

    private Result verifyProgramEpcResults(ProgramEpcParams accessParams, ProgramEpcResult accessResult)
    {
      string expectedEpc, actualEpc;
      if (accessParams.IsWriteVerified)
      {
        // The expected value includes the prepended PC word, which matches the read starting at
        // word 1.
        expectedEpc = accessParams.NewEpc;
        expectedEpc = HexString.RemoveHexStringDelimiters(expectedEpc);
        // Both sides are upper-cased so that hex case differences do not count as a mismatch.
        expectedEpc = expectedEpc.ToUpper();
        // Only a successful read is compared; a failed read leaves the result the reader reported.
        if (AccessResult.Success == accessResult.ReadResult.Result)
        {
          actualEpc = accessResult.ReadResult.ReadData;
          actualEpc = HexString.RemoveHexStringDelimiters(actualEpc);
          actualEpc = actualEpc.ToUpper();
          if (!actualEpc.Equals(expectedEpc)) accessResult.Result = AccessResult.WriteVerifyFailure;
        }
      }
      // Note that we don't treat an outright failure (that is, not write verify failure) as an error condition.
      return Result.Success;
    }
  }
}
