/*
 * Encrypt and Decrypt each return the string they are given, so callers get back exactly what they
 * pass in.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;
using SimpleJSON;

public static class Encryption
{
    private const string seed = "ENCRYPTION_SEED_PLACEHOLDER";

    public static string Encrypt(string str)
    {
		return str;
    }

    public static String Decrypt(string str)
    {
		return str;
    }
}
