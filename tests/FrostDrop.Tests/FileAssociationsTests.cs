/*
 * Tests FileAssociations against a throwaway registry root: a GUID-named subkey under
 * HKCU\FrostDropTests, deleted in Dispose. Two empty FrostDrop.exe files in separate temp folders
 * act as two installs with the same file name. Register stops partway on this runtime, so the
 * tests write the remaining values with Set. They then read keys back to check IsComplete, the two
 * unregister jobs, ClearUserHistory and PreferInstalled.
 */
using System;
using System.IO;
using FrostDropIntegration;
using Microsoft.Win32;
using Xunit;

namespace FrostDrop.Tests
{
	/// <summary>
	/// Each test works on a fresh subkey of HKCU as the root, with FrostDrop.exe files of its own.
	/// </summary>
	public class FileAssociationsTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives 32 hex digits with no hyphens. Every test's key sits under one
		/// parent.
		/// </summary>
		readonly string name = @"FrostDropTests\" + Guid.NewGuid().ToString("N");
		readonly RegistryKey root;
		readonly string first, second;

		public FileAssociationsTests()
		{
			// This writable key is passed to FileAssociations as the root, so the Software\...
			// paths it writes land here rather than in the real hive.
			root = Registry.CurrentUser.CreateSubKey(name);
			first = Exe("first");
			second = Exe("second");
		}

		public void Dispose()
		{
			root.Dispose();
			// Passing false makes the delete not throw if the key is already gone. The root handle
			// is closed first.
			Registry.CurrentUser.DeleteSubKeyTree(name, false);
		}

		static string Exe(string folder)
		{
			// The GUID folder keeps each install apart even though both files are named
			// FrostDrop.exe. An empty file is enough for these tests.
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), folder)).FullName;
			File.WriteAllText(Path.Combine(dir, "FrostDrop.exe"), "");
			return Path.Combine(dir, "FrostDrop.exe");
		}

		/// <summary>
		/// Mono's registry refuses the REG_NONE OpenWithProgids value, so Register stops there
		/// with the classes, App Paths and capabilities written, and the first extension's type.
		/// </summary>
		void RegisterUntilOpenWithProgids(string exe, string extension)
		{
			Assert.Throws<ArgumentException>(() => FileAssociations.Register(root, exe, new[] { extension }, false));
		}

		void Set(string path, string value, string data) { using (RegistryKey key = root.CreateSubKey(path)) key.SetValue(value, data); }
		/// <summary>
		/// Returns null both when the key is missing and when the value is missing.
		/// </summary>
		object Get(string path, string value) { using (RegistryKey key = root.OpenSubKey(path)) return key == null ? null : key.GetValue(value); }
		bool Exists(string path) { using (RegistryKey key = root.OpenSubKey(path)) return key != null; }

		[Fact]
		public void Register_checks_its_input_before_writing()
		{
			// The three bad inputs are a missing exe, an extension with a leading dot, and an
			// empty list. The empty root afterwards shows that nothing was written before the
			// checks failed.
			Assert.Throws<FileNotFoundException>(() => FileAssociations.Register(root, Path.Combine(Path.GetTempPath(), "missing", "FrostDrop.exe"), new[] { "txt" }, false));
			Assert.Throws<ArgumentException>(() => FileAssociations.Register(root, first, new[] { ".txt" }, false));
			Assert.Throws<ArgumentException>(() => FileAssociations.Register(root, first, new string[0], false));
			Assert.Empty(root.GetSubKeyNames());
		}

		[Fact]
		public void IsComplete_refuses_any_value_that_differs()
		{
			RegisterUntilOpenWithProgids(first, "md");
			Assert.False(FileAssociations.IsComplete(root, first, new[] { "md" }));
			// What Register writes after the refused value.
			Set(@"Software\Classes\.md\OpenWithProgids", "FrostDrop.File.md", "");
			Set(@"Software\RegisteredApplications", "FrostDrop", @"Software\FrostDrop\Capabilities");
			Set(@"Software\FrostDrop", "Path", first);
			Set(@"Software\FrostDrop", "RegVersion", "6");
			Assert.True(FileAssociations.IsComplete(root, first, new[] { "md" }));
			// The recorded Path names first, so asking about second fails.
			Assert.False(FileAssociations.IsComplete(root, second, new[] { "md" }));
			// txt was never registered, so adding it makes the set incomplete.
			Assert.False(FileAssociations.IsComplete(root, first, new[] { "md", "txt" }));
			// An extra FrostDrop.File entry in OpenWithProgids is enough to fail the check.
			Set(@"Software\Classes\.md\OpenWithProgids", "FrostDrop.File", "");
			Assert.False(FileAssociations.IsComplete(root, first, new[] { "md" }));
			root.OpenSubKey(@"Software\Classes\.md\OpenWithProgids", true).DeleteValue("FrostDrop.File");
			// A NoOpenWith value on the application key also fails the check.
			Set(@"Software\Classes\Applications\FrostDrop.exe", "NoOpenWith", "");
			Assert.False(FileAssociations.IsComplete(root, first, new[] { "md" }));
		}

		[Fact]
		public void Unregister_removes_only_the_named_install_and_the_owned_job_every_install()
		{
			RegisterUntilOpenWithProgids(first, "md");
			RegisterUntilOpenWithProgids(second, "txt");
			string[] exts = { "ini", "log", "md", "txt" };
			// The log class runs first's exe but with an extra /print, and the ini class runs
			// another exe in first's folder.
			Set(@"Software\Classes\FrostDrop.File.log\shell\open\command", "", "\"" + first + "\" \"%1\" /print");
			Set(@"Software\Classes\FrostDrop.File.ini\shell\open\command", "", "\"" + Path.Combine(Path.GetDirectoryName(first), "Other.exe") + "\" \"%1\"");
			FileAssociations.Unregister(root, first, exts, true);
			// Only md's class goes. The log class survives, so naming the exe or its folder is not
			// enough for removal. The txt class belongs to second and also stays.
			Assert.False(Exists(@"Software\Classes\FrostDrop.File.md"));
			Assert.True(Exists(@"Software\Classes\FrostDrop.File.log"));
			Assert.True(Exists(@"Software\Classes\FrostDrop.File.txt"));
			// The shared class, application key and capabilities stay while another install may
			// still use them.
			Assert.True(Exists(@"Software\Classes\FrostDrop.File"));
			Assert.True(Exists(@"Software\Classes\Applications\FrostDrop.exe"));
			Assert.True(Exists(@"Software\FrostDrop\Capabilities"));
			// Removes the shared parts and second's txt class whatever exe they name. The log and
			// ini classes, whose commands differ from what Register writes, stay.
			FileAssociations.UnregisterOwnedApplication(root, exts, true);
			Assert.False(Exists(@"Software\Classes\FrostDrop.File.txt"));
			Assert.False(Exists(@"Software\Classes\FrostDrop.File"));
			Assert.False(Exists(@"Software\Classes\Applications\FrostDrop.exe"));
			Assert.False(Exists(@"Software\Microsoft\Windows\CurrentVersion\App Paths\FrostDrop.exe"));
			Assert.False(Exists(@"Software\FrostDrop\Capabilities"));
			Assert.True(Exists(@"Software\Classes\FrostDrop.File.log"));
			Assert.True(Exists(@"Software\Classes\FrostDrop.File.ini"));
		}

		[Fact]
		public void ClearUserHistory_removes_FrostDrop_and_fixes_the_order()
		{
			const string exts = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\";
			const string cache = @"Software\Classes\Local Settings\Software\Microsoft\Windows\Shell\MuiCache";
			// .xyz is only in Explorer's cache, not in the list passed.
			Set(exts + @".xyz\OpenWithList", "a", "notepad.exe");
			Set(exts + @".xyz\OpenWithList", "b", "FrostDrop.exe");
			Set(exts + @".xyz\OpenWithList", "MRUList", "bab");
			// The lower-case name must still match. Emptying md's only entry removes MRUList
			// altogether, as checked below.
			Set(exts + @".md\OpenWithList", "a", "frostdrop.exe");
			Set(exts + @".md\OpenWithList", "MRUList", "a");
			Set(exts + @".md\OpenWithProgids", "FrostDrop.File.md", "");
			Set(exts + @".md\OpenWithProgids", "Other.File", "");
			// MuiCache entries for an exe that no longer exists are removed, while those for
			// first, which exists, are kept.
			string gone = Path.Combine(Path.GetTempPath(), "gone", "FrostDrop.exe");
			Set(cache, gone + ".FriendlyAppName", "FrostDrop");
			Set(cache, gone + ".ApplicationCompany", "FrostDrop");
			Set(cache, first + ".FriendlyAppName", "FrostDrop");
			FileAssociations.ClearUserHistory(root, new[] { "md" }, true);
			// .xyz is cleaned even though only md was passed.
			Assert.Equal("a", Get(exts + @".xyz\OpenWithList", "MRUList"));
			Assert.Null(Get(exts + @".xyz\OpenWithList", "b"));
			Assert.Equal("notepad.exe", Get(exts + @".xyz\OpenWithList", "a"));
			Assert.Null(Get(exts + @".md\OpenWithList", "MRUList"));
			Assert.Null(Get(exts + @".md\OpenWithProgids", "FrostDrop.File.md"));
			Assert.NotNull(Get(exts + @".md\OpenWithProgids", "Other.File"));
			Assert.Null(Get(cache, gone + ".FriendlyAppName"));
			Assert.Null(Get(cache, gone + ".ApplicationCompany"));
			Assert.NotNull(Get(cache, first + ".FriendlyAppName"));
		}

		[Fact]
		public void PreferInstalled_takes_an_installed_copy_only_when_it_exists()
		{
			// The second argument wins only when that file exists; a missing path or null falls
			// back to the first.
			Assert.Equal(second, FileAssociations.PreferInstalled(first, second));
			Assert.Equal(first, FileAssociations.PreferInstalled(first, Path.Combine(Path.GetTempPath(), "missing", "FrostDrop.exe")));
			Assert.Equal(first, FileAssociations.PreferInstalled(first, null));
		}
	}
}
