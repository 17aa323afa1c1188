/*
 * Keeps strings in PlayerPrefs as base64 AES-CBC ciphertext under one key hashed from a fixed
 * text; GetString falls back to the default when a value is missing or cannot be decrypted.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

// Values kept encrypted (AES, base64) in PlayerPrefs.
public static class EncryptedPlayerPrefs
{
    static readonly byte[] secret = SHA256.HashData(Encoding.UTF8.GetBytes("EncryptedPlayerPrefs/v0"));
    static readonly byte[] iv = new byte[16]; // the secret's first 16 bytes, copied in CreateAes
    /// <summary>
    /// Static initializers run in text order, so secret and iv are set before CreateAes uses them.
    /// </summary>
    static readonly Aes aes = CreateAes();

    static Aes CreateAes()
    {
        Aes a = Aes.Create();
        a.Key = secret;
        Array.Copy(secret, iv, iv.Length);
        return a;
    }

    public static string GetString(string key, string defaultValue)
    {
        string stored = PlayerPrefs.GetString(key, "");
        if (stored == "") return defaultValue;
        // Bad base64 or bad padding lands in the catch and yields the default, just as an absent
        // key does.
        try
        {
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(stored), iv));
        }
        catch (Exception)
        {
            return defaultValue; // not readable: not ours or damaged
        }
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(value), iv)));
    }
}
