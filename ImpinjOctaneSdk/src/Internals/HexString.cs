/*
 * Static helpers for hexadecimal strings: strip delimiter characters, check that only permitted
 * characters remain, and build a PC word from the length of a hex string.
 */
using System;
using System.Text.RegularExpressions;

namespace Impinj.OctaneSdk.Internals
	{
	public class HexString
		{
		public static string CalculatePcWordHexString (string hexString)
			{
			// Four hex digits make one 16-bit word, and the word count is placed in the top five
			// bits. Example: 24 digits give 6 words, and 6 << 11 = 0x3000, returned as "3000".
			// Leftover digits are dropped by the integer division.
			int wordCount = ( hexString.Length / 4 );
			UInt16 pcBits = ( UInt16 ) ( ( wordCount << 11 ) & 0xF800 );
			return String.Format ( "{0:x4}", pcBits );
			}

		public static string RemoveHexStringDelimiters ( string hexString )
			{
			string delimiterPattern = @"[\.\-_\s]";
			return Regex.Replace ( hexString, delimiterPattern, string.Empty );
			}

		public static Result ValidateHexStringContent ( string hexString )
			{
			string allowedPattern = @"[0-9a-fA-F]";
			string validated = Regex.Replace ( hexString, allowedPattern, string.Empty );
			// Any character left after removing the allowed ones fails validation, while an empty
			// string passes.
			if( string.Empty != validated )
				{
				return Result.InvalidSettings;
				}
			return Result.Success;
			}

		public static Result ValidateTargetTagContent ( string hexString )
			{
			string allowedPattern = @"[0-9a-fA-FxX]";
			string validated = Regex.Replace ( hexString, allowedPattern, string.Empty );
			if( string.Empty != validated )
				{
				return Result.InvalidSettings;
				}
			return Result.Success;
			}
		}
	}
