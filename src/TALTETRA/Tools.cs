/*
 * Turns a string dictionary into a query string. Null throws NullReferenceException, an empty
 * dictionary gives "?", and {a:1, b:2} gives "?a=1&b=2".
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TALTETRA
{
	public class Tools {

		public static string DictionaryToQueryString(IDictionary<string, string> dictionary)
		{
			if (dictionary == null){
				throw new NullReferenceException();
			}
			string result = "?";

			if (dictionary.Count == 0)
			{
				return result;
			}


			int i = 0;

			foreach (var entry in dictionary)
			{
				++i;

				result += entry.Key;
				result += "=";
				result += entry.Value;

				// The counter keeps "&" off the last pair.
				if (i != dictionary.Count)
				{
					result += "&";
				}
			}

			return result;
		}
	}
}
