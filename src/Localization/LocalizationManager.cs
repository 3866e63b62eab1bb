/*
 * Static store of the current language's strings, fonts and image container. A keys file is read
 * once. Each language file is line-aligned with it, so line i holds the text for key i. The
 * CurrentLanguage setter, LoadLanguage and NextLanguage/PreviousLanguage all reload strings, fonts
 * and images together. Get(key) needs a language loaded first and throws for unknown keys, while
 * Get(language, key) switches the language and yields null for unknown keys.
 */
using System.Collections.Generic;
using UnityEngine;
using Titan.Managers;

namespace Titan.Localization
{
	public class LocalizationLanguageCount
	{
		/// <summary>
		/// Used for wrap-around in NextLanguage and PreviousLanguage, so it has to match the number
		/// of language values.
		/// </summary>
		public const int COUNT = 12;
	}
	
	public class LocalizationManager
	{
		#region private variables
		private static Dictionary<LocalizationFontType, Font> localizationFonts;
		private static Dictionary<string, string> localizations;
		private static LocalizationLanguage currentLanguage = LocalizationLanguage.English;
		private static List<string> localizationKeys = null;
		private static char[] newLineSeparator;

		//Localization Images
		private static LocalizationImageContainer localizationImageContainer;
		#endregion

		#region getter setter
		public static LocalizationLanguage CurrentLanguage
		{
			get
			{
				return currentLanguage;
			}
			set
			{
				// Also loads when nothing is loaded yet, so assigning the default English on first
				// use still fills the tables.
				if (currentLanguage != value ||
					localizations == null)
				{
					LocalizationManager.LoadAndSetLanguage(value);
				}
			}
		}

		public static LocalizationImageContainer LocalizationImageContainer { get => localizationImageContainer; set => localizationImageContainer = value; }
		#endregion

		#region get functions for textes key
		/// <summary>
		/// Needs a language to have been loaded, since the font table is filled only by
		/// LoadAndSetLanguage.
		/// </summary>
		public static Font Get(LocalizationFontType fontType)
		{
			return LocalizationManager.localizationFonts[fontType];
		}

		/// <summary>
		/// gets the localization in the current language without changing it
		/// </summary>
		public static string Get(string localizationKey)
		{
			string localization;
			
			if (!LocalizationManager.localizations.TryGetValue(localizationKey, out localization))
			{
				throw new System.Exception("Localization key: " + localizationKey + " does not exist!");
			}
			
			return localization;
		}

		/// <summary>
		/// Switches the current language as a side effect and leaves it switched.
		/// </summary>
		public static string Get(LocalizationLanguage language, string localizationKey)
		{
			if (LocalizationManager.localizations == null || LocalizationManager.currentLanguage != language)
			{
				LocalizationManager.LoadAndSetLanguage(language);
			}

			string localization;

			localizations.TryGetValue(localizationKey, out localization);

			return localization;
		}
		#endregion

		#region language loading and setter logic
		/// <summary>
		/// System language names containing "Chinese" map to SimplifiedChinese. Names of
		/// LocalizationLanguageCode members are cast through their numeric value, so both enums
		/// must share values. Anything else falls back to English.
		/// </summary>
		private static LocalizationLanguage GetLanguage(string languageCodeString)
		{
			LocalizationLanguage language = LocalizationLanguage.English;
			if (languageCodeString.Contains("Chinese"))
			{
				language = LocalizationLanguage.SimplifiedChinese;
			}
			else if (System.Enum.IsDefined(typeof(LocalizationLanguageCode), languageCodeString))
			{
				var languageCode = (LocalizationLanguageCode)System.Enum.Parse(typeof(LocalizationLanguageCode), languageCodeString);
				language = (LocalizationLanguage)languageCode;
			}
			return language;
		}
		
		/// <summary>
		/// loads system language by UnityEngine.Application.systemLanguage and sets it as current language, then sets it as the player's language
		/// </summary>
		public static void TryLoadSystemLanguage()
		{
			string systemLanguage = UnityEngine.Application.systemLanguage.ToString();
			var language = LocalizationManager.GetLanguage(systemLanguage);
			LocalizationManager.CurrentLanguage = language;
			PlayerManager.Instance.CurrentPlayer.Language = language;
		}

		public static void LoadLocalizationKeys()
		{
			// Loads only once; later calls do nothing.
			if (localizationKeys == null)
			{
				LocalizationManager.localizationKeys = new List<string>();
				LocalizationManager.newLineSeparator = new char[] { '\r', '\n' };

				var localizationKeysAsset = Resources.Load<TextAsset>("Localization/Keys");
				// Windows line endings are normalized first, then lines are split; a trailing
				// newline yields an empty last key.
				var splittedKeys = localizationKeysAsset.text.Replace("\r\n", "\n").Split(newLineSeparator);

				for (int i = 0; i < splittedKeys.Length; i++)
				{
					LocalizationManager.localizationKeys.Add(splittedKeys[i]);
				}
			}
		}
		
		/// <summary>
		/// loads language and sets it as current language
		/// </summary>
		public static void LoadLanguage(LocalizationLanguage language)
		{
			LocalizationManager.LoadAndSetLanguage(language);
		}
		
		/// <summary>
		/// The language file is named after the enum value and paired with keys by line index. It
		/// needs at least as many lines as there are keys, extra lines are ignored, and a literal
		/// backslash-n in the text becomes a newline. Adding a duplicate key throws.
		/// </summary>
		private static void LoadAndSetLanguage(LocalizationLanguage language)
		{
			LocalizationManager.LoadLocalizationKeys();

			if (LocalizationManager.localizations == null)
			{
				LocalizationManager.localizations = new Dictionary<string, string>();
			}

			LocalizationManager.localizations.Clear();
			LocalizationManager.currentLanguage = language;

			var localizationAsset = Resources.Load<TextAsset>("Localization/Languages/" + language);
			var splittedLocalization = localizationAsset.text.Replace("\r\n", "\n").Split(newLineSeparator);
			var keyCount = LocalizationManager.localizationKeys.Count;

			for (int i = 0; i < keyCount; i++)
			{
				LocalizationManager.localizations.Add(LocalizationManager.localizationKeys[i], splittedLocalization[i].Replace("\\n", "\n"));
			}

			LocalizationManager.LoadAndSetLocalizationFonts(language);
			LocalizationManager.LoadAndSetLocalizationImageContainer(language);
		}

		private static void LoadAndSetLocalizationImageContainer(LocalizationLanguage language)
		{
			LocalizationManager.localizationImageContainer = Resources.Load<LocalizationImageContainer>("Ui/Atlas 4/" + language.ToString());
		}


		private static void LoadAndSetLocalizationFonts(LocalizationLanguage language)
		{
			if (LocalizationManager.localizationFonts == null)
			{
				LocalizationManager.localizationFonts = new Dictionary<LocalizationFontType, Font>();
			}

			LocalizationManager.localizationFonts.Clear();
			var localizationFontContainer = Resources.Load<LocalizationFontContainer>("Ui/LocalizationFonts/LocalizationFontContainer_" + language);

			// Only font types 0 and 1 are loaded, so the container needs at least two fonts.
			for (int i = 0; i < 2; i++)//enum font type count
			{
				LocalizationManager.localizationFonts.Add((LocalizationFontType)i, localizationFontContainer.GetFont(i));
			}
		}
		
		/// <summary>
		/// loads next language and sets it as current language
		/// </summary>
		public static void NextLanguage()
		{
			int languageIndex = (int)currentLanguage;
			// Wraps forward, e.g. index 11 becomes 0.
			languageIndex = (languageIndex + 1) % LocalizationLanguageCount.COUNT;
			var newLanguage = (LocalizationLanguage)languageIndex;

			LocalizationManager.CurrentLanguage = newLanguage;
			PlayerManager.Instance.CurrentPlayer.Language = newLanguage;
		}
		
		/// <summary>
		/// loads previous language and sets it as current language
		/// </summary>
		public static void PreviousLanguage()
		{
			int languageIndex = (int)currentLanguage;
			// C# remainder keeps the sign, so 0-1 gives -1, and adding COUNT turns it into 11.
			languageIndex = (languageIndex - 1) % LocalizationLanguageCount.COUNT;

			if (languageIndex < 0)
			{
				languageIndex = languageIndex + LocalizationLanguageCount.COUNT;
			}

			var newLanguage = (LocalizationLanguage)languageIndex;
			LocalizationManager.CurrentLanguage = newLanguage;
			PlayerManager.Instance.CurrentPlayer.Language = newLanguage;
		}

		/// <summary>
		/// returns player saved language, or system language if player don't have one.
		/// </summary>
		public static LocalizationLanguage SetupPlayerLanguage(string playerSerializedLanguage)
		{
			// Returns a language without loading it. The saved string must exactly match an enum
			// name, and otherwise the system language is mapped instead.
			LocalizationLanguage language;
			if (System.Enum.IsDefined(typeof(LocalizationLanguage), playerSerializedLanguage))//player have saved language
			{
				language = (LocalizationLanguage)System.Enum.Parse(typeof(LocalizationLanguage), playerSerializedLanguage);
			}
			else//player language is not defined, load system language
			{
				var systemLanguage = UnityEngine.Application.systemLanguage.ToString();
				language = LocalizationManager.GetLanguage(systemLanguage);
			}
			return language;
		}

		#endregion
	}
}
