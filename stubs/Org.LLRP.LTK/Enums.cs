/*
 * Stand-in for the LLRP toolkit (not the real library): the LLRP enumerations the code uses,
 * numbered as the LLRP protocol numbers them.
 */
namespace Org.LLRP.LTK.LLRPV1
{
    /// <summary>
    /// The LLRP protocol defines more status codes than these five, such as M_ParameterError (100)
    /// and M_MissingParameter (103); any other code cannot be represented here.
    /// </summary>
    public enum ENUM_StatusCode { M_Success = 0, M_FieldError = 101, M_UnsupportedMessage = 109, A_Invalid = 400, R_DeviceError = 401 }
    public enum ENUM_AccessSpecState { Disabled = 0, Active = 1 }
    public enum ENUM_AccessSpecStopTriggerType { Null = 0, Operation_Count = 1 }
    public enum ENUM_AccessReportTriggerType { Whenever_ROReport_Is_Generated = 0, End_Of_AccessSpec = 1 }
    public enum ENUM_AirProtocols { Unspecified = 0, EPCGlobalClass1Gen2 = 1 }
    public enum ENUM_AISpecStopTriggerType { Null = 0, Duration = 1, GPI_With_Timeout = 2, Tag_Observation = 3 }
    public enum ENUM_AISpecEventType { End_Of_AISpec = 0 }
    public enum ENUM_C1G2ReadResultType { Success = 0, Nonspecific_Tag_Error = 1, No_Response_From_Tag = 2, Nonspecific_Reader_Error = 3, Memory_Overrun_Error = 4, Memory_Locked_Error = 5, Incorrect_Password_Error = 6 }
    public enum ENUM_C1G2WriteResultType { Success = 0, Tag_Memory_Overrun_Error = 1, Tag_Memory_Locked_Error = 2, Insufficient_Power = 3, Nonspecific_Tag_Error = 4, No_Response_From_Tag = 5, Nonspecific_Reader_Error = 6, Incorrect_Password_Error = 7 }
    public enum ENUM_ConnectionAttemptStatusType { Success = 0, Failed_A_Reader_Initiated_Connection_Already_Exists = 1, Failed_A_Client_Initiated_Connection_Already_Exists = 2, Failed_Reason_Other_Than_A_Connection_Already_Exists = 3, Another_Connection_Attempted = 4 }
    /// <summary>
    /// Only All is defined here. The LLRP protocol also numbers single parts, such as
    /// Identification (1) and AntennaConfiguration (3), for a partial request.
    /// </summary>
    public enum ENUM_GetReaderConfigRequestedData { All = 0 }
    public enum ENUM_KeepaliveTriggerType { Null = 0, Periodic = 1 }
    public enum ENUM_NotificationEventType { Upon_Hopping_To_Next_Channel = 0, GPI_Event = 1, ROSpec_Event = 2, Report_Buffer_Fill_Warning = 3, Reader_Exception_Event = 4, RFSurvey_Event = 5, AISpec_Event = 6, AISpec_Event_With_Details = 7, Antenna_Event = 8 }
    public enum ENUM_ReaderExceptionEventType { }
    public enum ENUM_ROReportTriggerType { None = 0, Upon_N_Tags_Or_End_Of_AISpec = 1, Upon_N_Tags_Or_End_Of_ROSpec = 2 }
    public enum ENUM_ROSpecStartTriggerType { Null = 0, Immediate = 1, Periodic = 2, GPI = 3 }
    public enum ENUM_ROSpecState { Disabled = 0, Inactive = 1, Active = 2 }
    public enum ENUM_ROSpecStopTriggerType { Null = 0, Duration = 1, GPI_With_Timeout = 2 }
    public enum ENUM_C1G2DRValue { DRV_8 = 0, DRV_64_3 = 1 }
    public enum ENUM_C1G2MValue { MV_FM0 = 0, MV_2 = 1, MV_4 = 2, MV_8 = 3 }
    public enum ENUM_C1G2ForwardLinkModulation { PR_ASK = 0, SSB_ASK = 1, DSB_ASK = 2 }
    public enum ENUM_C1G2SpectralMaskIndicator { Unknown = 0, SI = 1, MI = 2, DI = 3 }
}
