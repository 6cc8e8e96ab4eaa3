/*
 * Formats OleDb parameters for log output and joins the text of each parameter with "; ".
 */
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;

namespace Obleza.DB {
	public static class OleDbParameterExtensions {

		public static string ToStringWithDetails(this OleDbParameterCollection thiz, string printNullAs) {
			return string.Join("; ", thiz.Cast<OleDbParameter>().Select(p => p.ToStringWithDetails(printNullAs)));
		}

		/// <summary>
		/// Produces the value, the type, then size and precision/scale in parentheses only when
		/// non-zero, and finally the name. For example, Size 10 alone gives "(10)", and Precision
		/// 18 with Scale 2 gives "(18/2)".
		/// </summary>
		public static string ToStringWithDetails(this OleDbParameter p, string printNullAs) {
			var details = new List<string>();
			if (p.Size != default) { details.Add($"{p.Size}"); }
			if (p.Precision != default || p.Scale != default) { details.Add($"{p.Precision}/{p.Scale}"); }
			string sizePrecScale = string.Join("|", details);
			if (sizePrecScale.Length > 0) sizePrecScale = "(" + sizePrecScale + ")";
			return $"{p.Value} : {p.OleDbType}{sizePrecScale} {p.ParameterName}";
		}
	}
}
