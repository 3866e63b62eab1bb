/*
 * The twelve languages of the game, numbered 0-11 (LocalizationLanguageCount.COUNT). A value's name
 * is the name of its texts, fonts and images under Resources and the language kept in the save.
 */
namespace Titan.Localization
{
	public enum LocalizationLanguage
	{
		English,
		French,
		German,
		Italian,
		Spanish,
		Portuguese,
		Russian,
		Turkish,
		Polish,
		Japanese,
		Korean,
		SimplifiedChinese
	}
}
