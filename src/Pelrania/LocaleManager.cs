/*
 * Picks a locale name from the device's system language. Japanese gets its own entry, and every
 * other language falls back to the English entry.
 */
using UnityEngine;

namespace Pelrania
{
	public class LocaleManager
	{
		public static readonly string[] SupportedLocales = new string[]
		{
			"JP_Japanese",
			"EN_English",
		};

		public static string GetLocale()
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Japanese:
					return SupportedLocales[0];
				case SystemLanguage.English:
					return SupportedLocales[1];

				default:
					return SupportedLocales[1];
			}
		}
	}
}
