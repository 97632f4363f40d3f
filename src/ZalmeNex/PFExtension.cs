/*
 * Static helpers and extensions for floats, vectors, bounds, arrays, lists, dictionaries, audio
 * sources, timestamps, time strings and reflective field reads. No state is kept apart from
 * UNIX_EPOCH. Random picks use UnityEngine.Random, except PFGetRandomElement.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Garmerel;

namespace ZalmeNex
{
  public static class PFExtension
  {
    public static DateTime UNIX_EPOCH = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    #region Float
    /// <summary>
    /// When truncation is requested, trailing zeros are stripped and then a trailing dot: "1.500"
    /// becomes "1.5" and "2.000" becomes "2".
    /// </summary>
    public static string ToString (this float input, string format, bool truncateZeroesAtEnd)
    {
      string result = input.ToString (format);
      if (!truncateZeroesAtEnd)
        return result;

      char[] chars = result.ToCharArray ();
      // The dot test reads the untrimmed result, so it acts as a one-time guard: text without '.',
      // such as "100", keeps its zeros.
      while (result.IndexOf ('.') >= 0 && chars [chars.Length - 1] == '0' && chars [chars.Length - 1] != '.') {
        var tmp = new char[chars.Length - 1];
        Array.Copy (chars, tmp, chars.Length - 1);
        chars = tmp;
      }
      //  check, whether we did truncate till dot, if so, remove dot
      if (chars [chars.Length - 1] == '.') {
        var tmp = new char[chars.Length - 1];
        Array.Copy (chars, tmp, chars.Length - 1);
        chars = tmp;
      }
      return new string (chars);
    }

    /// <summary>
    /// The Max is applied last, so if from exceeds to the result is always from; 5 limited to [0,
    /// 3] gives 3.
    /// </summary>
    public static float ToLimited (this float input, float from, float to)
    {
      return Mathf.Max (from, Mathf.Min (to, input));
    }

    public static float Pow (this float input, float n)
    {
      return Mathf.Pow (input, n);
    }

    public static float Pow (this float input, int n)
    {
      return Mathf.Pow (input, (float)n);
    }
    #endregion

    #region Vector3

    /// <summary>
    /// Mathf.Round sends halves to the even integer, so 2.5 becomes 2.
    /// </summary>
    public static Vector3 Round (this Vector3 input)
    {
      return new Vector3 (Mathf.Round (input.x), Mathf.Round (input.y), Mathf.Round (input.z));
    }

    /// <summary>
    /// Larger of the x and y ratios of bounds to input: 2×4 against 4×4 gives max(2, 1) = 2. A zero
    /// input size gives infinity.
    /// </summary>
    public static float ScaleDiff (this Bounds input, Bounds bounds)
    {
      float scaleX = bounds.size.x / input.size.x;
      float scaleY = bounds.size.y / input.size.y;
      return Mathf.Max (scaleX, scaleY);
    }

    #endregion

    #region Array
    /// <summary>
    /// {1, 2, 1} searched for 1 gives {0, 2}; no match gives an empty array.
    /// </summary>
    public static int[] AllIndexesOf<T> (this T[] input, T elem)
    {
      List<int> result = new List<int> ();
      for (int i = 0; i < input.Length; ++i) {
        if (input [i].Equals (elem)) {
          result.Add (i);
        }
      }
      return result.ToArray ();
    }
    #endregion

    #region List
    /// <summary>
    /// Fisher–Yates in place: slot n swaps with a random k in 0..n, because the integer upper bound
    /// of Range is exclusive.
    /// </summary>
    public static void Shuffle<T> (this IList<T> list)
    {  
      int n = list.Count;  
      while (n > 1) {  
        n--;  
        int k = UnityEngine.Random.Range(0, n+1);  
        T value = list [k];  
        list [k] = list [n];  
        list [n] = value;  
      }  
    }
    /// <summary>
    /// Returns a random element from list
    /// </summary>
    public static T GetRandomElement<T> (this IList<T> list)
    {
      // An empty list yields default(T) instead of throwing.
      if (list.Count > 0) {
        return list [UnityEngine.Random.Range (0, list.Count)];
      } else {
        return default(T);
      }
      
    }

    /// <summary>
    /// Returns a random element from list
    /// </summary>
    public static T PFGetRandomElement<T> (this IList<T> list)
    {
      if (list.Count > 0) {
        // Same as GetRandomElement, but draws from Garmerel.Random.
        return list [Garmerel.Random.Range (0, list.Count)];
      } else {
        return default(T);
      }
      
    }
    #endregion

    #region LinkedList
    /// <summary>
    /// Removes and returns the last element, like a stack pop; the list must not be empty.
    /// </summary>
    public static T Pop<T> (this List<T> list)
    {
      int lastIndex = list.Count - 1;
      T result = list [lastIndex];      
      list.RemoveAt (lastIndex);
      return result;
    }
    #endregion

    #region Dictionary
    /// <summary>
    /// Gets the first value from dictionary
    /// NOTE: don't forget to check dictionary for Count > 0
    /// </summary>
    public static TValue FirstValue<TKey, TValue> (this Dictionary<TKey,TValue> dict)
    {
      Dictionary<TKey,TValue>.Enumerator tor = dict.GetEnumerator ();
      tor.MoveNext ();
      return tor.Current.Value;
    }
    #endregion

    #region AudioSource
    /// <summary>
    /// A null clip plays nothing; otherwise it plays at volume 1.
    /// </summary>
    public static void PlaySFX (this AudioSource source, AudioClip clip)
    {
      if (clip != null) source.PlaySFX (clip, 1f);
    }

    public static void PlaySFX (this AudioSource source)
    {
      source.PlaySFX (source.clip);
    }

    public static void PlaySFX (this AudioSource source, AudioClip clip, float volume)
    {
      if (clip != null) source.PlayOneShot (clip, volume);
    }

    public static void PlayMusic (this AudioSource source, AudioClip clip)
    {
      source.clip = clip;
      source.Play ();
    }
    #endregion

    public static int GetTimestamp ()
    {
      return (int)(DateTime.Now - UNIX_EPOCH).TotalSeconds;
    }

    public static DateTime TimestampToDateTime (this double timestamp)
    {
      var result = new DateTime (1970,1,1,0,0,0,DateTimeKind.Utc);
      result = result.AddSeconds (timestamp).ToLocalTime();
      return result;
    }

    /// <summary>
    /// Each enabled part is padded to two digits and followed by ':', and TrimEnd drops the final
    /// one. 3725 seconds give "02:05", or "01:02:05" with hours.
    /// </summary>
    public static string SecondsToTime (this int seconds, bool showHours = false, bool showMinutes = true, bool showSeconds = true)
    {
      TimeSpan t = TimeSpan.FromSeconds (seconds);
      string res = string.Empty;
      if (showHours) res += string.Format ("{00:00}", t.Hours) + ":";
      if (showMinutes) res += string.Format ("{00:00}", t.Minutes) + ":";
      if (showSeconds) res += string.Format ("{00:00}", t.Seconds);
      res = res.TrimEnd(':');
      return res;
    }

    /// <summary>
    /// Days are folded into the hours: 90061 seconds give "25:01:01".
    /// </summary>
    public static string SecondsToTimeWithConsideringDays(int seconds){
      TimeSpan t = TimeSpan.FromSeconds (seconds);
      string res = string.Empty;
      res += string.Format ("{00:00}", t.Hours + 24 * t.Days) + ":";
      res += string.Format ("{00:00}", t.Minutes) + ":";
      res += string.Format ("{00:00}", t.Seconds);
      res.TrimEnd(':');
      return res;
    }

    /// <summary>
    /// Reads a field of the object by fieldName.
    /// If no field is found with such name, returns null.
    /// </summary>
    /// <returns>The referense.</returns>
    /// <param name="fieldName">Field name.</param>
    /// <typeparam name="T">Expected result type.</typeparam>
    public static T GetReference<T>(object inObj, string fieldName) where T : class
    {
        // The as-cast also yields null when the field holds a value that isn't a T.
        return GetField(inObj, fieldName) as T;
    }
    /// <summary>
    /// Looks for a public instance field, then a non-public one, on the runtime type; private
    /// fields of base classes aren't found.
    /// </summary>
    static object GetField(object inObj, string fieldName)
    {
        object result = null;
        System.Reflection.FieldInfo p = inObj.GetType ().GetField (fieldName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        if (p == null) {
            p = inObj.GetType ().GetField (fieldName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        }
        if(p != null){
            result = p.GetValue(inObj);
        }
        return result;
    }
  }
}
