namespace Impinj.OctaneSdk.Internals
{
  // All of the useful C# SDK methods that use the services of the LTK .NET assembly are implemented as partial
  // methods in the LtkProxy class.  The methods presented in this file straigtforwardly transform the calling
  // arguments into an equivalent sequence of primitive operations and package and execute that sequence.
  public partial class LtkProxy
  {
    // Refer to the LtkProxy class for an overview of the class's mechanics.
    //
    // Input:  A ReadAccessPasswordParams structure that specifies the access parameters.
    // Output: A ReadAccessPasswordResult structure that provides the access result.
    private Result readAccessPassword(ReadAccessPasswordParams readAccessPasswordParams, out ReadAccessPasswordResult readAccessPasswordResult)
    {
      string whence = "ReadAccessPassword";
      readAccessPasswordResult = null;
      ReadAccessPasswordParams accessParams = new ReadAccessPasswordParams(readAccessPasswordParams);
      ErrorMessageReceiver errors = makeErrorMessageReceiver();

      // Stages stop at the first non-success result, and the callback thread check comes before
      // validation, so nothing is validated or sent from a callback.
      Result result;
      result = checkConnected(whence);
      if (Common.Result.Success != result) return result;
      result = checkAccessContext(whence);
      if (Common.Result.Success != result) return result;
      result = validateReadAccessPassword(accessParams, FeatureSet, errors);
      if (Common.Result.Success != result) return result;
      RunPrimitiveSequenceParams accessSequenceParams;
      result = createReadAccessPasswordSequence(accessParams, out accessSequenceParams);
      if (Common.Result.Success != result) return result;
      RunPrimitiveSequenceResult accessSequenceResult;

      result = runPrimitiveSequence(accessSequenceParams, false, out accessSequenceResult);
      if (Common.Result.Success != result) return result;
      result = assignReadAccessPasswordResults(accessSequenceResult, out readAccessPasswordResult);
      if (Common.Result.Success != result) return result;
      return result;
    }

    /// <summary>
    /// Only the common parameters are checked, because every access password read uses the same
    /// fixed range.
    /// </summary>
    private Result validateReadAccessPassword(ReadAccessPasswordParams accessParams, FeatureSet featureSet, ErrorMessageReceiver errors)
    {
      bool valid = true;

      Result result;
      result = validateCommonParams(accessParams, featureSet, errors);
      if (Common.Result.Success != result) valid = false;

      if (!valid) return Result.InvalidSettings;
      return Result.Success;
    }

    private Result createReadAccessPasswordSequence(ReadAccessPasswordParams accessParams, out RunPrimitiveSequenceParams accessSequenceParams)
    {
      accessSequenceParams = new RunPrimitiveSequenceParams(accessParams);

      // Read the access password word pair.
      PrimitiveReadParams primitiveReadParams = new PrimitiveReadParams();
      primitiveReadParams.MemoryBank = MemoryBank.Reserved;
      // In the Gen2 reserved bank, words 0 and 1 hold the kill password, so the access password is
      // words 2 and 3. Those two words give 8 hex characters, or 32 bits.
      primitiveReadParams.WordPointer = 2;
      primitiveReadParams.WordCount = 2;
      accessSequenceParams.PrimitiveParams.Add(primitiveReadParams);

      return Result.Success;
    }

    private Result assignReadAccessPasswordResults(RunPrimitiveSequenceResult accessSequenceResult, out ReadAccessPasswordResult accessResult)
    {
      accessResult = new ReadAccessPasswordResult(accessSequenceResult);

      // The last read result wins. If none comes back, ReadResult stays as the constructor set it.
      foreach (PrimitiveResult primitiveResult in accessSequenceResult.PrimitiveResult)
      {
        PrimitiveReadResult readResult = primitiveResult as PrimitiveReadResult;
        if (null != readResult) accessResult.ReadResult = readResult;
      }

      return Result.Success;
    }
  }
}
