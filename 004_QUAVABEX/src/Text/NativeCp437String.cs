/*
 * Stores a string as a code page 437 byte buffer in unmanaged memory, ended by one zero byte.
 */
using System;
using System.Text;
using JetBrains.Annotations;

namespace QUAVABEX.Text
{
	public class NativeCp437String : NativeEncodedString
	{
		private static readonly Lazy<Encoding> Cp437EncodingLazy = new Lazy<Encoding>(() => Encoding.GetEncoding(437), false);

		public NativeCp437String([NotNull] string text, bool doNotManageMemory = false)
			: base(text, Cp437EncodingLazy.Value, 1, doNotManageMemory)
		{
		}
	}
}
