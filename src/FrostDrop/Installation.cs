/*
 * Knows where FrostDrop is installed: the machine-wide folder under Program Files, and the
 * per-user one under the local application data folder, which is looked at first.
 */
using System;
using System.IO;

namespace FrostDrop
{
	static class Installation
	{
		public static readonly string MachineDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "FrostDrop");

		/// <summary>
		/// The folder of an installed copy, the one that holds FrostDrop.exe, or null when neither
		/// the per-user nor the machine-wide folder does.
		/// </summary>
		public static string FindInstalledDirectory()
		{
			foreach (string dir in new[] { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "FrostDrop"), MachineDirectory })
				if (File.Exists(Path.Combine(dir, "FrostDrop.exe"))) return dir;
			return null;
		}
	}
}
