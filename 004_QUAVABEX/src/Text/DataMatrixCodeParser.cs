/*
 * Splits the text of a scanned DataMatrix code into a DataMatrixCode with GTIN or PPN, batch,
 * serial number and expiry date. It reads either an ASC message framed by "[)>" or a GS1 string of
 * numeric application identifiers. Parse does the work, and TryParse wraps it without collecting
 * errors, turning FormatException and ArgumentException into false. Both formats pass a six-digit
 * yyMMdd expiry to ParseVerfallDatum, which either throws or adds to a shared error list. Any
 * recorded error makes Parse clear every optional field before returning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QUAVABEX.DataModel;

namespace QUAVABEX.Text
{
	/// <summary>
	/// Enthält Methoden zum einlesen von GS1 und/oder ASC DataMatrix Codes
	/// </summary>
	public class DataMatrixCodeParser
	{
		/// <summary>
		/// ASCII control characters: RS (30) frames the ASC record, GS (29) separates fields in
		/// both formats, and EOT (4) ends an ASC message.
		/// </summary>
		private const char RECORD_SEPARATOR = (char) 30;
		private const char FIELD_SEPARATOR = (char) 29;
		private const string ASC_MESSAGE_HEADER = "[)>";
		private const string ASC_FORMAT_HEADER = "06";
		private const char ASC_MESSAGE_TRAILER = (char) 4;
		/// <summary>
		/// A fixed culture keeps the yyyyMMdd parsing independent of the machine's culture
		/// settings.
		/// </summary>
		private static readonly CultureInfo _ci = new CultureInfo("de-AT");

		/// <summary>
		/// Versucht einen GS1 oder ASC DataMatrix Code in empfangene Werte aufzuteilen. Es werden alle Daten eingelesen, die Daten, die dem Grundschema entsprechen.
		/// Wenn keine Format-Fehler bei optionalen Werten (Datum) auftreten werden diese wie bei <see cref="TryParse"/> übernommen.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="poco"></param>
		/// <param name="onlyID">Wenn angegeben wird versucht nur die GTIN bzw. PPN einzulesen</param>
		/// <returns></returns>
		public static bool TryParse(string data, out DataMatrixCode poco, bool onlyID = false)
		{
			try
			{
				// ignoreFormatErrors is false here, so a bad expiry date throws and yields false.
				// A Substring overrun on short input raises ArgumentOutOfRangeException, which is
				// an ArgumentException and is caught as well.
				poco = Parse(data, false, out var _, onlyID);
				return true;
			}
			catch (Exception x) when (x is FormatException || x is ArgumentException)
			{
				poco = null;
				return false;
			}
		}

		/// <summary>
		/// Parst einen DataMatrixCode
		/// </summary>
		/// <param name="data"></param>
		/// <param name="ignoreFormatErrors">Wenn true und ein Fehler im Format des Verfalldatums auftritt, wird der Fehler zurückgegeben und das Verfalldatum nicht befüllt</param>
		/// <param name="errors">Gibt (bei <paramref name="ignoreFormatErrors"/>==true) eine Liste mit aufgetretenen Formatfehlern zurück</param>
		/// <param name="onlyID">Wenn angegeben wird nur die GTIN bzw. PPN eingelesen und das Ergebniss unmittelbar zurückgegeben</param>
		/// <returns></returns>
		public static DataMatrixCode Parse(string data, bool ignoreFormatErrors, out List<Tuple<string, Exception>> errors, bool onlyID = false)
		{
			if (data == null)
				throw new ArgumentException("Data darf nicht null sein");
			var dm = new DataMatrixCode();

			errors = new List<Tuple<string, Exception>>();

			// The ASC path needs the header and a length above 8. It also needs the EOT trailer
			// unless only the ID is wanted. Everything else is tried as GS1.
			if (data.StartsWith(ASC_MESSAGE_HEADER)
				&& ((onlyID) || data.EndsWith(ASC_MESSAGE_TRAILER.ToString()))
				&& data.Length > 8)
			{
				// onlyID shortcut: with a literal '^' in place of GS, the twelve characters at
				// index 8 to 19 become the PPN without any separator check, which is why the
				// length must exceed 20.
				if (onlyID && data.StartsWith("[)>06^9N") && data.Length > 20)
				{
					dm.PPN = data.Substring(8, 12);
					return dm;
				}

				// Required layout: "[)>", RS at index 3, "06" at 4–5, GS at 6, and RS directly
				// before the final EOT.
				if (data[3] != RECORD_SEPARATOR || data[data.Length - 2] != RECORD_SEPARATOR)
				{
					throw new FormatException("Fehlerhafter ASC-Code: Record Separator falsch oder fehlerhaft");
				}
				if (data.Substring(4, 2) != ASC_FORMAT_HEADER || data[6] != FIELD_SEPARATOR)
				{
					throw new FormatException("Fehlerhafter ASC-Code: Formatheader falsch");
				}
				// Drops the seven header characters and the trailing RS plus EOT (7 + 2 = 9), then
				// splits the rest on GS.
				var subData = data.Substring(7, data.Length - 9).Split(FIELD_SEPARATOR);
				for (int i = 0; i < subData.Length; i++)
				{
					string block = subData[i];
					// The identifier is the run of leading digits plus one more character, so
					// "9N1234" gives "9N" with value "1234" and "S77" gives "S" with "77".
					// Identifiers not listed below are ignored.
					string bezeichnung = block.Substring(0, block.TakeWhile(c => c >= '0' && c <= '9').Count() + 1);
					string value = block.Substring(bezeichnung.Length);
					switch (bezeichnung)
					{
						case "9N":
							dm.PPN = value;
							if (onlyID)
								return dm;
							break;
						case "8P":
							if (long.TryParse(value, out _))
								dm.GTIN = value;
							else
								throw new FormatException("Ungültige GTIN (keine Nummer): " + value);
							break;
						case "S":
							dm.Seriennummer = value;
							break;
						case "1T":
							dm.Chargenbezeichnung = value;
							break;
						case "D":
							if (value.Length == 6)
							{
								// Item2 of the result is false when the code gave day 00, meaning
								// no day was given.
								var parseResult = ParseVerfallDatum(DateTime.Today, value, ignoreFormatErrors, errors);
								if (parseResult.HasValue)
								{
									dm.Verfalldatum = parseResult.Value.Item1;
									dm.HasVerfalldatumTag = parseResult.Value.Item2;
								}
							}
							else
							{
								var e = new FormatException("Ungültiges Verfalldatum (falsche Länge): " + value);
								if (ignoreFormatErrors)
									errors.Add(new Tuple<string, Exception>("Verfalldatum", e));
								else
									throw e;
							}
							break;
					}
				}
			}
			else
			{
				// GS1 path: after any leading '^' or GS, the code must start with two digits. From
				// then on every '^' is treated as a GS.
				if (int.TryParse(data.TrimStart('^', FIELD_SEPARATOR).Substring(0, 2), out var _))
				{
					data = data.Replace('^', FIELD_SEPARATOR);
					for (int pos = 0; pos < data.Length;)
					{
						// Each element starts with a two-character AI. If a GS comes first, for
						// example after a variable-length field, the AI is read one position
						// later.
						string blockType = data.Substring(pos, 2);

						if (blockType.Contains(FIELD_SEPARATOR))
						{
							blockType = data.Substring(pos + 1, 2);
							pos += 1;
						}

						pos += 2;
						switch (blockType)
						{
							case "01":
								var gtinStr = ReadFixedLength(data, 14, ref pos);
								if (!long.TryParse(gtinStr, out var _))
									throw new FormatException("Ungültige GTIN (keine Nummer): " + gtinStr);
								dm.GTIN = gtinStr;
								if (onlyID)
									return dm;
								break;
							case "10":
								var batchN = ReadVariableLength(data, ref pos);
								// Batch and serial number are limited to 20 characters each.
								if (batchN.Count() > 20)
									throw new FormatException("Chargenbezeichnung zu lang");
								dm.Chargenbezeichnung = batchN;
								break;
							case "17":
								// The expiry is always six characters. A shorter rest makes
								// Substring throw ArgumentOutOfRangeException.
								var expd = ReadFixedLength(data, 6, ref pos);
								var verfalldatumResult = ParseVerfallDatum(DateTime.Today, expd, ignoreFormatErrors, errors);
								if (verfalldatumResult.HasValue)
								{
									dm.Verfalldatum = verfalldatumResult.Value.Item1;
									dm.HasVerfalldatumTag = verfalldatumResult.Value.Item2;
								}
								break;
							case "21":
								var serialN = ReadVariableLength(data, ref pos);
								if (serialN.Count() > 20)
									throw new FormatException("Seriennummer zu lang");
								dm.Seriennummer = serialN;
								break;
							// Listed fixed-length AIs are skipped by their data length without
							// checks, e.g. "00" jumps 18 characters. Any other AI falls to default
							// and is skipped up to the next GS.
							case "00":
								pos += 18;
								break;
							case "02":
							case "03":
								pos += 14;
								break;
							case "04":
								pos += 16;
								break;
							case "11": //Fertigungsdatum
								pos += 6;
								break;
							case "20":
								pos += 2;
								break;
							case "12":
							case "13":
							case "14":
							case "15":
							case "16":
							case "18":
							case "19":
								pos += 6;
								break;
							case "31":
							case "32":
							case "33":
							case "34":
							case "35":
							case "36":
								pos += 8;
								break;
							case "41":
								pos += 14;
								break;
							case "8005":
								pos += 6;
								break;
							default:
								ReadVariableLength(data, ref pos);
								break;
						}
					}
				}
				else
				{
					throw new FormatException("Ungültiger DataMatrix-Code");
				}
			}

			// Either a GTIN (GS1) or a PPN (ASC) must be present, even if other fields were read.
			if (dm.GTIN == null && dm.PPN == null)
			{
				throw new FormatException("GTIN und PPN sind leer");
			}

			// Errors are only recorded with ignoreFormatErrors. In that case GTIN and PPN are
			// kept, but date, batch and serial number are all dropped, not just the date.
			if (errors.Any())
			{
				dm.Verfalldatum = null;
				dm.HasVerfalldatumTag = false;
				dm.Chargenbezeichnung = null;
				dm.Seriennummer = null;
			}

			return dm;
		}

		/// <summary>
		/// Returns len characters from pos and advances pos past them. Substring throws if fewer
		/// characters remain.
		/// </summary>
		private static string ReadFixedLength(string data, int len, ref int pos)
		{
			var fixedLen = data.Substring(pos, len);
			pos += len;
			return fixedLen;
		}

		/// <summary>
		/// Corrects the century taken from the current year. A date more than 20 years ahead moves
		/// back 100 years, and one 79 or more years behind moves forward 100.
		/// </summary>
		private static DateTime ApplyVerfalldatenConstraints(DateTime verfallDatum, DateTime now)
		{
			if (((verfallDatum.Year - now.Year)) > 20)
				verfallDatum = verfallDatum.AddYears(-100);
			else if ((verfallDatum.Year - now.Year) <= -79)
				verfallDatum = verfallDatum.AddYears(100);
			return verfallDatum;
		}

		/// <summary>
		/// Parst ein Verfallsdatum im DataMatrixCode Format yyMMdd in ein Datum
		/// </summary>
		/// <param name="now">Jahrhundert für das Format yyMMdd</param>
		/// <param name="value">Wert im Format yyMMdd</param>
		/// <param name="ignoreFormatErrors">Wenn true wird der FormatException als Fehler gelistet, wenn false wird er geworfen</param>
		/// <param name="errors"></param>
		/// <returns></returns>
		public static OptionalValue<(DateTime, bool)> ParseVerfallDatum(DateTime now, string value, bool ignoreFormatErrors, List<Tuple<string, Exception>> errors)
		{
			DateTime ret;
			// Day 00 means month only. The date is built on the 1st, then one month is added and
			// one day subtracted, which gives the last day of that month. Item2 false marks that
			// no day was given.
			if (value.EndsWith("00"))
			{
				var century = now.Year;
				if (DateTime.TryParseExact(century.ToString().Substring(0, 2) + value.Substring(0, 4) + "01", "yyyyMMdd", _ci, DateTimeStyles.None, out ret))
				{
					ret = ApplyVerfalldatenConstraints(ret, now);
					var end = ret.AddMonths(1);
					return (end.AddDays(-1), false);
				}
				var exception = new FormatException("Ungültiges Verfalldatum (ungültiges Format, erwartet yyyyMMdd): " + value);
				if (ignoreFormatErrors)
				{
					errors.Add(new Tuple<string, Exception>("Verfalldatum", exception));
					return (OptionalValue<(DateTime, bool)>.Empty);
				}
				throw exception;
			}
			// Here the century prefix comes from DateTime.Now, while the window correction uses
			// the now argument.
			var tCentury = DateTime.Now.Year;
			if (DateTime.TryParseExact(tCentury.ToString().Substring(0, 2) + value, "yyyyMMdd", _ci, DateTimeStyles.None, out ret))
			{
				return (ApplyVerfalldatenConstraints(ret, now), true);
			}
			var exception2 = new FormatException("Ungültiges Verfalldatum (ungültiges Format, erwartet yyyyMMdd): " + value);
			// With ignoreFormatErrors the exception goes into errors and an empty OptionalValue is
			// returned; otherwise it is thrown.
			if (ignoreFormatErrors)
			{
				errors.Add(new Tuple<string, Exception>("Verfalldatum", exception2));
				return (OptionalValue<(DateTime, bool)>.Empty);
			}
			throw exception2;
		}

		/// <summary>
		/// Reads from pos up to the next GS or the end of data, then moves pos one past the
		/// separator. At the end of data pos lands one beyond data.Length, which still ends the
		/// caller's loop.
		/// </summary>
		private static string ReadVariableLength(string data, ref int pos)
		{
			var lastIndexOfFs = data.Substring(pos).IndexOf(FIELD_SEPARATOR);

			string variableLen;
			if (lastIndexOfFs >= 0)
			{
				variableLen = data.Substring(pos, lastIndexOfFs);
			}
			else
			{
				variableLen = data.Substring(pos);
			}

			pos += variableLen.Length + 1;
			return variableLen;
		}
	}
}
