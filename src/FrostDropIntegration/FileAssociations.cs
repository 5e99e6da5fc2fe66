/*
 * Writes, checks and removes the per-user registry entries that link file extensions to a
 * FrostDrop.exe path, all relative to the root key the caller passes. Register first asks
 * IsComplete whether every value already matches. It rewrites the whole set only when one differs,
 * and then records the executable and Version under State. Unregister and
 * UnregisterOwnedApplication delete only entries whose open command names the given executable, so
 * another install's entries survive. Every public path prunes MuiCache names of vanished copies
 * and notifies the shell only when something was actually written or deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace FrostDropIntegration
{
    /// <summary>
    /// Every path below is relative to the RegistryKey argument, so the same code works against
    /// whichever hive the caller opens.
    /// </summary>
    public static class FileAssociations
    {
        /// <summary>
        /// Stored as RegVersion; IsComplete treats any other stored value as incomplete, so
        /// changing this forces the next Register to rewrite every entry.
        /// </summary>
        private const string Version = "6";
        /// <summary>
        /// Generic ProgId; Register removes it from each extension's OpenWithProgids in favour of
        /// the typed ProgId built by TypeProgId, and IsComplete requires it to be absent there.
        /// </summary>
        private const string ProgId = "FrostDrop.File";
        /// <summary>
        /// Holds Path and RegVersion, which record the executable the current registration belongs
        /// to.
        /// </summary>
        private const string State = @"Software\FrostDrop";
        /// <summary>
        /// Ends in a backslash so a ProgId can be appended directly to form a class key path.
        /// </summary>
        private const string Classes = @"Software\Classes\";
        private const string Application = @"Software\Classes\Applications\FrostDrop.exe";
        private const string AppPath = @"Software\Microsoft\Windows\CurrentVersion\App Paths\FrostDrop.exe";
        private const string Registered = @"Software\RegisteredApplications";
        /// <summary>
        /// Display-name values here are named by an executable path plus a suffix;
        /// RemoveMissingMuiCache prunes them.
        /// </summary>
        private const string MuiCache = @"Software\Classes\Local Settings\Software\Microsoft\Windows\Shell\MuiCache";
        [System.Runtime.InteropServices.DllImport("shell32.dll")] private static extern void SHChangeNotify(int eventId, int flags, IntPtr a, IntPtr b);

        /// <summary>
        /// Prefers the installed copy only when a path is given and the file exists; a null, empty
        /// or missing installed path yields the full path of currentExecutable.
        /// </summary>
        public static string PreferInstalled(string currentExecutable, string installedExecutable)
        {
            if (string.IsNullOrEmpty(installedExecutable) || !File.Exists(installedExecutable))
                return Path.GetFullPath(currentExecutable);
            return Path.GetFullPath(installedExecutable);
        }
        /// <summary>
        /// Reads the Path recorded by Register; a missing, empty or non-string value gives null,
        /// and so does a path GetFullPath rejects, so callers see either null or a full path.
        /// </summary>
        public static string RegisteredExecutable(RegistryKey userRoot)
        {
            string value = Get(userRoot, State, "Path") as string;
            try { return string.IsNullOrEmpty(value) ? null : Path.GetFullPath(value); } catch { return null; }
        }

        /// <summary>
        /// Collects every FrostDrop.exe this root's open commands point at, plus the recorded path,
        /// and unregisters each one. The set ignores case, so an install referenced by several keys
        /// is unregistered once.
        /// </summary>
        public static void UnregisterOwnedApplication(RegistryKey root, string[] extensions, bool notifyShell)
        {
            HashSet<string> candidates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string selected = RegisteredExecutable(root);
            if (selected != null) candidates.Add(selected);
            List<string> keys = new List<string>(new[] {
                @"Software\Classes\FrostDrop.File\shell\open\command",
                @"Software\Classes\Applications\FrostDrop.exe\shell\open\command"
            });
            // ValidateExtensions throws on a null, empty or invalid list, so a bad list aborts
            // before anything is deleted.
            foreach (string extension in ValidateExtensions(extensions))
                keys.Add(Classes + TypeProgId(extension) + @"\shell\open\command");
            foreach (string key in keys)
            {
                string command = Get(root, key, "") as string;
                // Takes the text between the first pair of quotes: for "\"C:\A\FrostDrop.exe\"
                // \"%1\"", end is the closing quote's index and path is C:\A\FrostDrop.exe.
                // Unquoted commands and an empty quoted part (end 1) are skipped.
                if (string.IsNullOrEmpty(command) || !command.StartsWith("\"", StringComparison.Ordinal)) continue;
                int end = command.IndexOf('"', 1);
                if (end <= 1) continue;
                string path = command.Substring(1, end - 1);
                // The path must end in FrostDrop.exe and the whole command must equal the standard
                // form for that path; any other command leaves the path out.
                if (string.Equals(Path.GetFileName(path), "FrostDrop.exe", StringComparison.OrdinalIgnoreCase) && CommandTargets(command, path))
                    candidates.Add(path);
            }
            foreach (string candidate in candidates)
                Unregister(root, candidate, extensions, false);
            if (notifyShell && candidates.Count > 0) NotifyShell();
        }
        /// <summary>
        /// Returns true when anything was written or pruned. Throws FileNotFoundException before
        /// touching the registry when the executable is missing, and ArgumentException for bad
        /// extensions.
        /// </summary>
        public static bool Register(RegistryKey userRoot, string executable, string[] extensions, bool notifyShell, bool pruneMissingCache = true)
        {
            executable = Path.GetFullPath(executable);
            if (!File.Exists(executable)) throw new FileNotFoundException("FrostDrop executable is missing.", executable);
            string[] normalized = ValidateExtensions(extensions);
            // Read before the rewrite replaces Path, so pruning below can also target the
            // previously registered location.
            string previousRegistered = Get(userRoot, State, "Path") as string;
            // All-or-nothing: one mismatched value causes the whole set to be rewritten, not just
            // that value.
            bool changed = !IsComplete(userRoot, executable, normalized);
            if (changed)
            {
                // This exact text is what IsComplete and CommandTargets compare against: the
                // quoted executable, then a quoted %1.
                string command = "\"" + executable + "\" \"%1\"";
                string icon = "\"" + executable + "\",0";
                Set(userRoot, @"Software\Classes\FrostDrop.File", "", "FrostDrop");
                Set(userRoot, @"Software\Classes\FrostDrop.File\Application", "ApplicationName", "FrostDrop");
                Set(userRoot, @"Software\Classes\FrostDrop.File\Application", "ApplicationDescription", "Universal File Viewer");
                Set(userRoot, @"Software\Classes\FrostDrop.File\Application", "ApplicationIcon", icon);
                Set(userRoot, @"Software\Classes\FrostDrop.File\DefaultIcon", "", icon);
                Set(userRoot, @"Software\Classes\FrostDrop.File\shell\open\command", "", command);
                Set(userRoot, Application, "FriendlyAppName", "FrostDrop");
                Set(userRoot, @"Software\Classes\Applications\FrostDrop.exe\DefaultIcon", "", icon);
                Set(userRoot, @"Software\Classes\Applications\FrostDrop.exe\shell\open\command", "", command);
                // DeleteValue with false does nothing when the value is absent; removing
                // NoOpenWith matters because IsComplete reports incomplete while it exists.
                using (RegistryKey app = userRoot.CreateSubKey(Application)) app.DeleteValue("NoOpenWith", false);
                using (RegistryKey generic = userRoot.CreateSubKey(@"Software\Classes\FrostDrop.File")) generic.DeleteValue("NoOpenWith", false);
                Set(userRoot, AppPath, "", executable);
                Set(userRoot, AppPath, "Path", Path.GetDirectoryName(executable));
                Set(userRoot, @"Software\FrostDrop\Capabilities", "ApplicationName", "FrostDrop");
                Set(userRoot, @"Software\FrostDrop\Capabilities", "ApplicationDescription", "Minimalist Universal File Viewer");
                Set(userRoot, @"Software\FrostDrop\Capabilities", "ApplicationIcon", icon);
                // Hidden is likewise removed, since IsComplete fails while it is present.
                using (RegistryKey capabilities = userRoot.CreateSubKey(@"Software\FrostDrop\Capabilities")) capabilities.DeleteValue("Hidden", false);
                foreach (string extension in normalized)
                {
                    string progId = TypeProgId(extension);
                    // Only the icon path is written; the icon file's existence is not checked.
                    string typeIcon = DocumentIcon(executable, extension);
                    // For extension "pdf" this creates class FrostDrop.File.pdf described as
                    // "FrostDrop PDF file".
                    Set(userRoot, Classes + progId, "", "FrostDrop " + extension.ToUpperInvariant() + " file");
                    Set(userRoot, Classes + progId + @"\Application", "ApplicationName", "FrostDrop");
                    Set(userRoot, Classes + progId + @"\Application", "ApplicationDescription", "Free File Viewer");
                    Set(userRoot, Classes + progId + @"\Application", "ApplicationIcon", icon);
                    Set(userRoot, Classes + progId + @"\DefaultIcon", "", typeIcon);
                    Set(userRoot, Classes + progId + @"\shell\open\command", "", command);
                    using (RegistryKey type = userRoot.CreateSubKey(Classes + progId)) type.DeleteValue("NoOpenWith", false);
                    Set(userRoot, @"Software\Classes\Applications\FrostDrop.exe\SupportedTypes", "." + extension, "");
                    Set(userRoot, @"Software\FrostDrop\Capabilities\FileAssociations", "." + extension, progId);
                    using (RegistryKey open = userRoot.CreateSubKey(@"Software\Classes\." + extension + @"\OpenWithProgids"))
                    {
                        // An empty value of kind None is written under the typed ProgId, and the
                        // generic ProgId is dropped so each extension lists only its typed one,
                        // which IsComplete checks.
                        open.SetValue(progId, new byte[0], RegistryValueKind.None);
                        open.DeleteValue(ProgId, false);
                    }
                }
                // Written after all other values, so State names this executable only once the
                // full set has been written.
                Set(userRoot, Registered, "FrostDrop", @"Software\FrostDrop\Capabilities");
                Set(userRoot, State, "Path", executable);
                Set(userRoot, State, "RegVersion", Version);
            }
            // Pruning runs even when nothing was rewritten, so stale names of moved copies are
            // cleared on every call unless disabled.
            int prunedRecords = pruneMissingCache
                ? RemoveMissingMuiCache(userRoot, previousRegistered, executable)
                : 0;
            if (notifyShell && (changed || prunedRecords > 0)) NotifyShell();
            return changed || prunedRecords > 0;
        }
        /// <summary>
        /// True only when every value Register writes holds exactly what Register would write, and
        /// Hidden, NoOpenWith and the generic ProgId in OpenWithProgids are absent. Commands and
        /// icons compare ignoring case, names and descriptions ordinally. Extensions are used as
        /// given without ValidateExtensions, so Register passes its normalised list.
        /// </summary>
        public static bool IsComplete(RegistryKey userRoot, string executable, string[] extensions)
        {
            string command = "\"" + executable + "\" \"%1\"";
            string icon = "\"" + executable + "\",0";
            if (!SamePath(Get(userRoot, State, "Path") as string, executable)
                || !string.Equals(Get(userRoot, State, "RegVersion") as string, Version, StringComparison.Ordinal)
                || !string.Equals(Get(userRoot, @"Software\Classes\FrostDrop.File\shell\open\command", "") as string, command, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(Get(userRoot, @"Software\Classes\Applications\FrostDrop.exe\shell\open\command", "") as string, command, StringComparison.OrdinalIgnoreCase)
                || !SamePath(Get(userRoot, AppPath, "") as string, executable)
                || !SamePath(Get(userRoot, AppPath, "Path") as string, Path.GetDirectoryName(executable))
                || !string.Equals(Get(userRoot, @"Software\Classes\FrostDrop.File", "") as string, "FrostDrop", StringComparison.Ordinal)
                || !string.Equals(Get(userRoot, @"Software\Classes\FrostDrop.File\Application", "ApplicationName") as string, "FrostDrop", StringComparison.Ordinal)
                || !string.Equals(Get(userRoot, @"Software\Classes\FrostDrop.File\Application", "ApplicationDescription") as string, "Universal File Viewer", StringComparison.Ordinal)
                || !string.Equals(Get(userRoot, @"Software\Classes\FrostDrop.File\Application", "ApplicationIcon") as string, icon, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(Get(userRoot, @"Software\Classes\FrostDrop.File\DefaultIcon", "") as string, icon, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(Get(userRoot, Application, "FriendlyAppName") as string, "FrostDrop", StringComparison.Ordinal)
                || !string.Equals(Get(userRoot, @"Software\Classes\Applications\FrostDrop.exe\DefaultIcon", "") as string, icon, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(Get(userRoot, @"Software\FrostDrop\Capabilities", "ApplicationName") as string, "FrostDrop", StringComparison.Ordinal)
                || !string.Equals(Get(userRoot, @"Software\FrostDrop\Capabilities", "ApplicationDescription") as string, "Minimalist Universal File Viewer", StringComparison.Ordinal)
                || !string.Equals(Get(userRoot, @"Software\FrostDrop\Capabilities", "ApplicationIcon") as string, icon, StringComparison.OrdinalIgnoreCase)
                || Get(userRoot, @"Software\FrostDrop\Capabilities", "Hidden") != null
                || Get(userRoot, Application, "NoOpenWith") != null
                || Get(userRoot, @"Software\Classes\FrostDrop.File", "NoOpenWith") != null
                || !string.Equals(Get(userRoot, Registered, "FrostDrop") as string, @"Software\FrostDrop\Capabilities", StringComparison.Ordinal))
                return false;
            // Each extension needs its SupportedTypes entry, capability mapping, typed command and
            // icon, and a typed-only OpenWithProgids entry; the first failure returns false.
            foreach (string extension in extensions)
            {
                string progId = TypeProgId(extension);
                if (Get(userRoot, @"Software\Classes\Applications\FrostDrop.exe\SupportedTypes", "." + extension) == null
                    || !string.Equals(Get(userRoot, @"Software\FrostDrop\Capabilities\FileAssociations", "." + extension) as string, progId, StringComparison.Ordinal)
                    || !string.Equals(Get(userRoot, Classes + progId + @"\shell\open\command", "") as string, command, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(Get(userRoot, Classes + progId + @"\DefaultIcon", "") as string, DocumentIcon(executable, extension), StringComparison.OrdinalIgnoreCase)
                    || Get(userRoot, Classes + progId, "NoOpenWith") != null
                    || Get(userRoot, @"Software\Classes\." + extension + @"\OpenWithProgids", progId) == null
                    || Get(userRoot, @"Software\Classes\." + extension + @"\OpenWithProgids", ProgId) != null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes only what names expectedExecutable; ownership of the generic and application
        /// keys is decided by an exact command match before anything is removed.
        /// </summary>
        public static void Unregister(RegistryKey userRoot, string expectedExecutable, string[] extensions, bool notifyShell)
        {
            bool genericCanDelete = CommandTargets(Get(userRoot, @"Software\Classes\FrostDrop.File\shell\open\command", "") as string, expectedExecutable);
            bool appCanDelete = CommandTargets(Get(userRoot, @"Software\Classes\Applications\FrostDrop.exe\shell\open\command", "") as string, expectedExecutable);
            bool typeDeleted = false;
            foreach (string extension in ValidateExtensions(extensions))
            {
                string progId = TypeProgId(extension);
                // A type whose command names another executable is left untouched, including its
                // OpenWithProgids entry.
                if (!CommandTargets(Get(userRoot, Classes + progId + @"\shell\open\command", "") as string, expectedExecutable)) continue;
                using (RegistryKey open = userRoot.OpenSubKey(@"Software\Classes\." + extension + @"\OpenWithProgids", true))
                    if (open != null) open.DeleteValue(progId, false);
                userRoot.DeleteSubKeyTree(Classes + progId, false);
                typeDeleted = true;
            }
            if (genericCanDelete)
            {
                // When the generic class is owned, its ProgId is removed from OpenWithProgids for
                // every listed extension, whether or not that type was owned.
                foreach (string extension in ValidateExtensions(extensions))
                {
                    using (RegistryKey open = userRoot.OpenSubKey(@"Software\Classes\." + extension + @"\OpenWithProgids", true))
                        if (open != null) open.DeleteValue(ProgId, false);
                }
                userRoot.DeleteSubKeyTree(@"Software\Classes\FrostDrop.File", false);
            }
            if (appCanDelete) userRoot.DeleteSubKeyTree(Application, false);
            // App Paths is removed only when its default value resolves to the same full path.
            if (SamePath(Get(userRoot, AppPath, "") as string, expectedExecutable)) userRoot.DeleteSubKeyTree(AppPath, false);
            bool statePointsOwn = SamePath(Get(userRoot, State, "Path") as string, expectedExecutable);
            // Capabilities count as this executable's when State points at it, or when the
            // capability icon matches its icon string, which covers a State path that is missing
            // or names another path.
            bool capabilityIconOwned = statePointsOwn
                || string.Equals(Get(userRoot, @"Software\FrostDrop\Capabilities", "ApplicationIcon") as string,
                    "\"" + expectedExecutable + "\",0", StringComparison.OrdinalIgnoreCase);
            // Capabilities, State values and the RegisteredApplications entry are removed only if
            // some class key was owned; State values are cleared only when they point at this
            // executable.
            if ((genericCanDelete || appCanDelete || typeDeleted) && capabilityIconOwned)
            {
                userRoot.DeleteSubKeyTree(@"Software\FrostDrop\Capabilities", false);
                using (RegistryKey state = userRoot.OpenSubKey(State, true))
                    if (state != null && statePointsOwn) { state.DeleteValue("Path", false); state.DeleteValue("RegVersion", false); }
                using (RegistryKey registered = userRoot.OpenSubKey(Registered, true))
                    if (registered != null && string.Equals(registered.GetValue("FrostDrop") as string, @"Software\FrostDrop\Capabilities", StringComparison.Ordinal))
                        registered.DeleteValue("FrostDrop", false);
            }
            // Both prefixes are this executable, and its cache names are pruned only if the file
            // no longer exists.
            int prunedRecords = RemoveMissingMuiCache(userRoot, expectedExecutable, expectedExecutable);
            if (notifyShell && (genericCanDelete || appCanDelete || typeDeleted || prunedRecords > 0)) NotifyShell();
        }
        /// <summary>
        /// Removes the viewer from Explorer's per-extension open-with history. It covers the given
        /// extensions plus every extension Explorer has cached, so history under types no longer
        /// supported is also cleared.
        /// </summary>
        public static void ClearUserHistory(RegistryKey userRoot, string[] extensions, bool notifyShell)
        {
            int deleted = 0;
            HashSet<string> normalized = new HashSet<string>(ValidateExtensions(extensions), StringComparer.OrdinalIgnoreCase);
            using (RegistryKey cached = userRoot.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts"))
                if (cached != null)
                    foreach (string cachedExtension in cached.GetSubKeyNames())
                        if (cachedExtension.StartsWith(".", StringComparison.Ordinal) && cachedExtension.Length > 1)
                            normalized.Add(cachedExtension.Substring(1));
            foreach (string extension in normalized)
            {
                string root = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\." + extension;
                using (RegistryKey explorer = userRoot.OpenSubKey(root + @"\OpenWithList", true))
                {
                    if (explorer != null)
                    {
                        string order = explorer.GetValue("MRUList") as string;
                        foreach (string name in explorer.GetValueNames())
                        {
                            // Entries match by their value, the executable name, ignoring case;
                            // MRUList itself is skipped.
                            if (name == "MRUList" || !string.Equals(explorer.GetValue(name) as string, "FrostDrop.exe", StringComparison.OrdinalIgnoreCase)) continue;
                            explorer.DeleteValue(name, false);
                            deleted++;
                            // MRUList lists entry names in order, so deleting entry "b" turns
                            // "abc" into "ac"; Replace removes every occurrence.
                            if (order != null) order = order.Replace(name, "");
                        }
                        if (order != null)
                        {
                            // An emptied order deletes MRUList instead of storing an empty string.
                            if (order.Length == 0) explorer.DeleteValue("MRUList", false);
                            else explorer.SetValue("MRUList", order, RegistryValueKind.String);
                        }
                    }
                }
                using (RegistryKey progs = userRoot.OpenSubKey(root + @"\OpenWithProgids", true))
                {
                    if (progs != null)
                    foreach (string progId in new[] { ProgId, TypeProgId(extension) })
                        if (progs.GetValue(progId) != null)
                        {
                            progs.DeleteValue(progId, false);
                            deleted++;
                        }
                }
            }
            // No path is passed, so only cache entries whose FriendlyAppName is FrostDrop become
            // candidates.
            deleted += RemoveMissingMuiCache(userRoot, null, "");
            if (notifyShell && deleted > 0) NotifyShell();
        }

        /// <summary>
        /// Deletes FriendlyAppName and ApplicationCompany cache values for FrostDrop.exe paths that
        /// no longer exist, and returns the count. Candidates are previous, executable and any path
        /// whose cached FriendlyAppName is FrostDrop.
        /// </summary>
        private static int RemoveMissingMuiCache(RegistryKey userRoot, string previous, string executable)
        {
            using (RegistryKey cache = userRoot.OpenSubKey(MuiCache, true))
            {
                if (cache == null) return 0;
                // Names are read once, so deletions below do not disturb the enumeration.
                string[] values = cache.GetValueNames();
                HashSet<string> prefixes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (!string.IsNullOrEmpty(previous)) prefixes.Add(previous);
                prefixes.Add(executable);
                foreach (string name in values)
                    if (name.EndsWith(".FriendlyAppName", StringComparison.OrdinalIgnoreCase)
                        && string.Equals(cache.GetValue(name) as string, "FrostDrop", StringComparison.OrdinalIgnoreCase))
                        prefixes.Add(name.Substring(0, name.Length - ".FriendlyAppName".Length));
                int deleted = 0;
                foreach (string name in values)
                {
                    string remove = name.EndsWith(".FriendlyAppName", StringComparison.OrdinalIgnoreCase) ? ".FriendlyAppName"
                        : name.EndsWith(".ApplicationCompany", StringComparison.OrdinalIgnoreCase) ? ".ApplicationCompany" : null;
                    if (remove == null) continue;
                    // For "C:\Old\FrostDrop.exe.FriendlyAppName" the prefix is
                    // C:\Old\FrostDrop.exe.
                    string prefix = name.Substring(0, name.Length - remove.Length);
                    // A value is deleted only when its path is a candidate, ends in FrostDrop.exe
                    // and is missing on disk, so an existing install is never pruned.
                    if (prefixes.Contains(prefix)
                        && string.Equals(Path.GetFileName(prefix), "FrostDrop.exe", StringComparison.OrdinalIgnoreCase)
                        && !File.Exists(prefix)) { cache.DeleteValue(name, false); deleted++; }
                }
                return deleted;
            }
        }

        /// <summary>
        /// Lower-cases the extension, so "PDF" and "pdf" both give FrostDrop.File.pdf.
        /// </summary>
        public static string TypeProgId(string extension) { return "FrostDrop.File." + extension.ToLowerInvariant(); }
        /// <summary>
        /// For C:\App\FrostDrop.exe and "pdf" this yields "C:\App\icons\filetypes\doc-pdf.ico",0
        /// including the quotes.
        /// </summary>
        private static string DocumentIcon(string executable, string extension) { return "\"" + Path.Combine(Path.GetDirectoryName(executable), "icons\\filetypes", "doc-" + extension.ToLowerInvariant() + ".ico") + "\",0"; }

        /// <summary>
        /// Throws for a null or empty list, or for any element that is empty or holds anything but
        /// ASCII letters, digits or hyphens, so a leading dot is rejected. It lower-cases, drops
        /// duplicates and sorts ordinally, so {"TXT","txt","md"} becomes {"md","txt"}.
        /// </summary>
        private static string[] ValidateExtensions(string[] extensions)
        {
            if (extensions == null || extensions.Length == 0) throw new ArgumentException("Supported extensions are required.");
            HashSet<string> normalized = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string raw in extensions)
            {
                if (string.IsNullOrEmpty(raw)) throw new ArgumentException("Invalid file extension.");
                foreach (char c in raw) if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-')) throw new ArgumentException("Invalid file extension.");
                normalized.Add(raw.ToLowerInvariant());
            }
            string[] result = new string[normalized.Count];
            normalized.CopyTo(result); Array.Sort(result, StringComparer.Ordinal); return result;
        }
        /// <summary>
        /// Requires the whole command to equal the standard form, ignoring case; extra arguments or
        /// other quoting do not match.
        /// </summary>
        private static bool CommandTargets(string command, string executable) { return !string.IsNullOrEmpty(command) && string.Equals(command, "\"" + executable + "\" \"%1\"", StringComparison.OrdinalIgnoreCase); }
        /// <summary>
        /// Compares full paths ignoring case; an empty left side or a path GetFullPath rejects
        /// gives false.
        /// </summary>
        private static bool SamePath(string left, string right)
        {
            try { return !string.IsNullOrEmpty(left) && string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase); }
            catch { return false; }
        }
        /// <summary>
        /// Returns null when either the key or the value is missing; the opened key is always
        /// disposed.
        /// </summary>
        private static object Get(RegistryKey root, string path, string name) { using (RegistryKey key = root.OpenSubKey(path)) return key == null ? null : key.GetValue(name); }
        /// <summary>
        /// CreateSubKey creates any missing parent keys, and values are always stored as strings.
        /// </summary>
        private static void Set(RegistryKey root, string path, string name, string value) { using (RegistryKey key = root.CreateSubKey(path)) key.SetValue(name, value, RegistryValueKind.String); }
        private static void NotifyShell() { SHChangeNotify(0x08000000, 0x1000, IntPtr.Zero, IntPtr.Zero); }
    }
}
