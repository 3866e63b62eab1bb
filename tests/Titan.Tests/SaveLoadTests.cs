/*
 * Save and load: the settings written to player.bin come back from the file on the next start.
 */
using System.IO;
using Titan;
using Titan.Serialization;
using Xunit;

namespace Titan.Tests
{
	public class SaveLoadTests
	{
		[Fact]
		public void GlobalSettingsComeBackFromTheSaveFile()
		{
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "player.bin");
			GlobalSettings saved = new GlobalSettings { AppWasRated = true, LastLevelIdWhenRateThisAppWasShown = 12, NumberOfTimesRateThisAppWasShown = 3 };
			saved.LocalNotificationIds.Add(4);
			BinarySerializer writer = new BinarySerializer(path);
			writer.Serialize(saved);
			writer.WriteBufferToFile();

			GlobalSettings loaded = new GlobalSettings();
			new BinarySerializer(path).Deserialize(loaded);

			Assert.True(loaded.AppWasRated);
			Assert.Equal(12, loaded.LastLevelIdWhenRateThisAppWasShown);
			Assert.Equal((byte)3, loaded.NumberOfTimesRateThisAppWasShown);
			Assert.Equal(new[] { 4 }, loaded.LocalNotificationIds);
		}
	}
}
