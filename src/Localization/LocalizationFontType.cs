/*
 * Which of a language's two fonts a text uses (LocalizationManager loads fonts 0 and 1): the regular
 * font, also named Font_1, and the display font, also named Type1 and Font_2.
 */
namespace Titan.Localization
{
	public enum LocalizationFontType
	{
		Regular = 0,
		Type1 = 1,
		Font_1 = Regular,
		Font_2 = Type1
	}
}
