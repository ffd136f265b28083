/*
 * Wraps PlayerPrefs so that each key is stored as the hex MD5 of its name and each value as DES
 * ciphertext. Integers and floats are stored as invariant-culture strings, then parsed back with a
 * fallback to the caller's default. Every write saves PlayerPrefs at once.
 */
using System.Globalization;
using System.Security.Cryptography;
using UnityEngine;
using System.Text;
using System.IO;

public static class SecurePlayerPrefs
{
	private const string Password = "<PLAYER_PREFS_PASSWORD>";
	
	public static void SetString(string key, string value)
	{
		// Lookups hash the key the same way, so a given key always maps to the same stored entry.
		var md5HashOfKey = GenerateMd5(key);
		
		var encryption = new DESEncryption();
		var encryptedValue = encryption.Encrypt(value, Password);
		PlayerPrefs.SetString(md5HashOfKey, encryptedValue);
		
		PlayerPrefs.Save();
	}
	
	public static void SetInt(string key, int value)
	{
		SetString(key, value.ToString(CultureInfo.InvariantCulture));
	}

	public static void SetFloat(string key, float value)
	{
		SetString(key, value.ToString(CultureInfo.InvariantCulture));
	}
	
	private static string GetString(string key)
	{
		var md5HashOfKey = GenerateMd5(key);
		
        if (PlayerPrefs.HasKey(md5HashOfKey))
        {
        	var encryptedValue = PlayerPrefs.GetString(md5HashOfKey);
			string plainText = null;
			
			var encryption = new DESEncryption();
			// The TryDecrypt result is not checked. On failure plainText is empty, so GetString
			// returns an empty string, while GetInt and GetFloat fail to parse it and return
			// defaultValue.
			encryption.TryDecrypt(encryptedValue, Password, out plainText);
			
			return plainText;
		}
		
		return string.Empty;
	}

	public static string GetString(string key, string defaultValue)
	{
		return HasKey(key) ? GetString(key) : defaultValue;
	}

	public static int GetInt(string key, int defaultValue)
	{
		// When the key is absent, the default makes a round trip through its string form and
		// parses back to the same value.
		var text = GetString(key, defaultValue.ToString(CultureInfo.InvariantCulture));
		int integer;
		return int.TryParse(text, out integer) ? integer : defaultValue;
	}

	public static float GetFloat(string key, float defaultValue)
	{
		var text = GetString(key, defaultValue.ToString(CultureInfo.InvariantCulture));
		float number;
		// Parsing with the invariant culture matches how SetFloat wrote the value, so a decimal
		// point reads the same under any locale.
		return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : defaultValue;
	}
	
	private static bool HasKey(string key)
	{
		var md5HashOfKey = GenerateMd5(key);
		var hasKey = PlayerPrefs.HasKey(md5HashOfKey);
		return hasKey;
	}

	private static string GenerateMd5(string text)
	{
		var md5 = System.Security.Cryptography.MD5.Create();
		
		var inputBytes = System.Text.Encoding.UTF8.GetBytes(text);
    	var hash = md5.ComputeHash(inputBytes);
		
	    var sb = new StringBuilder();
	    for (int i = 0; i < hash.Length; i++)
	    {
	        // X2 writes two uppercase hex digits per byte, so the 16-byte MD5 becomes a
	        // 32-character key.
	        sb.Append(hash[i].ToString("X2"));
	    }
		
		return sb.ToString();
	}
}
