/*
 * Converts strings to uppercase hexadecimal ciphertext and back with one Rijndael instance whose
 * key and IV are fixed in the constructor. Encrypt goes text → UTF-8 → encryptor → GetString, and
 * Decrypt goes GetBytes → decryptor → UTF-8. Each call creates its own transform, so one instance
 * serves repeated calls until Dispose.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace JALRINIX.Common
{
	public class RijndaelHelper : IDisposable
	{
		readonly Rijndael rijndael;
		readonly UTF8Encoding encoding;

		public RijndaelHelper(byte[] key, byte[] vector) {
			encoding = new UTF8Encoding();
			rijndael = Rijndael.Create();
			rijndael.Key = key;
			rijndael.IV = vector;
		}

		/// <summary>
		/// Reads two characters per byte as base 16, so "0AFF" gives {0x0A, 0xFF}. An odd length
		/// makes the last Substring throw, and a non-hex pair throws FormatException.
		/// </summary>
		private static byte[] GetBytes(string str)
		{
			int len = str.Length;
			byte[] bytes = new byte[len / 2];
			for (int i = 0; i < len; i += 2)
			{
				bytes[i / 2] = Convert.ToByte(str.Substring(i, 2), 16);
			}
			return bytes;
		}

		private static string GetString(byte[] bytes)
		{
			String ret = BitConverter.ToString(bytes);
			return ret.Replace("-", "");
		}


		public String Encrypt(String valueToEncrypt)
		{
			byte[] data = encoding.GetBytes(valueToEncrypt);


			using (ICryptoTransform ct = rijndael.CreateEncryptor())
			using (MemoryStream ms = new MemoryStream())
			using (CryptoStream cs = new CryptoStream(ms, ct,
				CryptoStreamMode.Write))
			{
				cs.Write(data, 0, data.Length);
				// This pads and writes the final block, so 5 input bytes become one 16-byte block
				// and 32 hex characters.
				cs.FlushFinalBlock();
				ms.Position = 0;
				byte[] result = new byte[ms.Length];
				ms.Read(result, 0, result.Length);
				return GetString(result);
			}


		}

		public String Decrypt(String strin)
		{
			byte[] data = GetBytes(strin);

			using (ICryptoTransform ct = rijndael.CreateDecryptor())
			using (MemoryStream ms = new MemoryStream())
			using (CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write))
			{
				cs.Write(data, 0, data.Length);
				// If the key or the input does not match, the padding check here can throw
				// CryptographicException.
				cs.FlushFinalBlock();
				ms.Position = 0;
				byte[] result = new byte[ms.Length];
				ms.Read(result, 0, result.Length);
				return encoding.GetString(result);
			}
		}


		public void Dispose()
		{
			if (rijndael != null)
			{
				rijndael.Dispose();
			}
		}
	}
}
