/*
 * Generic string helpers over Enum.Parse and Enum.TryParse. ParseEnum throws when no member
 * matches, TryParseEnum reports success, and TryParseEnumNull returns null on failure. The
 * ignoreCase overloads pass the flag through unchanged.
 */
using System;

namespace QUAVABEX.Text
{
	public static class ParseExtensions
	{
		public static T ParseEnum<T>(this string thiz)
			where T : Enum
		{
			return (T)Enum.Parse(typeof(T), thiz);
		}
		public static T ParseEnum<T>(this string thiz, bool ignoreCase)
			where T : Enum
		{
			return (T)Enum.Parse(typeof(T), thiz, ignoreCase);
		}
		public static bool TryParseEnum<T>(this string thiz, out T result)
			where T : struct, Enum
		{
			return Enum.TryParse(thiz, out result);
		}
		public static bool TryParseEnum<T>(this string thiz, bool ignoreCase, out T result)
			where T : struct, Enum
		{
			return Enum.TryParse(thiz, ignoreCase, out result);
		}
		public static T? TryParseEnumNull<T>(this string thiz)
			where T : struct, Enum
		{
			if (Enum.TryParse(thiz, out T value))
				return value;
			return null;
		}
		public static T? TryParseEnumNull<T>(this string thiz, bool ignoreCase)
			where T : struct, Enum
		{
			if (Enum.TryParse(thiz, ignoreCase, out T value))
				return value;
			return null;
		}
	}
}
