/*
 * Offers two separate string transforms. AddNoise inserts random characters, drawn through
 * NextIndex, after each input character in a count pattern that RemoveNoise replays to skip them.
 * Encrypt and Decrypt apply AES with a key and IV cut from one 32-character string, and exchange
 * ciphertext as Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Sollevik
{
	public static class Cryptographer
	{
		private static RandomNumberGenerator random;
		private static char[] characters;

		static Cryptographer()
		{
			random = RandomNumberGenerator.Create();
			characters =
				"$%#@!*abcdefghijklmnopqrstuvwxyz1234567890?;:ABCDEFGHIJKLMNOPQRSTUVWXYZ^&".ToCharArray();
		}


		/// <summary>
		/// Returns an unbiased index in [0, max) by rejection sampling, and max must be positive.
		/// For max = 10, uint.MaxValue % 10 is 5, so limit is 4294967290 and the six values from
		/// there up are drawn again.
		/// </summary>
		private static int NextIndex(int max)
		{
			byte[] bytes = new byte[4];
			uint limit = uint.MaxValue - (uint.MaxValue % (uint)max);
			uint value;
			do
			{
				random.GetBytes(bytes);
				value = BitConverter.ToUInt32(bytes, 0);
			} while (value >= limit);
			return (int)(value % (uint)max);
		}

		public static string AddNoise(string data)
		{
			StringBuilder sb = new StringBuilder();
			// addLetterCount is how many noise characters follow the current input character.
			// Starting from -1 it runs 1, 0, 2, 1 for indexes 0 to 3, so "abcd" becomes 8
			// characters. It reaches 7 at index 12; after that, odd indexes add 2 and even ones
			// subtract 1, so it keeps growing.
			int addLetterCount = -1;
			for (int i = 0; i < data.Length; i++)
			{
				sb.Append(data[i]);

				var needIncrease = ((i % 2 == 0) && (addLetterCount < 7));
				var needDecrease = ((i % 2 != 0) && (addLetterCount >= 7));
				if (needIncrease || needDecrease)
				{
					addLetterCount += 2;
				}
				else
				{
					addLetterCount--;
				}

				for (int j = 0; j < addLetterCount; j++)
				{
					int n = NextIndex(characters.Length);
					sb.Append(characters[n]);
				}
			}
			return sb.ToString();
		}

		public static string RemoveNoise(string data)
		{
			StringBuilder sb = new StringBuilder();
			int p = 0;
			// p counts kept characters, so the counts match AddNoise's per-index sequence; adding
			// addLetterCount to i, plus the loop's i++, lands on the next real character.
			int addLetterCount = -1;
			for (int i = 0; i < data.Length; i++)
			{
				sb.Append(data[i]);

				var needIncrease = ((p % 2 == 0) && (addLetterCount < 7));
				var needDecrease = ((p % 2 != 0) && (addLetterCount >= 7));
				if (needIncrease || needDecrease)
				{
					addLetterCount += 2;
				}
				else
				{
					addLetterCount--;
				}
				p++;

				i += addLetterCount;
			}
			return sb.ToString();
		}

		public static string Encrypt(string keyIv, string dataToEncrypt)
		{
			if (keyIv.Length != 32)
			{
				Debug.LogError("Key & Iv should be 32 bytes long. Got " + keyIv.Length);
				return null;
			}

			// Length is checked in characters, and each 16-character half is UTF-8 encoded, so
			// only single-byte characters give the 16-byte key and IV that AES-128 needs.
			var key = keyIv.Substring(0, 16);
			var iv = keyIv.Substring(16, 16);

			var keyBytes = UTF8Encoding.UTF8.GetBytes(key);
			var ivBytes = UTF8Encoding.UTF8.GetBytes(iv);
			var textBytes = UTF8Encoding.UTF8.GetBytes(dataToEncrypt);

			using (var crytoRijendaelManaged = new AesCryptoServiceProvider ())
			{
				using (var memory = new MemoryStream())
				{
					using (var encryptor = crytoRijendaelManaged.CreateEncryptor(keyBytes, ivBytes))
					{
						using (var transform = new CryptoStream(memory, encryptor, CryptoStreamMode.Write))
						{
							transform.Write(textBytes, 0, textBytes.Length);
							transform.FlushFinalBlock();

							var encryptedTextBytes = memory.ToArray();
							return Convert.ToBase64String(encryptedTextBytes);
						}
					}
				}
			}
		}

		public static string Decrypt(string keyIv, string dataToDecrypt)
		{
			if (keyIv.Length != 32)
			{
				Debug.LogError("Key & Iv should be 32 bytes long");
				return null;
			}

			var key = keyIv.Substring(0, 16);
			var iv = keyIv.Substring(16, 16);

			var keyBytes = UTF8Encoding.UTF8.GetBytes(key);
			var ivBytes = UTF8Encoding.UTF8.GetBytes(iv);
			var buffer = Convert.FromBase64String(dataToDecrypt);

			using (var crytoRijendaelManaged = new AesCryptoServiceProvider ())
			{
				using (var memory = new MemoryStream())
				{
					using (var decryptor = crytoRijendaelManaged.CreateDecryptor(keyBytes, ivBytes))
					{
						using (var transform = new CryptoStream(memory, decryptor, CryptoStreamMode.Write))
						{
							transform.Write(buffer, 0, buffer.Length);
							transform.FlushFinalBlock();

							var decryptedTextBytes = memory.ToArray();
							return UTF8Encoding.UTF8.GetString(decryptedTextBytes);
						}
					}
				}
			}
		}
	}
}
