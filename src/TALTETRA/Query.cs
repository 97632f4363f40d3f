/*
 * Builds request parameters in three parallel forms at once: a Unity WWWForm to post, a dictionary
 * used for signing, and a query string for logging. Add cleans each value and keeps only the first
 * value given for a name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TALTETRA
{
	public class Query
	{
		private WWWForm form;

		private Dictionary<string, string> dict;

		private string query;

		public Query()
		{
			form = new WWWForm();
			dict = new Dictionary<string, string>();
			query = string.Empty;
		}

		/// <summary>
		/// Null becomes empty, "&amp;" becomes "%26", and spaces, line feeds and carriage returns
		/// are removed, so "a b&amp;c" becomes "ab%26c". The cleaned value goes to all three forms,
		/// so the signature covers exactly what is posted. A repeated name is only logged, and the
		/// first value stays.
		/// </summary>
		public void Add(string name, string value)
		{
			if (value == null)
			{
				value = string.Empty;
			}
			value = value.Replace("&", "%26");
			value = value.Replace(" ", string.Empty);
			value = value.Replace("\n", string.Empty);
			value = value.Replace("\r", string.Empty);
			if (!dict.ContainsKey(name))
			{
				form.AddField(name, value);
				dict.Add(name, value);
				query = query + name + "=" + value + "&";
			}
			else
			{
				Debug.Log(name + " is already in query!");
			}
		}

		public WWWForm GetForm()
		{
			return form;
		}

		public Dictionary<string, string> GetDict()
		{
			return dict;
		}

		/// <summary>
		/// Drops the trailing "&amp;" and prefixes "?". At least one Add must come first: on an
		/// empty query, Remove is called with index -1 and throws.
		/// </summary>
		public string GetString()
		{
			return "?" + query.Remove(query.Length - 1, 1);
		}
	}
}
