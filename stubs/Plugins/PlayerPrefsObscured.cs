// Stand-in for the Anti-Cheat Toolkit's PlayerPrefsObscured: values kept through PlayerPrefs with key and value XOR'd by the crypto key and base64 encoded.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat
{
    public static class PlayerPrefsObscured
    {
        private const string Marker = "#";
        private static string _CryptoKey = "e806f6";

        public static void SetNewCryptoKey(string newKey)
        {
            _CryptoKey = newKey;
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(Encrypt(key), Marker + Encrypt(value));
        }

        public static string GetString(string key, string defaultValue)
        {
            string stored = PlayerPrefs.GetString(Encrypt(key), string.Empty);
            return stored.StartsWith(Marker) ? Decrypt(stored.Substring(Marker.Length)) : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static int GetInt(string key, int defaultValue)
        {
            string value = GetString(key, null);
            return value != null ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string value = GetString(key, null);
            return value != null ? float.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void DeleteAll()
        {
            PlayerPrefs.DeleteAll();
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }

        private static string Encrypt(string value)
        {
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(value)));
        }

        private static string Decrypt(string value)
        {
            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(value)));
        }

        private static byte[] Xor(byte[] data)
        {
            byte[] key = Encoding.UTF8.GetBytes(_CryptoKey);
            for (int i = 0; i < data.Length; i++)
                data[i] ^= key[i % key.Length];
            return data;
        }
    }
}
