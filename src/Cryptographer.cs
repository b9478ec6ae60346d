/*
 * Holds two separate pairs of string helpers. AddNoise and RemoveNoise pad and unpad a string with
 * random filler characters in a fixed count pattern. Encrypt and Decrypt run Rijndael in CBC mode
 * with ISO 10126 padding, a 256-bit key and block, and a constant IV, and pass the ciphertext as
 * Base64.
 */
using UnityEngine;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class Cryptographer
{
	private const string aesInitVector = "AES_IV_PLACEHOLDER_0123456789ABC";
	/// <summary>
	/// Compared with the key's character count, while the cipher receives the key's UTF-8 bytes.
	/// </summary>
	private const int keyLength = 32;
	private const int BlockSize = 256;
	private const int KeySize = 256;

	#region jammer
	/// <summary>
	/// Seeded from the clock. It only picks filler characters, which RemoveNoise never reads.
	/// </summary>
	private static System.Random random = new System.Random((int)System.DateTime.Now.Ticks);
	private static char[] characters = "$%#@!*abcdefghijklmnopqrstuvwxyz1234567890?;:ABCDEFGHIJKLMNOPQRSTUVWXYZ^&".ToCharArray();

	/// <summary>
	/// After each input character, appends as many random characters as the running count. The
	/// count starts at -1; even positions add two while it is below 7 and odd positions subtract
	/// one, giving 1, 0, 2, 1, 3, 2 up to 7. From there the roles swap and the counts grow: 9, 8,
	/// 10, 9 and so on. Example: "abc" becomes a, one filler, b, c, two fillers, six characters in
	/// all.
	/// </summary>
	public static string AddNoise(string data)
	{
		StringBuilder result = new StringBuilder();
		int noiseCount = -1;

		for (int i = 0; i < data.Length; ++i)
		{
			result.Append(data[i]);
			bool reverse = (i % 2) == 0;
			bool bias = noiseCount < 7;
			if (reverse && bias || !reverse && !bias)
				noiseCount += 2;
			else
				noiseCount--;

			for (int j = 0; j < noiseCount; ++j)
			{
				int characterIndex = random.Next(characters.Length);
				result.Append(characters[characterIndex]);
			}
		}
		return result.ToString();
	}

	/// <summary>
	/// Rebuilds the same count sequence from the number of kept characters, not from the position
	/// in data, then skips that many fillers. Tracing the six-character form of "abc": keep index 0
	/// and jump 2, keep index 2 and jump 1, keep index 3 and jump 3, ending at 6.
	/// </summary>
	public static string RemoveNoise(string data)
	{
		StringBuilder result = new StringBuilder();

		int characterIndex = 0;
		int noiseCount = -1;
		for (int i = 0; i < data.Length; )
		{
			result.Append(data[i]);
			bool reverse = (characterIndex % 2) == 0;
			bool bias = noiseCount < 7;
			if (reverse && bias || !reverse && !bias)
				noiseCount += 2;
			else
				noiseCount--;

			characterIndex++;
			i += noiseCount + 1;
		}
		return result.ToString();
	}
	#endregion

	#region AES暗号
	/// <summary>
	/// 暗号化
	/// </summary>
	/// 
	/// <param name="key">暗号化のキー</param>
	/// <param name="dataToEncrypt">暗号化するデータ</param>
	/// 
	/// <returns>暗号化されたデータ</returns>
	public static string Encrypt(string key, string dataToEncrypt)
	{
		// Returns null instead of encrypting when the key is not exactly 32 characters long.
		if (key.Length != keyLength)
		{
			Debug.LogError("Key should be 32 bytes long. Got " + key.Length);

			return null;
		}

		//AES暗号化サービスプロバイダ
		RijndaelManaged aes = new RijndaelManaged();
		aes.Padding = PaddingMode.ISO10126;
		aes.Mode = CipherMode.CBC;
		aes.KeySize = KeySize;
		aes.BlockSize = BlockSize;

		string IV = aesInitVector;

		byte[] Key = Encoding.UTF8.GetBytes(key);
		byte[] IVBytes = Encoding.UTF8.GetBytes(IV);
		byte[] dataBytes = Encoding.UTF8.GetBytes(dataToEncrypt);

		// Key, IV, mode, padding and block size here must match those in Decrypt for the output to
		// be read back.
		ICryptoTransform encryptor = aes.CreateEncryptor(Key, IVBytes);

		MemoryStream encryptLocation = new MemoryStream();

		CryptoStream CryptStream = new CryptoStream(encryptLocation, encryptor, CryptoStreamMode.Write);

		byte[] encryptBytes = dataBytes;
		CryptStream.Write(encryptBytes, 0, encryptBytes.Length);
		// FlushFinalBlock adds the padding and writes the last block before the buffer is copied
		// out.
		CryptStream.FlushFinalBlock();

		byte[] encryptedData = encryptLocation.ToArray();

		return System.Convert.ToBase64String(encryptedData);
	}

	/// <summary>
	/// 復号化
	/// </summary>
	/// 
	/// <param name="key">復号化のキー</param>
	/// <param name="dataToDecrypt">復号化するデータ</param>
	/// 
	/// <returns>復号されたデータ</returns>
	public static string Decrypt(string key, string dataToDecrypt)
	{
		if (key.Length != keyLength)
		{
			Debug.LogError("Key should be 32 bytes long");
			return null;
		}

		RijndaelManaged aes = new RijndaelManaged();
		aes.Padding = PaddingMode.ISO10126;
		aes.Mode = CipherMode.CBC;
		aes.KeySize = KeySize;
		aes.BlockSize = BlockSize;

		string IV = aesInitVector;

		byte[] Key = Encoding.UTF8.GetBytes(key);
		byte[] IVBytes = Encoding.UTF8.GetBytes(IV);
		// Expects the Base64 text that Encrypt returns.
		byte[] encryptedDataBytes = System.Convert.FromBase64String(dataToDecrypt);

		ICryptoTransform decryptor = aes.CreateDecryptor(Key, IVBytes);
		MemoryStream decryptLocation = new MemoryStream(encryptedDataBytes);
		CryptoStream CryptStream = new CryptoStream(decryptLocation, decryptor, CryptoStreamMode.Read);
		byte[] decryptedBytes = new byte[encryptedDataBytes.Length];
		int byteCountRead = CryptStream.Read(decryptedBytes, 0, encryptedDataBytes.Length);

		if (byteCountRead != encryptedDataBytes.Length)
		{
			Debug.LogError("The read bytes are different from the encrypted stream bytes.");
			return null;
		}

		return Encoding.UTF8.GetString(decryptedBytes);
	}
	#endregion
}
