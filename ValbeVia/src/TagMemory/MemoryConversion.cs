/*
 * Turns raw tag memory words into display strings, choosing a converter by MemoryDataTypes value
 * through two TranslateValue overloads: one for 16-bit words and one for 32-bit values that
 * returns an object. Each converter applies a fixed formula or bit test, and several treat 0xFFFF,
 * often also 0x0000, as no reading and return "N/A". The 200-series temperature converter maps the
 * word to a ratio, locates it in the sorted KOhmsToDegC table by linear search and interpolates
 * between neighbouring entries. The ADC-read and average converters first cut the value down to 10
 * bits and then reuse the 200-series and old-100 converters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValbeVia.Wrappers;

namespace ValbeVia.TagMemory
{
    public static class MemoryConversion
    {
        // a static list of KOhmsToDegC to populate the tEpc string
        private static readonly SortedList<double, int> KOhmsToDegC = new SortedList<double, int>()
        {
            { 195.652,-40 },
            { 148.171,-35 },
            { 113.347,-30 },
            {  87.559,-25 },
            {  68.237,-20 },
            {  53.65 ,-15 },
            {  42.506,-10 },
            {  33.892, -5 },
            {  27.219,  0 },
            {  22.021,  5 },
            { 17.926, 10 },
            { 14.674, 15 },
            { 12.081, 20 },
            { 10, 25 },
            { 8.315, 30 },
            { 6.948, 35 },
            { 5.834, 40 },
            { 4.917, 45 },
            { 4.161, 50 },
            { 3.535, 55 },
            { 3.014, 60 },
            { 2.586, 65 },
            { 2.228, 70 },
            { 1.925, 75 },
            { 1.669, 80 },
            { 1.452, 85 },
            { 1.268, 90 },
            { 1.11, 95 },
            { 0.974, 100 },
            { 0.858, 105 },
            { 0.758, 110 },
            { 0.672, 115 },
            { 0.596, 120 },
            { 0.531, 125 }
        };

        // Translation function that calls proper one based on data type.. 16 bit values
        public static string TranslateValue(UInt16 dataWord, ProgramConstants.MemoryDataTypes dataType)
        {
            // Maps each 16-bit data type to its converter. Reserved always gives "N/A", and a type
            // without a case gives an empty string. Temperature_Old is decoded by the 200-series
            // converter, and the ADC-read types reuse other series' converters after a 10-bit
            // check.
            switch (dataType)
            {                
                case ProgramConstants.MemoryDataTypes.ProductID:
                    return GetProductId(dataWord);
                case ProgramConstants.MemoryDataTypes.ProductConfig:
                    return GetProductConfig(dataWord);
                case ProgramConstants.MemoryDataTypes.Flags_300:
                    return GetTagFlags_300(dataWord);
                case ProgramConstants.MemoryDataTypes.Flags_Old_100:
                    return GetTagFlags_Old_100(dataWord);
                case ProgramConstants.MemoryDataTypes.Flags_100:
                    return GetTagFlags_100(dataWord);
                case ProgramConstants.MemoryDataTypes.Flags_200:
                    return GetTagFlags_200(dataWord);
                case ProgramConstants.MemoryDataTypes.WakeupDuration:
                    return GetWakeupDuration(dataWord);
                case ProgramConstants.MemoryDataTypes.Reserved:
                    return "N/A";
                case ProgramConstants.MemoryDataTypes.Temperature_1837:
                    return GetTemperature_1837(dataWord);
                case ProgramConstants.MemoryDataTypes.Temperature_300:
                    return GetTemperature_300(dataWord);
                case ProgramConstants.MemoryDataTypes.Temperature_100:
                    return GetTemperature_100(dataWord);
                case ProgramConstants.MemoryDataTypes.Temperature_Old:
                    return GetTemperature_200(dataWord);
                case ProgramConstants.MemoryDataTypes.Light_Old_100:
                    return GetLight_OLD100(dataWord);
                case ProgramConstants.MemoryDataTypes.Light_100:
                    return GetLight_100(dataWord);
                case ProgramConstants.MemoryDataTypes.Light_200:
                    return GetLight_200(dataWord);
                case ProgramConstants.MemoryDataTypes.Humidity_300:
                    return GetHumidity_300(dataWord);
                case ProgramConstants.MemoryDataTypes.Humidity_100:
                    return GetHumidity_100(dataWord);
                case ProgramConstants.MemoryDataTypes.Humidity_Old:
                    return GetHumidity_Old100(dataWord);
                case ProgramConstants.MemoryDataTypes.BatteryVoltage:
                    return GetBatteryVoltage(dataWord);
                case ProgramConstants.MemoryDataTypes.AdcReadLight:
                    return GetAdcReadLight(dataWord);
                case ProgramConstants.MemoryDataTypes.AdcReadTemp:
                    return GetAdcReadTemp(dataWord);
                case ProgramConstants.MemoryDataTypes.AdcReadHumidity:
                    return GetAdcReadHumidity(dataWord);
                case ProgramConstants.MemoryDataTypes.ReadCount_300:
                    return GetReadCount_300(dataWord);
                case ProgramConstants.MemoryDataTypes.NumWakes:
                    return GetNumberOfWakeups(dataWord);
                case ProgramConstants.MemoryDataTypes.CRC:
                    return GetCrc(dataWord);
                default:
                    return string.Empty;
            }
        }

        // function for translating 32bit values
        public static object TranslateValue(UInt32 dataWord, ProgramConstants.MemoryDataTypes dataType)
        {
            // Returns object because StartTime yields a DateTime while the average types yield
            // strings, so callers must check the runtime type; any other type gives an empty
            // string.
            switch (dataType)
            {
                case ProgramConstants.MemoryDataTypes.StartTime:
                    return GetStartTime(dataWord);
                case ProgramConstants.MemoryDataTypes.AvgTemp:
                    return GetAverageTemp(dataWord);
                case ProgramConstants.MemoryDataTypes.AvgHumidity:
                    return GetAverageHumidity(dataWord);
                case ProgramConstants.MemoryDataTypes.AvgLight:
                    return GetAverageLight(dataWord);               
                default:
                    return String.Empty;
            }
        }

        // function for interpreting data type Product ID
        private static string GetProductId(UInt16 word)
        {
            // check if word is a valid PrivevelTagType
            if (Enum.IsDefined(typeof(ProgramConstants.PrivevelTagType), (int)word))
            {
                // Parsing the word's decimal text gives the member with that value, whose name is
                // returned; a word with no defined member falls through to "UNKNOWN".
                return ((ProgramConstants.PrivevelTagType)Enum.Parse(typeof(ProgramConstants.PrivevelTagType), word.ToString())).ToString();
            }
            else
            {
                // else return unknown
                return ProgramConstants.PrivevelTagType.UNKNOWN.ToString();
            }
        }
        
        // function for intepreting product config data
        private static string GetProductConfig(UInt16 word)
        {
            // One label per set bit, in the order temperature (0x04), light (0x02), humidity
            // (0x01); e.g. 0x05 gives "TEMP, HUMIDITY", 0x06 gives "TEMP, LIGHT" after trimming,
            // and 0 gives an empty string.
            string retStr = string.Empty;
            retStr += ((word & 0x04) != 0 ? "TEMP, " : "");
            retStr += ((word & 0x02) != 0 ? "LIGHT, " : "");
            retStr += ((word & 0x01) != 0 ? "HUMIDITY" : "");
            return retStr.TrimEnd(new Char[] { ',', ' ' });
        }

        // function for interpreting data type tag flags (PCT300)
        private static string GetTagFlags_300(UInt16 word)
        {
            // Only bit 0 matters here, so 0x0002 reads as RUN MODE while the 100-series decoder
            // would report it as locating.
            if ((word & 0x01) > 0)
                return "LOCATING MODE";
            else
                return "RUN MODE";
        }

        // function for interpreting data type tag flags (PCTOLD100)
        private static string GetTagFlags_Old_100(UInt16 word)
        {
            if ((word & 0x01) > 0)
                return "LOCATING MODE";
            else
                return "RUN MODE";
        }

        // function for interpreting data type tag flags (PCT100)
        private static string GetTagFlags_100(UInt16 word)
        {
            // Any non-zero word counts as locating, not just bit 0.
            if ((word) > 0)
                return "LOCATING MODE";
            else
                return "RUN MODE";
        }

        // function for interpreting data type tag flags (PCT200)
        private static string GetTagFlags_200(UInt16 word)
        {
            string retStr = string.Empty;
            // The word is reinterpreted as WriteFlagActions, and each of the four members tested
            // adds its label when any of its bits are set; the trailing separator is trimmed, so a
            // word with none of them set gives an empty string.
            ProgramConstants.WriteFlagActions writeFlags = (ProgramConstants.WriteFlagActions)word;

            // flags definitions copy over
            retStr += ((writeFlags & ProgramConstants.WriteFlagActions.ClearAllFlags) != 0 ? "START, " : "");
            retStr += ((writeFlags & ProgramConstants.WriteFlagActions.SetLocateFlag) != 0 ? "ERASE, " : "");
            retStr += ((writeFlags & ProgramConstants.WriteFlagActions.SetStartFlag) != 0 ? "LOCATE, " : "");
            retStr += ((writeFlags & ProgramConstants.WriteFlagActions.SetStopFlag) != 0 ? "UPDATE" : "");
            return retStr.TrimEnd(new Char[] { ',', ' ' });
        }

        // function for interpreting data for wakeup duration
        private static string GetWakeupDuration(UInt16 dataWord)
        {
            // Shows the raw count before the duration, e.g. 4 gives "(4) 1m 1.2s".
            return String.Format("({0}) {1}", dataWord, GetWakeupDurationStr(dataWord));
        }

        public static string GetWakeupDurationStr(UInt16 dataWord)
        {
            string retVal = "Invalid";
            const double unitsOfDefTimeSpan = 15.3; // Time in seconds for one unit of time
            const ushort MaxDuration = 5647; // Max duration is 5647

            // Zero and anything above 5647 give "Invalid"; 5647 × 15.3 = 86399.1 s is just under a
            // day, so hours, minutes and seconds cover the whole range and days never need
            // showing.
            if (dataWord > 0 && dataWord <= MaxDuration)
            {
                string strArrangeTime = String.Empty;

                double arrangeTime = dataWord * unitsOfDefTimeSpan;
                // The fractional seconds become milliseconds: 4 units give 61.2 s, so 61 whole
                // seconds and 200 ms, which TimeSpan normalises to 1 minute 1.2 seconds. They are
                // rounded, since the product can fall just short, as 290.6999... s for 19 units.
                TimeSpan wakeupDur = new TimeSpan(0, 0, 0, (int)arrangeTime, (int)Math.Round(arrangeTime % 1 * 1000));

                if (wakeupDur.Hours > 0)
                    strArrangeTime += wakeupDur.ToString("%h") + "h ";
                if (wakeupDur.Minutes > 0)
                    strArrangeTime += wakeupDur.ToString("%m") + "m ";
                // The %f specifier prints only the tenths digit, so 200 ms shows as ".2s"; zero
                // milliseconds simply ends the seconds with "s". Whole minutes show no seconds.
                if (wakeupDur.Seconds > 0 || wakeupDur.Milliseconds > 0)
                    strArrangeTime += wakeupDur.ToString("%s") + (wakeupDur.Milliseconds > 0 ? "." + wakeupDur.ToString("%f") + "s" : "s");

                retVal = strArrangeTime.TrimEnd(new Char[] { ' ' });
            }

            return retVal;
        }

        // 18.37 series temp conversion
        private static string GetTemperature_1837(UInt16 dataWord)
        {
            // The word is taken as a whole Fahrenheit value and converted to Celsius; e.g. 77
            // gives "25.0°C, 77.0°F".
            double uVal = dataWord;
            double tempC = (uVal - 32) / 1.8;
            double tempF = uVal;
            return String.Format("{0:F1}°C, {1:F1}°F", tempC, tempF);
        }

        private static string GetTemperature_300(UInt16 dataWord)
        {
            int wtdVal = dataWord;
            // Both scales are linear over the full 16-bit range: 0 gives -45.0°C and -49.0°F, and
            // 65535 gives 130.0°C and 266.0°F; neither 0 nor 0xFFFF is turned into "N/A".
            double tempC = -45 + 175 * (wtdVal / 65535.0);
            double tempF = -49 + 315 * ( wtdVal / 65535.0);
            return String.Format("{0:F1}°C, {1:F1}°F", tempC, tempF);
        }

        // get temp Celsius.. done by matlab conversion
        private static string GetTemperature_100(UInt16 dataWord)
        {
            const ushort MPS_TEMP_DROP = 4;  // operation set defined in MPS-60001

            // Dropping the low 4 bits leaves a 12-bit value scaled over 4096 steps; e.g. 0x6000
            // gives 1536, so -66.875 + 218.75 × 0.375 = 15.2°C and 59.3°F.
            int wtdVal = (ushort)(dataWord >> MPS_TEMP_DROP);
            double tempC = -66.875 + 218.75 * ( wtdVal / 4096.0);
            double tempF = tempC * 1.8 + 32;
            return String.Format("{0:F1}°C, {1:F1}°F", tempC, tempF);
        }

        // get temperature for 200 series
        private static string GetTemperature_200(UInt16 dataWord)
        {
            const double MinTemp = -39.9103;
            const double MaxTemp = 124.6939;

            // Both all-ones and all-zero words count as no reading.
            if (dataWord == 0xFFFF || dataWord == 0x0000)
                return "N/A";

            double temperature;         // double for temporarily keeping value in celsius
            double tempConvertedVal;    // double for keeping temperature value during conversion

            // Words of 52 or less clamp to the hot end and 974 or more to the cold end; between
            // them the ratio below runs from about 0.546 to 190.8, inside the table's key span of
            // 0.531 to 195.652.
            if (dataWord <= 52.0)
            {
                temperature = MaxTemp;
            }
            else if (dataWord >= 974.0)
            {
                temperature = MinTemp;
            }
            else // inside the array bounds
            {
                // The ratio grows with the word; e.g. 512 gives 10 × 512 / 512 = 10.0, which is
                // exactly a table key.
                tempConvertedVal = 10.0 * dataWord / (1024.0 - dataWord);
                // A SortedList keeps its keys ascending whatever order they are written in above,
                // so the search runs over 0.531 … 195.652 and a higher index means a lower
                // temperature; e.g. 10.0 is index 20 of 34.
                int index = FindIndexLinearSearch(new List<double>(KOhmsToDegC.Keys), tempConvertedVal);
                if (index <= 0)
                {
                    // Reached when the search returns -1 or the ratio equals the first key
                    // exactly, both at the hot end of the table.
                    temperature = MaxTemp;
                }
                else if (index >= KOhmsToDegC.Count)
                {
                    temperature = MinTemp;
                }
                else if (tempConvertedVal.Equals(KOhmsToDegC.ElementAt(index).Key))
                {
                    // An exact key hit, such as word 512, takes that entry's 25 degrees directly.
                    temperature = KOhmsToDegC.ElementAt(index).Value;
                }
                else
                {
                    // Otherwise the search returned the upper neighbour, and the temperature lies
                    // on the straight line between that entry and the one below it. For example,
                    // word 600 gives a ratio of 14.151, between 12.081 (20) and 14.674 (15), so 20
                    // − 2.070 × 5 / 2.593 = 16.0°C and 60.8°F.
                    temperature = LinearInterpolate(KOhmsToDegC.ElementAt(index - 1).Key, KOhmsToDegC.ElementAt(index).Key,
                                                        KOhmsToDegC.ElementAt(index - 1).Value, KOhmsToDegC.ElementAt(index).Value, tempConvertedVal);
                }
            }

            // Celsius to Fahrenheit to return both     
            return String.Format("{0:F1}°C, {1:F1}°F", temperature, (temperature * 1.8 + 32));
        }

        // get light lux for OLD 100 series
        private static string GetLight_OLD100(UInt16 dataWord)
        {
            if (dataWord == 0xFFFF)
                return "N/A";

            // Linear fit with a negative slope, e.g. 500 gives 1345.4 − 695.65 = 649.75 Lux; words
            // above about 967 would go negative and are held at 0.
            double lightLux = (-1.3913 * dataWord) + 1345.4;
            if (lightLux < 0)
                lightLux = 0;

            return lightLux.ToString("F2") + " Lux";
        }

        // get light for 100 series
        private static string GetLight_100(UInt16 data)
        {
            if (data == 0xFFFF)
                return "N/A";

            // The word is scaled to 0–3 V over 256 steps and passed through a cubic fit; e.g. 128
            // gives 1.5 V and 557.72 − 2104.72 + 1551.90 + 855.24 = 860.14 Lux.
            double volts = ((double)data / 256.0 ) * 3;

            double lightLux = 165.25 * volts * volts * volts - 935.43 * volts * volts + 1034.6 * volts  + 855.24;
            if (lightLux < 0)
                lightLux = 0;

            return lightLux.ToString("F2")  + " Lux";
        }

        // 200 series light conversions
        //  y = -1.2648x + 1216 for range [194 ,930] + 0xFFFF + 0
        //0xFFFF value implies issue in collecting the data for the sensor
        // data of 0x0000 implies the sensor is currently in reboot
        private static string GetLight_200(UInt16 dataWord)
        {
            if (dataWord == 0xFFFF || dataWord == 0x0000)
                return "N/A";

            double lightLux;
            // For example 500 gives 1216 − 632.4 = 583.60 Lux; words above about 961 would fall
            // below zero and are held at 0.
            lightLux = (-1.2648 * dataWord) + 1216;
            if (lightLux < 0)
                lightLux = 0;

            return lightLux.ToString("F2") + " Lux";
        }

        // get humidity from 300 series
        private static string GetHumidity_300(UInt16 dataWord)
        {
            if (dataWord == 0xFFFF | dataWord == 0x0000)
            {
                return "N/A";
            }

            // Full 16-bit scale to percent, e.g. 32768 gives 50.00%.
            return (100* ((double)dataWord / 65535.0 )).ToString("F2") + "%";
        }

        // get humidity from 100 series
        private static string GetHumidity_100(UInt16 dataWord)
        {
            const ushort MPS_HUMID_MASK = 0x0fff;  // operation set defined in MPS-60001
            
            // Only the low 12 bits carry humidity, so the top nibble is dropped before the checks,
            // e.g. 0x8800 becomes 0x0800. The all-ones no-reading word is kept whole for the check.
            dataWord = (UInt16)(dataWord == 0xFFFF ? dataWord : dataWord & MPS_HUMID_MASK);

            if (dataWord == 0xFFFF | dataWord == 0x0000)
            {
                return "N/A";
            }

            // For example 2048 gives −12.5 + 125 × 0.5 = 50.00%.
            return (-12.5 + 125 * ( (double)dataWord / 4096.0 )).ToString("F2") + "%";
        }

        // humidity for OLD 100 series
        private static string GetHumidity_Old100(UInt16 dataWord)
        {
            // For a word in range, e.g. 512, the result is 157.23 × (0.5 − 0.1515) = 54.80%.
            if (dataWord == 0xFFFF | dataWord == 0x0000)
            {
                return "N/A";
            }

            // matlab conversion
            return (157.2327044025157 * (Convert.ToDouble(dataWord) / 1024 - 0.1515)).ToString("F2") + "%";
        }

        // humidity for 200 series
        private static string GetHumidity_200(UInt16 dataWord)
        {
            // Same check and formula as the old-100 humidity converter.
            if (dataWord == 0xFFFF | dataWord == 0x0000)
            {
                return "N/A";
            }

            // matlab conversion
            return (157.2327044025157 * (Convert.ToDouble(dataWord)/1024 - 0.1515)).ToString("F2") + "%";
        }

        // function for interpreting data type PC start time (not the tag memory start time...different)
        private static DateTime GetStartTime(UInt32 dataWord)
        {
            DateTime retTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The word counts seconds from the Unix epoch, and the result keeps DateTimeKind.Utc,
            // so showing local time needs a conversion.
            retTime = retTime.AddSeconds(dataWord);  // seconds from 01/01/1970 is stored in word
            return retTime;
        }

        // get battery voltage
        private static string GetBatteryVoltage(UInt16 dataWord)
        {
            // For example 512 gives 512 × 6 / 1024 = 3.00V; no value is treated as missing.
            return ( (dataWord * 6.0) / 1024 ).ToString("F2") + "V";
        }

        // function for interpreting light values when in ADC read mode
        private static string GetAdcReadLight(UInt16 dataword)
        {
            // Any bit above the low 10 means the word is outside 0–1023, so only 10-bit readings
            // reach the light converter.
            if ((dataword & 0xFC00) > 0)
            {
                // check for invalid chars in list during adc read
                return "N/A";
            }
            
            return GetLight_200(dataword);
        }

        // function for interpreting light values when in ADC read mode
        private static string GetAdcReadTemp(UInt16 dataWord)
        {
            // Same 10-bit guard before the 200-series temperature table.
            if ((dataWord & 0xFC00) > 0)
            {
                return "N/A";
            }

            return GetTemperature_200(dataWord);
        }

        // function for interpreting light values when in ADC read mode
        private static string GetAdcReadHumidity(UInt16 dataWord)
        {
            // Same 10-bit guard, then the old-100 humidity formula.
            if ((dataWord & 0xFC00) > 0)
            {
                // check for invalid chars in list during adc read
                return "N/A";
            }

            return GetHumidity_Old100(dataWord);
        }

        // get average values from uint 32 dataword for temperature
        private static string GetAverageTemp(UInt32 dataWord)
        {
            // The average sits in the top 10 bits and the low 22 bits are ignored; e.g. 0x80000000
            // gives 512, which the 200-series table turns into 25.0°C.
            UInt16 hwVal = (UInt16)((dataWord & 0xFFC00000) >> 22);
            // The shifted value is at most 1023, so this mask leaves it unchanged.
            hwVal = (UInt16)(hwVal & 0x0000FFFF);
            return GetTemperature_200(hwVal);
        }

        // get average values from uint 32 dataword for light
        private static string GetAverageLight(UInt32 dataWord)
        {
            UInt16 hwVal = (UInt16)((dataWord & 0xFFC00000) >> 22);
            hwVal = (UInt16)(hwVal & 0x0000FFFF);
            return GetLight_200(hwVal);
        }

        // get average values for humidity
        private static string GetAverageHumidity(UInt32 dataWord)
        {
            UInt16 hwVal = (UInt16)((dataWord & 0xFFC00000) >> 22);
            hwVal = (UInt16)(hwVal & 0x0000FFFF);
            return GetHumidity_Old100(hwVal);
        }

        // function for interpreting data type Read Count
        private static string GetReadCount_300(UInt16 dataWord)
        {
            return dataWord.ToString();
        }
        // function for interpreting data type Read Count
        private static string GetNumberOfWakeups(UInt16 dataWord)
        {
            return dataWord.ToString();
        }
        // function for interpreting data type Read Count
        private static string GetCrc(UInt16 dataWord)
        {
            return dataWord.ToString();
        }

        #region test search functions
        // testing functions for finding algorithm performance
        // Binary Search not working

        private static int BinaryFindFirstIndexGreaterThanOrEqual<T>(IList<T> list, T value)
        {
            if (list == null) throw new ArgumentNullException("list");

            Comparer<T> comparer = Comparer<T>.Default;
            int lower = 0;
            int upper = list.Count - 1;

            if (comparer.Compare(value, list[lower]) < 0) lower = -1;

            while (lower < upper)
            {
                int middle = lower + (upper - lower) / 2;
                if (comparer.Compare(value, list[middle]) == 0) return middle;
                else if (comparer.Compare(value, list[middle]) < 0) upper = middle - 1;
                else lower = middle + 1;
            }

            if (lower == 0) return -1;
            return lower;
        }

        public static string TestBinarySearchFunction()
        {
            double[] testVal = { .5, 1.25, 4.44, 10.0, 14.5, 42.6, 113.4, 200.0 } ;
            string test = string.Empty;
            for (int i = 0; i < testVal.Count(); i++)
            {
                test +=  BinaryFindFirstIndexGreaterThanOrEqual(new List<double>(KOhmsToDegC.Keys), testVal[i]) + ", ";
            }
            return test.TrimEnd(new Char[] { ',', ' ' });
        }
        // Linear Search Implementation
        private static int FindIndexLinearSearch<T>(IList<T> list, T value)
        {
            if (list == null) throw new ArgumentNullException("list");
            Comparer<T> comparer = Comparer<T>.Default;

            // Values below the smallest element return -1.
            if (comparer.Compare(value, list[0]) < 0) return -1;
            // Values at or above the largest element return the last index, which also keeps
            // list[i + 1] in range in the loop below.
            if (comparer.Compare(value, list[list.Count - 1]) >= 0) return list.Count - 1;

            for (int i = 0; i < list.Count(); i++)
            {
                // found entry exactly
                if (comparer.Compare(value, list[i]) == 0) return i;
                else if ((comparer.Compare(value, list[i]) > 0) && (comparer.Compare(value, list[i + 1]) < 0) )
                {
                    // Between two elements the upper one's index is returned, which the
                    // temperature code uses as the second interpolation point.
                    return i + 1;
                }
            }

            return -1;
        }
        public static string TestLinearSearchFunction()
        {
            // Against the table keys these probes give "-1, 7, 16, 20, 22, 28, 32, 33": one below
            // the first key, five between keys, one exact hit and one past the last key.
            double[] testVal = { .5, 1.25, 4.44, 10.0, 14.5, 42.6, 113.4, 200.0 } ;
            string test = string.Empty;
            for (int i = 0; i < testVal.Count(); i++)
            {
                test +=  FindIndexLinearSearch(new List<double>(KOhmsToDegC.Keys), testVal[i]) + ", ";
            }
            return test.TrimEnd(new Char[] { ',', ' ' });
        }

        private static double LinearInterpolate(double x0, double x1, double y0, double y1, double x)
        {
            // SortedList rejects duplicate keys, so neighbouring entries always differ and x1 − x0
            // is never zero.
            return (y0 + ((x - x0) * ((y1 - y0) / (x1 - x0))));
        }
        #endregion
    }
}
