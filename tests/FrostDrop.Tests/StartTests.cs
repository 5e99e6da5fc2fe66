/*
 * Runs the built FrostDrop.exe as a separate mono process and checks its exit codes and printed
 * output. One test instead calls Associations.Register and Installation in-process against the
 * real HKCU. For that test, the per-user install folder is redirected through XDG_DATA_HOME and
 * restored afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using FrostDropIntegration;
using Microsoft.Win32;
using Xunit;

// The start and Associations share the user's registry and the environment.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FrostDrop.Tests
{
	public class StartTests
	{
		static string Start(out int exitCode, params string[] args)
		{
			// The assembly holding Program is FrostDrop.exe itself. Each argument is wrapped in
			// quotes so paths with spaces pass as one argument.
			ProcessStartInfo ps = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")));
			ps.UseShellExecute = false; ps.RedirectStandardOutput = true; ps.RedirectStandardError = true;
			using (Process p = Process.Start(ps))
			{
				// Standard output and standard error are joined into one string, so tests can
				// search both.
				string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
				p.WaitForExit();
				exitCode = p.ExitCode;
				return output;
			}
		}

		[Fact]
		public void Start_lists_converters_and_shows_a_plain_file_as_it_is()
		{
			string text = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
			File.WriteAllText(text, "hello");
			int exitCode;
			string output = Start(out exitCode, text);
			Assert.Equal(0, exitCode);
			Assert.Contains("Converters: libreoffice", output);
			// Neither converter handles .txt, so the path is printed as it is.
			Assert.Contains(text, output);
			Assert.True(Directory.Exists(Path.Combine(Path.GetTempPath(), "FrostDrop")));
			// With no file given, the start still lists converters and exits with 0.
			output = Start(out exitCode);
			Assert.Equal(0, exitCode);
			Assert.Contains("Converters: libreoffice", output);
		}

		[Fact]
		public void Start_reports_a_failed_conversion_without_a_trace()
		{
			int exitCode;
			// This .tif does not exist, so preparing it cannot succeed.
			string output = Start(out exitCode, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tif"));
			Assert.NotEqual(0, exitCode);
			Assert.Contains("failed", output);
			// A stack trace line would contain " at ", so this checks that only a message is
			// printed.
			Assert.DoesNotContain(" at ", output);
		}

		[Fact]
		public void Register_points_the_user_registration_at_the_per_user_install()
		{
			string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			string installed = Path.Combine(data, "Programs", "FrostDrop");
			Directory.CreateDirectory(installed);
			File.WriteAllText(Path.Combine(installed, "FrostDrop.exe"), "");
			string old = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			// On Mono the local application data folder follows XDG_DATA_HOME, so
			// data\Programs\FrostDrop becomes the per-user install folder.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
			try
			{
				Assert.Equal(installed, Installation.FindInstalledDirectory());
				try { Associations.Register(); }
				catch (ArgumentException) { /* Mono's registry refuses the REG_NONE OpenWithProgids value */ }
				using (RegistryKey command = Registry.CurrentUser.OpenSubKey(@"Software\Classes\FrostDrop.File\shell\open\command"))
					Assert.Equal("\"" + Path.Combine(installed, "FrostDrop.exe") + "\" \"%1\"", command.GetValue(""));
				File.Delete(Path.Combine(installed, "FrostDrop.exe"));
				// With the file gone, null also needs no FrostDrop.exe in the machine-wide folder.
				Assert.Null(Installation.FindInstalledDirectory());
			}
			finally { Environment.SetEnvironmentVariable("XDG_DATA_HOME", old); }
		}
	}
}
