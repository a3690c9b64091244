using System;
using SmartLocalization;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using UnityEngine;
/// <summary>
/// Wrapper for localization.
/// </summary>
class Localization
{
	/// <summary>
	/// Simple text with no parameters
	/// </summary>
	/// <param name="locKey">Localization key.</param>
	public static string getLocalization (string locKey)
	{
		// A null key gives an empty string, not an exception.
		if (locKey == null)
			return string.Empty;
		string locString = LanguageManager.Instance.GetTextValue (locKey);
		// A key with no translation returns the key itself, so missing texts show up on screen.
		if (locString == null) {
			return locKey;
		}
		return locString;
	}

	/// <summary>
	/// Create text with dynamic params Dictionary list
	/// </summary>
	/// <param name="lockey">Lockey.</param>
	/// <param name="locParams">Lockey parameters E.g. "Date=01.01.01"</param>
	public static string getLocalization (string lockey, Dictionary<string, string> locParams)
	{
		string initial = getLocalization (lockey);
		if (locParams != null && locParams.Count > 0) {
			string key;
			foreach (KeyValuePair<string, string> param in locParams) {
				key = "#{" + param.Key + "}";
				initial = initial.Replace (key, param.Value);
			}
		}
		return initial;
	}

	/// <summary>
	/// Create text with dynamic params tuple list
	/// </summary>
	/// <param name="lockey">Lockey.</param>
	/// <param name="locParams">Tuple list.</param>
	public static string getLocalization (string lockey, KeyValuePair<string, string>[] locParams)
	{
		string initial = getLocalization (lockey);

		if (locParams != null && locParams.Length > 0) {
			string key;
			foreach (KeyValuePair<string, string> param in locParams) {
				key = "#{" + param.Key + "}";
				initial = initial.Replace (key, param.Value);
			}
		}
		return initial;
	}

	/// <summary>
	/// Create text with dynamic params IList<LocalizationParameter>
	/// </summary>
	/// <param name="lockey">Lockey.</param>
	/// <param name="locParams">IList<LocalizationParameter>.</param>
	public static string getLocalization (string lockey, IList<LocalizationParameter> locParams)
	{
		string initial = getLocalization (lockey);
		if (locParams != null && locParams.Count > 0) {
			string key;
			foreach (LocalizationParameter param in locParams) {
				key = "#{" + param.Key + "}";
				initial = initial.Replace (key, param.Value);
			}
		}
		return initial;
	}

	/// <summary>
	/// Create text with dynamic params array LocalizationParameter
	/// </summary>
	/// <param name="lockey">Lockey.</param>
	/// <param name="locParams">array LocalizationParameter.</param>
	public static string getLocalization (string lockey, LocalizationParameter[] locParams)
	{
		string initial = getLocalization (lockey);

		if (locParams != null && locParams.Length > 0) {
			string key;
			foreach (LocalizationParameter param in locParams) {
				key = "#{" + param.Key + "}";
				initial = initial.Replace (key, param.Value);
			}
		}
		return initial;
	}
}
