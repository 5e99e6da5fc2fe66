/*
 * Runs each job of the FrostDropIntegration library against the current user's hive, for the
 * FrostDrop.exe path and extensions on the command line, and prints what each returns:
 * FrostDropIntegration.Example.exe PATH\FrostDrop.exe EXT [EXT ...]
 */
using System;
using System.IO;
using System.Linq;
using FrostDropIntegration;
using Microsoft.Win32;

namespace FrostDropIntegration.Example
{
	static class Program
	{
		static void Main(string[] args)
		{
			string exe = Path.GetFullPath(args[0]);
			string[] exts = args.Skip(1).ToArray();
			RegistryKey hive = Registry.CurrentUser;
			Run("Register", () => FileAssociations.Register(hive, exe, exts, true));
			Run("IsComplete", () => FileAssociations.IsComplete(hive, exe, exts));
			Run("RegisteredExecutable", () => FileAssociations.RegisteredExecutable(hive) ?? "(none)");
			Run("Unregister", () => { FileAssociations.Unregister(hive, exe, exts, true); return "done"; });
			Run("UnregisterOwnedApplication", () => { FileAssociations.UnregisterOwnedApplication(hive, exts, true); return "done"; });
			Run("ClearUserHistory", () => { FileAssociations.ClearUserHistory(hive, exts, true); return "done"; });
		}

		static void Run(string job, Func<object> call)
		{
			try { Console.WriteLine(job + ": " + call()); }
			catch (Exception e) { Console.WriteLine(job + " failed: " + e.GetType().Name + ": " + e.Message); }
		}
	}
}
