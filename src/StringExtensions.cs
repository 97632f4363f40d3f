/*
 * Plain string helpers: filtering letters or digits out of text, splitting into ints, filling
 * {name} placeholders and hashing to MD5 hex.
 */
using System;
using System.Collections.Generic;

public static class StringExtensions
{
    public static string ExtractLetters(string input)
    {
        return ExtractLetters(input, false);
    }

    public static string ExtractLetters(string input, bool leavePunctuation)
    {
        string result = string.Empty;
        char cur;
        foreach (var ch in input)
        {
            cur = ch;

            // Letters always stay; punctuation stays only when leavePunctuation is true, and
            // everything else, spaces included, is dropped.
            if (Char.IsLetter(cur))
            {
                result += cur;
            }
            else if (Char.IsPunctuation(cur) && leavePunctuation)
            {
                result += cur;
            }
        }

        return result;
    }

    /// <summary>
    /// Joins every digit wherever it appears, so "a1b-2" gives 12; input without digits makes
    /// int.Parse throw.
    /// </summary>
    public static int ExtractNumbers(string input)
    {
        string result = string.Empty;
        char cur;

        foreach (var ch in input)
        {
            cur = ch;
            if (Char.IsDigit(cur))
            {
                result += cur;
            }
        }

        return int.Parse(result);
    }

    public static int[] StringToIntArray(string input, char separator)
    {
        string[] strArray = input.Split(separator);
        int[] intArray = new int[strArray.Length];
        for (int i = 0; i < strArray.Length; i++)
        {
            // Every piece must parse, so "1,,2" or a trailing separator throws FormatException.
            intArray[i] = int.Parse(strArray[i]);
        }
        return intArray;
    }

    public static string ProcessMacro(string input, Dictionary<string, string> macroToValue)
    {
        foreach (var item in macroToValue.Keys)
        {
            // Keys are applied one after another, so replacement text that contains another {key}
            // may itself be replaced.
            input = input.Replace("{" + item + "}", macroToValue[item]);
        }
        return input;
    }

    public static string Md5Sum(string strToEncrypt)
    {
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // hash bytes
        System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the hash bytes to a string (base 16)
        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++)
        {
            // Each byte becomes two lowercase hex digits, 0x0a giving "0a", so the 16-byte hash is
            // already 32 characters.
            hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }
}
