/*
 * Reversibly masks a password for storage. The password's UTF-8 bytes are XORed with a
 * pseudo-random key and then with a repeating fixed byte table. The key comes from a Random seeded
 * from the username. Because a seeded Random repeats its sequence and XOR is its own inverse,
 * Decrypt rebuilds the same key and undoes Encrypt.
 */
using System;
using System.Linq;
using System.Text;

namespace JALRINIX.DataService.Modules.ERP.AVSRest
{
	public class AVSEncrypter
	{
		public static byte[] Encrypt(string username, string password)
		{
			if (username == null)
			{
				throw new ArgumentNullException(nameof(username));
			}

			if (password == null)
			{
				throw new ArgumentNullException(nameof(password));
			}

			byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
			byte[] key = GetKey(username, passwordBytes.Length);
			byte[] fixedBytes = GetFixedBytes(passwordBytes.Length);
			// The key has exactly the same length as the password bytes, and the fixed bytes are
			// at least that long, so Zip keeps the output the same length.
			return passwordBytes
				.Zip(key, (b1, b2) => (byte)(b1 ^ b2))
				.Zip(fixedBytes, (b1, b2) => (byte)(b1 ^ b2))
				.ToArray();
		}

		// Reverse of the Encrypt method.
		public static string Decrypt(string username, byte[] password)
		{
			if (username == null)
			{
				throw new ArgumentNullException(nameof(username));
			}

			if (password == null)
			{
				throw new ArgumentNullException(nameof(password));
			}

			byte[] key = GetKey(username, password.Length);
			byte[] fixedBytes = GetFixedBytes(password.Length);
			var passwordBytes = password
				.Zip(key, (b1, b2) => (byte)(b1 ^ b2))
				.Zip(fixedBytes, (b1, b2) => (byte)(b1 ^ b2))
				.ToArray();
			return Encoding.UTF8.GetString(passwordBytes);
		}

		private static byte[] GetFixedBytes(int length)
		{
			byte[] ret = new byte[0];
			// Repeats the table whole until it reaches length, so the result may be longer than
			// needed. For a length of 0 it returns an empty array.
			while (ret.Length < length)
			{
				ret = ret.Concat(SAP_PWD_XOR).ToArray();
			}
			return ret;
		}

		private static byte[] GetKey(string username, int length)
		{
			byte[] ret = new byte[length];
			GetRandom(username).NextBytes(ret);
			return ret;
		}

		private static Random GetRandom(string username)
		{
			// Only the digits are kept, so "user42" gives seed 42. An empty string, or too many
			// digits for int, fails TryParse.
			var seedFromDigits = new string(username.Where(char.IsDigit).ToArray());
			if (!int.TryParse(seedFromDigits, out int seed))
			{
				// This is a fallback hash; "ab" gives 0*31+97=97, then 97*31+98=3105. An empty
				// username gives seed 0.
				seed = username.Aggregate(0, (i, c) => i * 31 + c);
			}

			return new Random(seed);
		}

		// Placeholder key bytes.
		private static readonly byte[] SAP_PWD_XOR = new byte[]
		{
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
		};
	}
}
