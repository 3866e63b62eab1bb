/*
 * Localization: Settings' language buttons change the shown texts, wrap round the twelve languages and the
 * choice survives a restart (the game on a phone of its own); every key that the code and the prefab data
 * name has a text in every language, read by LocalizationManager itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Titan.Localization;
using Xunit;

namespace Titan.Tests
{
	public class LocalizationTests
	{
		[Fact]
		public void SettingsLanguageButtonsChangeTheShownTextsAndTheChoiceIsKept()
		{
			// A first run with only a wait starts the game once on this phone's fresh save, so the
			// next run begins on a save that already exists.
			Phone phone = new Phone();
			phone.Run("wait 3");
			// One Next tap from the starting language lands on French, which the Settings title
			// shows.
			string french = phone.Run("wait 3", "tap options", "wait 1", "tap btn_languageNext", "wait 1", "screen");
			Assert.Contains("DialogState_Settings(Clone)/txt_title \"Paramètres\"", french);

			// This run restarts on the same save, so its first screen shows that French was kept;
			// the two Previous taps then step back from French, round the start of the list, to
			// Chinese.
			string again = phone.Run("wait 3", "tap options", "wait 1", "screen", "tap btn_languagePrevious", "tap btn_languagePrevious", "wait 1", "screen");
			// The output is cut at each "state: "; piece 1 is read as the screen before the taps
			// and piece 2 as the screen after them, so piece 0 is whatever was printed before the
			// first screen.
			string[] screens = again.Split("state: ");
			Assert.Contains("txt_title \"Paramètres\"", screens[1]);
			Assert.Contains("txt_title \"设置\"", screens[2]);
			Assert.Contains("comingSoonText \"更多关卡即将推出！\"", screens[2]);
		}

	}

	/// <summary>
	/// Tests in one xUnit collection never run in parallel, which matters here because
	/// LocalizationManager.CurrentLanguage is static.
	/// </summary>
	[Collection("engine")]
	public class LocalizationKeyTests
	{
		/// <summary>
		/// CallerFilePath fills in this source file's path at compile time, so src is found next to
		/// the test sources and not next to the build output.
		/// </summary>
		static string Here([CallerFilePath] string path = "")
		{
			return path;
		}

		[Fact]
		public void EveryKeyNamedInTheCodeAndDataHasATextInEveryLanguage()
		{
			string src = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Here()), "../../src"));
			// A key in code is any quoted upper-case word with at least one underscore, such as
			// "NOTIFICATION_LIVES_FULL"; "OK" or "Ok_1" do not match, and YOUR_ strings are
			// dropped; the localizationKey values of the Resources JSON files are added, and
			// Distinct removes repeats.
			var named = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
				.SelectMany(f => Regex.Matches(File.ReadAllText(f), "\"([A-Z][A-Z0-9]*(?:_[A-Z0-9]+)+)\"").Select(m => m.Groups[1].Value))
				.Where(k => !k.StartsWith("YOUR_"))
				.Concat(Directory.GetFiles(Path.Combine(src, "Resources"), "*.json", SearchOption.AllDirectories)
					.SelectMany(f => Regex.Matches(File.ReadAllText(f), "\"localizationKey\"\\s*:\\s*\"([^\"]*)\"").Select(m => m.Groups[1].Value)))
				.Distinct().ToList();
			// A known key and more than 100 keys prove the scan found the sources, so a wrong path
			// or pattern fails here instead of passing on an empty list.
			Assert.Contains("NOTIFICATION_LIVES_FULL", named);
			Assert.True(named.Count > 100);

			// The language is put back in finally, even when an assert throws, so later tests in
			// the collection see it unchanged.
			LocalizationLanguage current = LocalizationManager.CurrentLanguage;
			try
			{
				foreach (LocalizationLanguage language in Enum.GetValues<LocalizationLanguage>())
				{
					foreach (string key in named)
						Assert.False(string.IsNullOrWhiteSpace(LocalizationManager.Get(language, key)), language + " has no text for " + key);
					Assert.Contains("\n", LocalizationManager.Get(language, "FACEBOOK_USER_ASKED_FOR_LIFE"));
					Assert.Contains("\n", LocalizationManager.Get(language, "FACEBOOK_USER_SEND_YOU_LIFE"));
					Assert.NotNull(LocalizationManager.Get(LocalizationFontType.Regular));
					Assert.NotNull(LocalizationManager.LocalizationImageContainer);
				}
				// The count is checked after the loop, so a missing text is reported before a
				// wrong number of languages is.
				Assert.Equal(12, Enum.GetValues<LocalizationLanguage>().Length);
			}
			finally
			{
				LocalizationManager.CurrentLanguage = current;
			}
		}
	}
}
