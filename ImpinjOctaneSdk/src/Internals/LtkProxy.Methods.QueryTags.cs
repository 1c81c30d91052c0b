using Org.LLRP.LTK.LLRPV1;

namespace Impinj.OctaneSdk.Internals
{
  // All of the useful C# SDK methods that use the services of the LTK .NET assembly are implemented as partial
  // methods in the LtkProxy class.  The methods presented in this file straigtforwardly transform the calling
  // arguments into an equivalent sequence of primitive operations and package and execute that sequence.
  public partial class LtkProxy
  {
    // Refer to the LtkProxy class for an overview of the class's mechanics.
    // Note that the following LLRP messages are used:
    // - START_ROSPEC
    // - GET_REPORT
    // Note that the following LLRP message structures are referenced:
    // - MSG_RO_ACCESS_REPORT::TagReportData[]
    //
    // Input:  An integer specifying the number of milliseconds to gather tags over.
    // Output: A TagReport structure that contains the query results or null if the operation failed.
    private Result queryTags(int milliseconds, out TagReport tagReport)
    {
      string whence = "QueryTags";
      tagReport = null;
      MSG_RO_ACCESS_REPORT response = null;

      Result result;
      result = checkConnectedAndReady(whence);
      if (Common.Result.Success != result) return result;

      // Save the existing Settings, and set the settings to inventory for the given duration and report
      // back the tags seen.  The old settings are restored when done.
      Settings oldSettings = new Settings(Settings);
      // oldSettings is taken before changeSettings runs, so the restore brings back the settings
      // in effect on entry.
      Settings settings = new Settings(Settings);
      settings.AutoStart.Mode = AutoStartMode.None;
      settings.AutoStop.Mode = AutoStopMode.Duration;
      settings.AutoStop.DurationInMs = milliseconds;  // Inventory for this long...
      settings.Report.Mode = ReportMode.BatchAfterStop;   // ...then report back results.
      result = changeSettings(whence, settings);
      // If changeSettings fails, no inventory starts, but the restore below still runs.
      if (Common.Result.Success == result)
      {
        MSG_START_ROSPEC roSpecMessage = new MSG_START_ROSPEC();
        // The wait runs one second past the inventory duration; for example, 2000 ms of inventory
        // gives a 3000 ms timeout.
        int timeoutInMs = milliseconds + 1000;
        roSpecMessage.ROSpecID = 101u;
        result = Transact_ExecuteSequence(whence, timeoutInMs, roSpecMessage, out response);
      }

      if (Common.Result.Success == result)
      {
        ErrorMessageReceiver errors = makeErrorMessageReceiver();
        tagReport = TagReportDecoder.Decode(response, FeatureSet, Reader.ReaderIdentity, errors);
        // A report that fails to decode counts as an error, and tagReport stays null.
        if (null == tagReport) result = Result.Error;
      }

      // Settings are restored on every path. On failure the restore's own result is dropped, so
      // the first error is the one returned.
      if (Common.Result.Success == result)
        result = changeSettings(whence, oldSettings);
      else
        changeSettings(whence, oldSettings);

      return result;
    }

    // Private LtkProxy method providing ability to query the result of an ongoinging or previous operation to
    // manually retrieve report results that otherwise wind up gathered, cached, and communicated via an event.
    // Synchronous applications might call this after (a) Stop(), (b) setting ReportMode.BatchAfterStop, and
    // (c) AutoStartMode (AutoStart.Mode) to None.
    private Result queryTagReport(out TagReport tagReport)
    {
      string whence = "QueryTagReport";
      tagReport = null;

      MSG_RO_ACCESS_REPORT response = null;
      Result result = checkConnected(whence);
      if (Common.Result.Success != result) return result;

      result = Transact_GET_REPORT(whence, out response);
      if (Common.Result.Success != result) return result;
      ErrorMessageReceiver errors = makeErrorMessageReceiver();
      tagReport = TagReportDecoder.Decode(response, FeatureSet, Reader.ReaderIdentity, errors);
      // A failed decode yields Error, with tagReport left null.
      result = null == tagReport ? Result.Error : Result.Success;
      return result;
    }
  }
}
