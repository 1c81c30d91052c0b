namespace Impinj.OctaneSdk.Internals
{
  // All of the useful C# SDK methods that use the services of the LTK .NET assembly are implemented as partial
  // methods in the LtkProxy class.  The methods presented in this file straigtforwardly transform the calling
  // arguments into an equivalent sequence of primitive operations and package and execute that sequence.
  public partial class LtkProxy
  {
    // Refer to the LtkProxy class for an overview of the class's mechanics.
    //
    // Input:  A ReadTidMemoryParams structure that specifies the access parameters.
    // Output: A ReadTidMemoryResult structure that provides the access result.
    private Result readTidMemory(ReadTidMemoryParams readTidMemoryParams, out ReadTidMemoryResult readTidMemoryResult)
    {
      // Each stage returns the first non-success result, so later stages never run on an
      // unconnected reader, from a callback thread, or with invalid parameters.
      string whence = "ReadTidMemory";
      readTidMemoryResult = null;
      // Validation rewrites fields of the params it is given, so it works on this new object built
      // from the caller's params.
      ReadTidMemoryParams accessParams = new ReadTidMemoryParams(readTidMemoryParams);
      ErrorMessageReceiver errors = makeErrorMessageReceiver();

      Result result;
      result = checkConnected(whence);
      if (Common.Result.Success != result) return result;
      result = checkAccessContext(whence);
      if (Common.Result.Success != result) return result;
      result = validateReadTidMemory(accessParams, FeatureSet, errors);
      if (Common.Result.Success != result) return result;
      RunPrimitiveSequenceParams accessSequenceParams;
      result = createReadTidMemorySequence(accessParams, out accessSequenceParams);
      if (Common.Result.Success != result) return result;
      RunPrimitiveSequenceResult accessSequenceResult;
      result = runPrimitiveSequence(accessSequenceParams, false, out accessSequenceResult);
      if (Common.Result.Success != result) return result;
      result = assignReadTidMemoryResults(accessSequenceResult, out readTidMemoryResult);
      if (Common.Result.Success != result) return result;
      return result;
    }

    private Result validateReadTidMemory(ReadTidMemoryParams accessParams, FeatureSet featureSet, ErrorMessageReceiver errors)
    {
      bool valid = true;

      Result result;
      result = validateCommonParams(accessParams, featureSet, errors);
      if (Common.Result.Success != result) valid = false;

      // Accepts 1 to 32 words inclusive; for example, a WordCount of 6 reads 12 bytes, or 24 hex
      // characters, of TID.
      if (0 >= accessParams.WordCount || 32 < accessParams.WordCount)
      {
        errors.Add(LogLevel.Error, LogOrigin.ApiInput, "ReadTidMemory WordCount out of range ({0})", accessParams.WordCount);
        valid = false;
      }

      if (!valid) return Result.InvalidSettings;
      return Result.Success;
    }

    private Result createReadTidMemorySequence(ReadTidMemoryParams accessParams, out RunPrimitiveSequenceParams accessSequenceParams)
    {
      accessSequenceParams = new RunPrimitiveSequenceParams(accessParams);

      PrimitiveReadParams primitiveReadParams = new PrimitiveReadParams();
      primitiveReadParams.MemoryBank = MemoryBank.Tid;
      // Pointer 0 starts the read at the first word of the TID bank.
      primitiveReadParams.WordPointer = 0;
      primitiveReadParams.WordCount = accessParams.WordCount;
      accessSequenceParams.PrimitiveParams.Add(primitiveReadParams);

      return Result.Success;
    }

    private Result assignReadTidMemoryResults(RunPrimitiveSequenceResult accessSequenceResult, out ReadTidMemoryResult accessResult)
    {
      accessResult = new ReadTidMemoryResult(accessSequenceResult);

      // If several read results come back, the last one wins. If none comes back, ReadResult stays
      // as the constructor set it.
      foreach (PrimitiveResult primitiveResult in accessSequenceResult.PrimitiveResult)
      {
        PrimitiveReadResult readResult = primitiveResult as PrimitiveReadResult;
        if (null != readResult) accessResult.ReadResult = readResult;
      }

      return Result.Success;
    }
  }
}
