/*
 * The system languages (names as UnityEngine.SystemLanguage's) that the game has texts for, each with
 * the number of its LocalizationLanguage.
 */
namespace Titan.Localization
{
	public enum LocalizationLanguageCode
	{
		English = LocalizationLanguage.English,
		French = LocalizationLanguage.French,
		German = LocalizationLanguage.German,
		Italian = LocalizationLanguage.Italian,
		Spanish = LocalizationLanguage.Spanish,
		Portuguese = LocalizationLanguage.Portuguese,
		Russian = LocalizationLanguage.Russian,
		Turkish = LocalizationLanguage.Turkish,
		Polish = LocalizationLanguage.Polish,
		Japanese = LocalizationLanguage.Japanese,
		Korean = LocalizationLanguage.Korean,
		ChineseSimplified = LocalizationLanguage.SimplifiedChinese
	}
}
