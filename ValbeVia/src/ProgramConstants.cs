/*
 * Shared constants for tag handling: enums naming tag memory fields, tag models, sensors and
 * flag-write actions, plus lookup tables between EPC header strings and tag models. All of it is
 * static or nested, so instances of the class carry no state.
 */
using System.Collections.Generic;

namespace ValbeVia
{
  public class ProgramConstants
  {
    public ProgramConstants()
    {
    }

    /// <summary>
    /// Members take sequential values from 0, so ProductConfig is 1 and CRC is 29; inserting a
    /// member shifts every later value.
    /// </summary>
    public enum MemoryDataTypes
    {
      ProductID = 0,
      ProductConfig,
      Flags_300,
      Flags_Old_100,
      Flags_100,
      Flags_200,
      WakeupDuration,
      StartTime,
      BatteryVoltage,
      AdcReadLight,
      AdcReadTemp,
      AdcReadHumidity,
      WakeCount,
      Temperature_1837,
      Temperature_300,
      Temperature_100,
      Temperature_Old,
      Humidity_300,
      Humidity_100,
      Humidity_Old,
      Light_Old_100,
      Light_100,
      Light_200,
      AvgTemp,
      AvgHumidity,
      AvgLight,
      NumWakes,
      ReadCount_300,
      Reserved,
      CRC,
    }

    public enum PrivevelTagTypeReadCounts
    {
      UNKNOWN = 0,
      PCTOLD100 = 7,
      PCT100 = 6,
      PCT200 = 80,
    }

    public enum PrivevelTagType
    {
      UNKNOWN = 0,
      PCTOLD100 = 99,
      PCT100 = 100,
      PCT200 = 200,
      PCT300 = 300,
      PCT1837 = 1837,
    }

    /// <summary>
    /// Keys are EPC header strings and values the tag model; WriteEPCWindow lists these pairs as
    /// its tag-type choices, showing the model and keeping the header as the selected value.
    /// </summary>
    public static Dictionary<string, PrivevelTagType> PCHeaderDictionary { get; } = new Dictionary<string, PrivevelTagType>()
    {
      { "504F57455243415354100", PrivevelTagType.PCT100},
      { "E200680D", PrivevelTagType.PCTOLD100},
      { "504F57455243415354200", PrivevelTagType.PCT200},
      { "504F57455243415354300", PrivevelTagType.PCT300},
      { "1837", PrivevelTagType.PCT1837},
    };

    /// <summary>
    /// Maps a model back to its header string; WriteEPCWindow uses it to preselect the header of an
    /// existing tag.
    /// </summary>
    public static Dictionary<PrivevelTagType, string> PCInvertedHeaderDictionary { get; } = new Dictionary<PrivevelTagType, string>()
    {
      { PrivevelTagType.PCT100, "504F57455243415354100"},
      { PrivevelTagType.PCTOLD100, "E200680D"},
      { PrivevelTagType.PCT200, "504F57455243415354200"},
      { PrivevelTagType.PCT300, "504F57455243415354300"},
      { PrivevelTagType.PCT1837, "1837"},
    };

    /// <summary>
    /// Flags combine bitwise, so HUMIDITY | TEMPERATURE is 0x5.
    /// </summary>
    [System.Flags]
    public enum TagSensors
    {
      NONE = 0x0,
      HUMIDITY = 0x1,
      LIGHT = 0x2,
      TEMPERATURE = 0x4,
    }

    /// <summary>
    /// Each action is a separate bit, so SetStartFlag | SetEraseMemoryFlag is 0x14.
    /// </summary>
    [System.Flags]
    public enum WriteFlagActions
    {
      None = 0x0,
      ClearAllFlags = 0x1,            //      ClearAllFlags
      SetLocateFlag = 0x2,            //      *10
      SetStartFlag = 0x4,             //      *11
      SetStopFlag = 0x8,              //      *20
      SetEraseMemoryFlag = 0x10,      //      *22
      SetUpdateAveragesFlag = 0x20    //      *3x
    }
  }

}
