/*
 * Encodes a string and copies it into a new unmanaged HGlobal buffer followed by zero terminator
 * bytes, exposing its address through NativeString. Dispose or the finalizer frees the buffer.
 * With doNotManageMemory the finalizer is suppressed and the buffer is never freed here, so the
 * caller owns it.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using JetBrains.Annotations;

namespace QUAVABEX.Text
{
	public class NativeEncodedString : IDisposable
	{
		private static readonly Lazy<Encoding> Utf16Lazy = new Lazy<Encoding>(() => Encoding.GetEncoding("UTF-16"), false);
		private readonly bool _doNotManageMemory;
		private IntPtr _nativeBytes;

		public IntPtr NativeString => _nativeBytes;

		public NativeEncodedString([NotNull] string text, [NotNull] Encoding targetEncoding, byte? nativeTerminatorSize, bool doNotManageMemory = false)
		{
			if (text == null)
				throw new ArgumentNullException(nameof(text));
			if (targetEncoding == null)
				throw new ArgumentNullException(nameof(targetEncoding));
			_doNotManageMemory = doNotManageMemory;
			if (doNotManageMemory)
				GC.SuppressFinalize(this);
			var encoded = targetEncoding.GetBytes(text);
			// With no explicit size the terminator is one byte, or two for UTF-16 and four for
			// UTF-32, so wide strings end in a full zero character.
			int nativeTermSize = nativeTerminatorSize ?? 1;
			if (nativeTerminatorSize == null)
			{
				if (targetEncoding.CodePage == Encoding.UTF32.CodePage)
					nativeTermSize = 4;
				if (targetEncoding.CodePage == Utf16Lazy.Value.CodePage)
					nativeTermSize = 2;
			}
			_nativeBytes = Marshal.AllocHGlobal(encoded.Length + nativeTermSize);
			Marshal.Copy(encoded, 0, _nativeBytes, encoded.Length);
			foreach (var i in Enumerable.Range(encoded.Length, nativeTermSize))
			{
				Marshal.WriteByte(_nativeBytes, i, 0);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			ReleaseUnmanagedResources();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~NativeEncodedString()
		{
			Dispose(false);
		}

		private void ReleaseUnmanagedResources()
		{
			// Zeroing the pointer makes repeated Dispose calls harmless. With doNotManageMemory
			// the pointer is only forgotten.
			if (!_doNotManageMemory && _nativeBytes != IntPtr.Zero)
				Marshal.FreeHGlobal(_nativeBytes);
			_nativeBytes = IntPtr.Zero;
		}
	}
}
