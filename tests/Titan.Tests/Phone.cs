/*
 * Plays the game as the README starts it: the host program, with a save folder of its own, fed the
 * given commands; answers what it printed. A second Run on the same phone starts the game again on
 * the same save, as a player reopening the app.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Titan.Tests
{
	public sealed class Phone
	{
		public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "titan-tests", Path.GetRandomFileName());

		public string Run(params string[] commands)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = AppContext.BaseDirectory };
			foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--save", SaveFolder })
			{
				start.ArgumentList.Add(arg);
			}
			using (Process host = Process.Start(start))
			{
				var error = host.StandardError.ReadToEndAsync();
				host.StandardInput.Write(string.Join("\n", commands) + "\n");
				host.StandardInput.Close();
				string output = host.StandardOutput.ReadToEnd();
				host.WaitForExit();
				Assert.True(host.ExitCode == 0, "the game failed:\n" + output + error.Result);
				return output;
			}
		}

		public string File(string name)
		{
			return System.IO.File.ReadAllText(Path.Combine(SaveFolder, name));
		}
	}
}
