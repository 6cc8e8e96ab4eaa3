using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Xml;
using System.Collections.Immutable;
using System.Linq.Expressions;

namespace JALRINIX.Common.DB
{
	public static class DALH
	{
		public static T GetValue<T>(this DbDataReader dr, string key)
		{
			// Indexing by name throws when the column is not in the result set.
			var value = dr[key];
			if (value == DBNull.Value)
			{
				return default(T);
			}
			// The cast unboxes, so T must match the stored type exactly; e.g. an int column read
			// as long throws.
			return (T)value;
		}
		[DebuggerStepThrough]
		public static T GetValue<T>(SqlDataReader dr, string key)
		{
			var value = dr[key];
			if (value == DBNull.Value)
			{
				return default(T);
			}
			return (T)value;
		}
		[DebuggerStepThrough]
		public static T GetValueLeerstring<T>(SqlDataReader dr, string key)
		{
			var value = dr[key];
			if (value == DBNull.Value && typeof(T) == typeof(string))
			{
				return (T)(object)string.Empty;
			}
			else if (value == DBNull.Value)
			{
				return default(T);
			}
			return (T)value;
		}

		/// <summary>
		/// Returns at most count characters; null becomes an empty string.
		/// </summary>
		public static string TopChars(this string str, int count)
		{
			if (str == null) return "";
			if (str.Length < count)
				return str;
			else
				return str.Substring(0, count);
		}
		public static bool IsNullOrEmpty(this string str)
		{
			return string.IsNullOrEmpty(str);
		}
		/// <summary>
		/// Chains 20 salted MD5 rounds; the result is the last two digests joined, 64 hex
		/// characters in all.
		/// </summary>
		public static string GenerateHash(string content, string salt)
		{
			string digest = content;
			string lastDigest = content;

			for (int i = 0; i < 20; i++)
			{
				lastDigest = digest;
				// Each round hashes the content plus the previous digest, with the round number
				// put before the salt, e.g. "3" + salt.
				digest = CalcSalted(content + digest, i + salt);
			}
			return lastDigest + digest;
		}
		private static string CalcSalted(string content, string salt)
		{
			var x = new MD5CryptoServiceProvider();
			// ASCII turns characters above 127 into '?', so such inputs can give equal hashes.
			byte[] bs = Encoding.ASCII.GetBytes(salt + content + "Debug1.0.0.0");
			byte[] h = x.ComputeHash(bs);
			var s = new StringBuilder(h.Length);
			for (int i = 0; i < h.Length; i++)
				s.Append(h[i].ToString("X2"));
			return s.ToString();
		}

		public static string GetXmlText(XmlDocument xmlDoc)
		{
			string res = "";
			using (StringWriter sw = new StringWriter())
			{
				using (XmlWriter xw = XmlWriter.Create(sw))
				{
					xmlDoc.WriteTo(xw);
					xw.Flush();

					// The text is read inside the writer's using after Flush, so all output is
					// already in the StringWriter.
					res = sw.GetStringBuilder().ToString();
				}
			}
			return res;
		}


		public static void CMD_ChangeCommandTextAndExecute<T>(this OdbcCommand cmd, string query, Func<OdbcDataReader, T> turnResultInto, List<T> returnList) 
		{
			cmd.CommandText = query;
			// Parameters must be set on cmd before this call; the query is replaced for each call.
			cmd.Prepare();

			using (OdbcDataReader dr = cmd.ExecuteReader())
			{
				while (dr.Read())
				{
					returnList.Add(turnResultInto.Invoke(dr));
				}
			}
		}

		private static void CMD_ClearDynamicParameter(OdbcCommand cmd)
		{
			//alle CMD-Paramter löschen, die Dynamisch belegt worden sind
			List<OdbcParameter> cmdListToClear = new List<OdbcParameter>();
			// Keeps only parameters whose name lacks "DynParam", so parameters from an earlier
			// dynamic call are never left behind.
			cmdListToClear.AddRange(cmd.Parameters.Cast<OdbcParameter>().Where(x => !x.ParameterName.Contains("DynParam")));
			cmd.Parameters.Clear();
			cmd.Parameters.AddRange(cmdListToClear.ToArray());
		}
		/// <summary>
		/// Ließt den String "{0}" mit dem Inhalt "?" vollgestopft mit den ValueList-Inhalt aus.
		/// Sorgt auch dafür, das die CMD-Einträge Unique bleiben.
		/// fügt dynamische Werte an CMD-Parameter an.
		/// 
		/// gibt dabei auch ein string mit der Parameterliste Zurück.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query">vorhandene SQL-Abfrage-Struktur</param>
		/// <param name="paramValueList">aktuelle V-Liste</param>
		/// <param name="typ">String-Typ</param>
		/// <returns>SQL-Parameter-Wert Liste</returns>
		public static string CMD_AddDynamicParameter<T>(this OdbcCommand cmd, string query, List<T> paramValueList, OdbcType typ)
		{
			List<string> paramNameList = new List<string>();
			int counter = 0;
			
			CMD_ClearDynamicParameter(cmd);
			//dynamische Parameter an die vorhandenen anhängen.
			foreach (var one in paramValueList)
			{
				var valueName = "@DynParam" + counter;
				cmd.Parameters.Add(valueName, typ).Value = one;

				paramNameList.Add("?");
				counter++;
			}

			return String.Format(query, string.Join(",", paramNameList));
		}
		/// <summary>
		/// Ließt den String "{0}" mit dem Inhalt "?" vollgestopft mit den ValueList-Inhalt aus.
		/// Sorgt auch dafür, das die CMD-Einträge Unique bleiben.
		/// fügt dynamische Werte an CMD-Parameter an.
		/// 
		/// gibt dabei auch ein string mit der Parameterliste Zurück.
		/// </summary>
		/// <param name="query">vorhandene SQL-Abfrage-Struktur</param>
		/// <param name="paramValueList">aktuelle V-Liste</param>
		/// <returns>SQL-Parameter-Wert Liste</returns>
		public static string CMD_AddDynamicTupleParameter<_, T2, T3>(this OdbcCommand cmd, string query, List<Tuple<_, T2, T3>> paramValueList, OdbcType typ1, OdbcType typ2, string checkPattern = "(?,?)", string verketteParameterPaarPer = ",")
		{
			List<string> paramNameList = new List<string>();
			int counter = 0;

			CMD_ClearDynamicParameter(cmd);
			//dynamische Parameter an die vorhandenen anhängen.
			foreach (var one in paramValueList)
			{
				var valueName = "@DynParam" + counter;
				cmd.Parameters.Add(valueName, typ1).Value = (object)one.Item2;
				counter++;
				valueName = "@DynParam" + counter;
				cmd.Parameters.Add(valueName, typ2).Value = (object)one.Item3;
				counter++;
				paramNameList.Add(checkPattern);
			}

			return String.Format(query, string.Join(verketteParameterPaarPer, paramNameList));
		}
	}
}
