using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Impinj.OctaneSdk.Internals
{
  // All of the useful C# SDK methods that use the services of the LTK .NET assembly are implemented as partial
  // methods in the LtkProxy class.  The methods presented in this file straigtforwardly transform the calling
  // arguments into an equivalent sequence of primitive operations and package and execute that sequence.
  public partial class LtkProxy
  {
    // Refer to the LtkProxy class for an overview of the class's mechanics.
    // Note that the following LLRP messages are used:
    // - GET_READER_CONFIG
    // - GET_ROSPECS
    //
    // Input:  A StatusRefresh enumeration value specifying what to refresh.
    //         Note that StatusRefresh enumeration values are defined to allow client applications to request an
    //         update of the status information that they just need on an as-needed basis.  Specifying Everything
    //         causes everything to be refreshed which is potentially lengthy because of ROSpec enumeration.
    //         Specifying something less causes less to be refreshed.
    // Output: A Status structure that contains the refreshed result or null if the operation failed.
    private Result queryStatus(StatusRefresh statusRefresh, out Status status)
    {
      string whence = "QueryStatus";
      status = null;

      Result result;
      result = checkConnected(whence);
      if (Common.Result.Success != result) return result;

      // A missing cached Status is reported before any refresh request goes to the reader.
      if (null == Status) return Common.Result.MissingStatus;

      result = refreshStatus(whence, statusRefresh);
      if (Common.Result.Success != result) return result;

      // The caller gets a new Status built from the cached one, not the cached object itself.
      status = new Status(Status);
      return Result.Success;
    }

    private Result refreshStatus(string whence, StatusRefresh statusRefresh)
    {
      Result result;
      switch (statusRefresh)
      {
        // Any value not listed below, including an integer cast to StatusRefresh, is rejected
        // without contacting the reader.
        default:
          Log(LogLevel.Error, LogOrigin.ApiInput, "QueryStatus: Invalid StatusRefresh argument.");
          result = Result.InvalidStatusRefreshArgument;
          break;
        // None sends nothing and returns the cached status as it stands.
        case StatusRefresh.None:
          result = Result.Success;
          break;
        case StatusRefresh.Everything:
          // GET_ROSPECS is sent only if the configuration refresh succeeded, and the first failure
          // is the one returned.
          result = refreshReaderConfig(whence, ENUM_GetReaderConfigRequestedData.All);
          if (Result.Success == result) result = refreshReaderOperation(whence);
          break;
        case StatusRefresh.JustAntennas:
          result = refreshReaderConfig(whence, ENUM_GetReaderConfigRequestedData.All);
          break;
        case StatusRefresh.JustGpis:
          result = refreshReaderConfig(whence, ENUM_GetReaderConfigRequestedData.GPIPortCurrentState);
          break;
      }
      return result;
    }

    private Result refreshReaderConfig(string whence, ENUM_GetReaderConfigRequestedData requestedData)
    {
      MSG_GET_READER_CONFIG request = new MSG_GET_READER_CONFIG();
      MSG_GET_READER_CONFIG_RESPONSE response = null;

      request.RequestedData = requestedData;
      Result result = Transact_GET_READER_CONFIG(whence, request, out response);

      // The response is not read here and only the transaction result is passed back. queryStatus
      // then returns the Status property, so a refresh counts only through what the transaction
      // stores.
      response = null;
      return result;
    }

    private Result refreshReaderOperation(string whence)
    {
      MSG_GET_ROSPECS request = new MSG_GET_ROSPECS();
      MSG_GET_ROSPECS_RESPONSE response = null;

      Result result = Transact_GET_ROSPECS(whence, request, out response);

      response = null;
      return result;
    }

    // Internal LtkProxy-only method providing ability to query the reader features once they have been determined.
    private Result queryFeatureSet(out FeatureSet featureSet)
    {
      string whence = "QueryDefaulSettings";
      featureSet = null;

      Result result;
      result = checkConnected(whence);
      if (Common.Result.Success != result) return result;

      if (null == FeatureSet) return Common.Result.MissingFeatureSet;

      // Unlike queryStatus, the caller receives the object the proxy holds, not a new one.
      featureSet = FeatureSet;
      return Result.Success;
    }
  }
}
