using System.Threading;

using Org.LLRP.LTK.LLRPV1;

namespace Impinj.OctaneSdk.Internals
{
  // All of the useful C# SDK methods that use the services of the LTK .NET assembly are implemented as partial
  // methods in the LtkProxy class.  The methods presented in this file provide utilities used by the higher-level
  // algorithm-providing methods implemented elsewhere.
  public partial class LtkProxy
  {
    // Ensure that Octane SDK client code is not trying to execute an access command while executing
    // a callback.  Callbacks are asynchronous from a client code perspective and there is no reasonable
    // way to correctly route the associated responses back to the right blocking LLRP messages.
    private Result checkAccessContext(string whence)
    {
      // Only the thread recorded for callbacks is refused; any other thread passes.
      if (Thread.CurrentThread == callbackThreadId) {
        Log(LogLevel.Error, LogOrigin.ApiInput, "{0}: Cannot invoke access method from callback context", whence);
        // The refusal happens before anything is sent, so no LLRP request is issued from a
        // callback thread.
        return Result.ThreadContextError;
      }
      return Result.Success;
    }

    // The access methods share a common set of parameters, which are handled in this routine.
    private Result validateCommonParams(CommonAccessParams commonParams, FeatureSet featureSet, ErrorMessageReceiver errors)
    {
      // Every check runs even after one fails, so a single call reports all problems through
      // errors.
      bool valid = true;

      // A null TargetTag skips all tag checks and stays null.
      if (null != commonParams.TargetTag)
      {
        // The stripped, and later PC-prefixed, value replaces TargetTag on commonParams, and that
        // rewritten value is what the sequence builders receive.
        commonParams.TargetTag = HexString.RemoveHexStringDelimiters(commonParams.TargetTag);

        // Confirm that the string contains only acceptable characters.
        Result result = HexString.ValidateTargetTagContent(commonParams.TargetTag);
        if (Common.Result.Success != result)
        {
          errors.Add(LogLevel.Error, LogOrigin.ApiInput, "TargetTag string contains invalid content");
          valid = false;
        }

        // Confirm that the string length is a word multiple.
        if (0 < commonParams.TargetTag.Length % (8 / 2))
        {
          errors.Add(LogLevel.Error, LogOrigin.ApiInput, "TargetTag must be word (16-bit) aligned");
          valid = false;
        }

        // 124 hex characters is 31 words, the same limit that applies to NewEpc.
        if ((124) < commonParams.TargetTag.Length)
        {
          errors.Add(LogLevel.Error, LogOrigin.ApiInput, "TargetTag exceeds maximum word count {0}",
            commonParams.TargetTag.Length);
          valid = false;
        }

        // Prepend the PC word calculated for the tag.
        commonParams.TargetTag = HexString.CalculatePcWordHexString(commonParams.TargetTag) + commonParams.TargetTag;
      }

      int antennaPortNumber = commonParams.AntennaPortNumber;
      // Accepts 0 through AntennaCount inclusive; with 4 antennas, ports 0 to 4 pass.
      if (0 > antennaPortNumber || antennaPortNumber > featureSet.AntennaCount)
      {
        errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Antenna port is not available on the reader");
        valid = false;
      }

      // A null AccessPassword is accepted and left null.
      if (null != commonParams.AccessPassword)
      {
        commonParams.AccessPassword = HexString.RemoveHexStringDelimiters(commonParams.AccessPassword);

        // Confirm that the string contains only acceptable characters.
        Result result = HexString.ValidateHexStringContent(commonParams.AccessPassword);
        if (Common.Result.Success != result)
        {
          errors.Add(LogLevel.Error, LogOrigin.ApiInput, "AccessPassword string contains invalid content");
          valid = false;
        }

        // Confirm that the string length is exactly 32 bit.
        if (8 != commonParams.AccessPassword.Length)
        {
          // Eight hex characters make 32 bits, and any other length, shorter or longer, is
          // rejected.
          errors.Add(LogLevel.Error, LogOrigin.ApiInput, "AccessPassword length is out of range ({0})",
            commonParams.AccessPassword.Length);
          valid = false;
        }
      }

      // These are somewhat open-ended parameters.  They have to be positive, but there isn't a well-defined
      // maximum set by either spec.  We pick a reasonable maximum for simple error checking purposes.
      if (0 > commonParams.RetryCount || 10 < commonParams.RetryCount)
      {
        errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Retry count is out of range ({0})", commonParams.RetryCount);
        valid = false;
      }

      int timeoutInMs = commonParams.TimeoutInMs;
      // Accepts 100 ms to 60000 ms, one minute, inclusive.
      if (100 > timeoutInMs || 60000 < timeoutInMs)
      {
        errors.Add(LogLevel.Error, LogOrigin.ApiInput, "Timeout value is out of range ({0})", timeoutInMs);
        valid = false;
      }

      if (!valid) return Result.InvalidSettings;
      return Result.Success;
    }

    // Sets the level of a GPO port on the reader.
    public Result setGpo(int portNumber, bool newLevel)
    {
      string whence = "SetGpo";
      Result result = checkConnected(whence);
      if (Result.Success != result) return result;

      MSG_SET_READER_CONFIG request = new MSG_SET_READER_CONFIG();
      // Each request writes exactly one GPO.
      request.GPOWriteData = new PARAM_GPOWriteData[] { new PARAM_GPOWriteData() };
      request.GPOWriteData[0].GPOData = newLevel;
      // The port number is not range-checked here, and the cast to ushort keeps only its low 16
      // bits.
      request.GPOWriteData[0].GPOPortNumber = (ushort)portNumber;

      result = Transact_SET_READER_CONFIG(whence, request);

      return result;
    }

    // This client-supplied method provides the implementation for the Connection State Changed notification.
    public void raiseConnectionChanged(ApplicationConnectionState state)
    {
      ConnectionChangedEventArgs eventArgs = new ConnectionChangedEventArgs();
      eventArgs.ReaderIdentity = Reader.ReaderIdentity;
      // No reader time is passed in, so the event is stamped with the host's UTC clock.
      eventArgs.Timestamp = System.DateTime.UtcNow;
      eventArgs.State = state;

      // The trace is written before handlers run, so it is logged even if a handler throws.
      Log(LogLevel.Trace, LogOrigin.OctaneSdkLibrary, "Event ConnectionChanged state={0}", state);

      Reader.OnConnectionChanged(eventArgs);
    }

    // This client-supplied method provides the implementation for the Connection Attempted notification.
    public void raiseConnectionAttempted(ulong whenMicroseconds)
    {
      ConnectionAttemptedEventArgs eventArgs = new ConnectionAttemptedEventArgs();
      eventArgs.ReaderIdentity = Reader.ReaderIdentity;
      // The reader's microsecond time is converted through LlrpTime for the event timestamp.
      eventArgs.Timestamp = LlrpTime.Convert(whenMicroseconds);

      Log(LogLevel.Trace, LogOrigin.OctaneSdkLibrary, "Event ConnectionAttempted");

      Reader.OnConnectionAttempted(eventArgs);
    }

    // This client-supplied method provides the implementation for the Reader Started notification.
    public void raiseStarted(ulong whenMicroseconds)
    {
      StartedEventArgs eventArgs = new StartedEventArgs();
      eventArgs.ReaderIdentity = Reader.ReaderIdentity;
      eventArgs.Timestamp = LlrpTime.Convert(whenMicroseconds);
      // Started always reports Singulating, and Stopped always reports Ready.
      eventArgs.State = OperationalState.Singulating;

      Log(LogLevel.Trace, LogOrigin.OctaneSdkLibrary, "Event Started");

      Reader.OnStarted(eventArgs);
    }

    // This client-supplied method provides the implementation for the Reader Stopped notification.
    public void raiseStopped(ulong whenMicroseconds)
    {
      StoppedEventArgs eventArgs = new StoppedEventArgs();
      eventArgs.ReaderIdentity = Reader.ReaderIdentity;
      eventArgs.Timestamp = LlrpTime.Convert(whenMicroseconds);
      eventArgs.State = OperationalState.Ready;

      Log(LogLevel.Trace, LogOrigin.OctaneSdkLibrary, "Event Stopped");

      Reader.OnStopped(eventArgs);
    }

    // This client-supplied method provides the implementation for the Tags Reported notification.
    public void raiseTagsReported(TagReport tagReport)
    {
      TagsReportedEventArgs eventArgs = new TagsReportedEventArgs();
      eventArgs.ReaderIdentity = Reader.ReaderIdentity;
      eventArgs.Timestamp = System.DateTime.UtcNow;
      eventArgs.TagReport = tagReport;

      // Tags.Count is read here, so tagReport and its Tags must be non-null before the event is
      // raised.
      Log(LogLevel.Trace, LogOrigin.OctaneSdkLibrary, "Event TagsReported tagCount={0}",
        tagReport.Tags.Count);

      Reader.OnTagsReported(eventArgs);
    }

    // This client-supplied method provides the implementation for the GPI Changed notification.
    public void raiseGpiChanged(ulong whenMicroseconds, int portNumber, bool newLevel)
    {
      GpiChangedEventArgs eventArgs = new GpiChangedEventArgs();
      eventArgs.ReaderIdentity = Reader.ReaderIdentity;
      eventArgs.Timestamp = LlrpTime.Convert(whenMicroseconds);
      eventArgs.PortNumber = portNumber;
      if (newLevel) eventArgs.State = GpioState.High; else eventArgs.State = GpioState.Low;

      Log(LogLevel.Trace, LogOrigin.OctaneSdkLibrary, "Event GpiChanged portNumber={0}, newLevel={1}",
        portNumber, eventArgs.State);

      Reader.OnGpiChanged(eventArgs);
    }

    // This client-supplied method provides the implementation for the Antenna Changed notification.
    public void raiseAntennaChanged(ulong whenMicroseconds, int portNumber, bool isConnected)
    {
      AntennaChangedEventArgs eventArgs = new AntennaChangedEventArgs();
      eventArgs.ReaderIdentity = Reader.ReaderIdentity;
      eventArgs.Timestamp = LlrpTime.Convert(whenMicroseconds);
      eventArgs.PortNumber = portNumber;
      if (isConnected) eventArgs.State = AntennaConnectionState.Connected;
      else eventArgs.State = AntennaConnectionState.NotConnected;

      Log(LogLevel.Trace, LogOrigin.OctaneSdkLibrary, "Event AntennaChanged portNumber={0}, state={1}",
        portNumber, eventArgs.State);

      Reader.OnAntennaChanged(eventArgs);
    }

    // This client-supplied method provides the implementation for the Report Buffer Warned notification.
    public void raiseReportBufferWarned(ulong whenMicroseconds, int percentFull)
    {
      ReportBufferWarnedEventArgs eventArgs = new ReportBufferWarnedEventArgs();
      eventArgs.ReaderIdentity = Reader.ReaderIdentity;
      eventArgs.Timestamp = LlrpTime.Convert(whenMicroseconds);
      eventArgs.PercentFull = percentFull;

      Log(LogLevel.Trace, LogOrigin.OctaneSdkLibrary, "Event ReportBufferWarned percentFull={0}",
        percentFull);

      Reader.OnReportBufferWarned(eventArgs);
    }

    // This client-supplied method provides the implementation for the Report Buffer Overflowed notification.
    public void raiseReportBufferOverflowed(ulong whenMicroseconds)
    {
      ReportBufferOverflowedEventArgs eventArgs = new ReportBufferOverflowedEventArgs();
      eventArgs.ReaderIdentity = Reader.ReaderIdentity;
      eventArgs.Timestamp = LlrpTime.Convert(whenMicroseconds);

      Log(LogLevel.Trace, LogOrigin.OctaneSdkLibrary, "Event ReportBufferOverflowed");

      Reader.OnReportBufferOverflowed(eventArgs);
    }

    // This client-supplied method provides the implementation for the Reader Exception notification.
    public void raiseReaderException(ulong whenMicroseconds, string message)
    {
      ReaderExceptionOccuredEventArgs eventArgs = new ReaderExceptionOccuredEventArgs();
      eventArgs.ReaderIdentity = Reader.ReaderIdentity;
      eventArgs.Timestamp = LlrpTime.Convert(whenMicroseconds);
      eventArgs.Message = message;

      // Reader exceptions are logged at Error level, while the other events are logged at Trace.
      Log(LogLevel.Error, LogOrigin.OctaneSdkLibrary, "Event ReaderException message='{0}'", message);

      Reader.OnReaderExceptionOccured(eventArgs);
    }
  }
}
