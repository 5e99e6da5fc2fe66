/*
 * Picks a converter for a document by its extension and renders it to a PDF in a cache folder,
 * returning that path or null. Whether Word, PowerPoint and LibreOffice are present is checked on
 * first use and kept in static fields for the rest of the process, so Describe, KindFor and ToPdf
 * all see the same answer. ToPdf tries the matching COM server first, then a headless soffice run.
 * It names its output from a hash of the source's path, size and write time, so a cached PDF is
 * reused until the file changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace FrostDrop {
    // Converts "real" document formats into PDFs so the browser can show their
    // pages - Word and PowerPoint convert through their COM servers when Office
    // is installed, with a headless LibreOffice as the fallback. Everything else
    // degrades gracefully: no converter means null, never a crash.
    static class OfficeConverter {
        /// <summary>
        /// Extensions are matched lowercase and without a dot, as ToPdf passes them; KindFor checks
        /// the slide list, but ToPdf sends every extension not in the Word list down the PowerPoint
        /// path.
        /// </summary>
        static readonly string[] wordExts = { "doc","docx","docm","dot","dotx","dotm","rtf","odt","ott","fodt","wpd","wps" };
        static readonly string[] slideExts = { "ppt","pptx","pptm","pps","ppsx","ppsm","pot","potx","potm","odp","otp","fodp" };

        /// <summary>
        /// Null until checked; the nullable lets a false result be cached too, so the registry is
        /// read at most once per process for each server.
        /// </summary>
        static bool? hasWord, hasPpt;
        static string soffice;
        /// <summary>
        /// A separate flag is needed because soffice stays null when LibreOffice is absent, and
        /// null alone could not tell not found from not yet looked.
        /// </summary>
        static bool sofficeChecked;
        // Registered Office is a LocalServer: ProgId -> CLSID -> LocalServer32
        // hands us the server path, and the exe must really be there.
        static bool ComServerExists(string progId) {
            // Any registry or parsing error counts as the server not being installed.
            try {
                using (RegistryKey pid = Registry.ClassesRoot.OpenSubKey(progId + @"\CLSID")) {
                    if (pid == null) return false;
                    string clsid = pid.GetValue("") as string;
                    using (RegistryKey srv = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid + @"\LocalServer32")) {
                        if (srv == null) return false;
                        string cmd = ((srv.GetValue("") as string) ?? "").Trim();
                        string path;
                        // A quoted command such as "C:\App\X.EXE" /Automation yields the text
                        // between the quotes; an unquoted C:\App\X.EXE /Automation is cut just
                        // after .EXE, and a command without .EXE is taken whole.
                        if (cmd.StartsWith("\"")) path = cmd.Substring(1, cmd.IndexOf('"', 1) - 1);
                        else { int x = cmd.IndexOf(".EXE", StringComparison.OrdinalIgnoreCase); path = x > 0 ? cmd.Substring(0, x + 4) : cmd; }
                        return File.Exists(path);
                    }
                }
            } catch { return false; }
        }
        // LibreOffice from either Program Files folder - looked up once
        static string Soffice() {
            if (sofficeChecked) return soffice;
            foreach (string p in new string[] {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"LibreOffice\program\soffice.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"LibreOffice\program\soffice.exe") }) {
                if (File.Exists(p)) { soffice = p; break; }
            }
            // Set only once soffice holds its answer, so a parallel caller never sees the flag early.
            sofficeChecked = true;
            return soffice;
        }
        static bool HasWord() { if (!hasWord.HasValue) hasWord = ComServerExists("Word.Application"); return hasWord.Value; }
        static bool HasPpt() { if (!hasPpt.HasValue) hasPpt = ComServerExists("PowerPoint.Application"); return hasPpt.Value; }
        // What's available to convert with
        public static string Describe() {
            List<string> kinds = new List<string>();
            if (HasWord()) kinds.Add("word");
            if (HasPpt()) kinds.Add("powerpoint");
            if (Soffice() != null) kinds.Add("libreoffice");
            // Joined with commas, e.g. "word,libreoffice"; an empty string when nothing is
            // available.
            return string.Join(",", kinds.ToArray());
        }
        public static string KindFor(string ext) {
            // A kind is returned only when some converter can handle it, so a Word-list extension
            // with neither Word nor LibreOffice yields null.
            if (Array.IndexOf(wordExts, ext) >= 0 && (HasWord() || Soffice() != null)) return "pages";
            if (Array.IndexOf(slideExts, ext) >= 0 && (HasPpt() || Soffice() != null)) return "slides";
            return null;
        }
        // Deterministic file name in the cache - same file, same path until it
        // changes
        static string CacheName(string path, string cacheDir) {
            FileInfo fi = new FileInfo(path);
            // Lowercasing lets paths that differ only in case share an entry; a new size or write
            // time gives a new name, and the old PDF stays in the cache.
            string key = fi.FullName.ToLowerInvariant() + "|" + fi.Length + "|" + fi.LastWriteTimeUtc.Ticks;
            using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create()) {
                byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                // The 40-digit hex SHA-1 is trimmed to its first 24 digits for the file name.
                return Path.Combine(cacheDir, BitConverter.ToString(hash).Replace("-", "").Substring(0, 24) + ".pdf");
            }
        }

        // Render to a PDF in the cache, cached until the source changes.
        // Returns the PDF path, or null if no converter could do it.
        public static string ToPdf(string path, string cacheDir) {
            string ext = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            string outPdf = CacheName(path, cacheDir);
            // A zero-length file is not taken as a hit, so a run that left an empty PDF is redone.
            if (File.Exists(outPdf) && new FileInfo(outPdf).Length > 0) return outPdf;
            bool isWord = Array.IndexOf(wordExts, ext) >= 0;
            // COM first, LibreOffice only if Office couldn't do it
            try {
                // If Word or PowerPoint throws, or returns without writing the PDF, control drops
                // through to LibreOffice.
                if (isWord && HasWord()) { WordToPdf(path, outPdf); if (File.Exists(outPdf)) return outPdf; }
                if (!isWord && HasPpt()) { PptToPdf(path, outPdf); if (File.Exists(outPdf)) return outPdf; }
            } catch { /* fall through */ }
            if (Soffice() != null) {
                // isolate each conversion in its own temp out-dir - LibreOffice
                // names the PDF after the input, and parallel runs would collide
                string dir = Path.Combine(cacheDir, "lo_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                try {
                    ProcessStartInfo ps = new ProcessStartInfo(Soffice(), "--headless --norestore --nolockcheck --convert-to pdf --outdir \"" + dir + "\" \"" + path + "\"");
                    ps.CreateNoWindow = true; ps.UseShellExecute = false;
                    // Waits at most 180000 ms, three minutes, then kills a run still going, waits for it
                    // to let go of its files and looks for output regardless.
                    using (Process pr = Process.Start(ps)) if (!pr.WaitForExit(180000)) { pr.Kill(); pr.WaitForExit(); }
                    string[] made = Directory.GetFiles(dir, "*.pdf");
                    // Only the first PDF found is copied, replacing any existing cache file; the
                    // finally removes the temp folder whether or not this succeeded.
                    if (made.Length > 0) { File.Copy(made[0], outPdf, true); return outPdf; }
                } finally { try { Directory.Delete(dir, true); } catch { } }
            }
            return null;
        }

        static void WordToPdf(string path, string outPdf) {
            dynamic word = Activator.CreateInstance(System.Type.GetTypeFromProgID("Word.Application"));
            try {
                word.Visible = false;
                word.DisplayAlerts = 0;
                dynamic doc = word.Documents.Open(path, false, true, false);
                // Closing in finally keeps the document from staying open in Word when the export
                // throws; each cleanup call below is wrapped so its own failure cannot hide the
                // export's exception.
                try { doc.ExportAsFixedFormat(outPdf, 17); } finally { doc.Close(0); }
            } finally { try { word.Quit(0); } catch { } try { System.Runtime.InteropServices.Marshal.FinalReleaseComObject(word); } catch { } }
        }
        static void PptToPdf(string path, string outPdf) {
            dynamic ppt = Activator.CreateInstance(System.Type.GetTypeFromProgID("PowerPoint.Application"));
            try {
                dynamic pres = ppt.Presentations.Open(path, -1, 0, 0);
                // Same pattern as WordToPdf: the presentation is closed, PowerPoint quit and the
                // COM object released even when saving fails.
                try { pres.SaveAs(outPdf, 32); } finally { pres.Close(); }
            } finally { try { ppt.Quit(); } catch { } try { System.Runtime.InteropServices.Marshal.FinalReleaseComObject(ppt); } catch { } }
        }
    }
}
