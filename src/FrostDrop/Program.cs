/*
 * FrostDrop.exe's start: registers the viewer's file types, prints the converters available and,
 * given a file, prepares it for the browser view (images as PNGs, documents as PDFs, in the
 * FrostDrop folder under the user's temp folder) and prints the path to show.
 */
using System;
using System.IO;

namespace FrostDrop
{
	static class Program
	{
		static int Main(string[] args)
		{
			// A failed registration is reported and the file is still shown.
			try { Associations.Register(); }
			catch (Exception e) { Console.Error.WriteLine("Registering file types failed: " + e.Message); }
			Console.WriteLine("Converters: " + OfficeConverter.Describe());
			if (args.Length == 0) return 0;
			string path = Path.GetFullPath(args[0]);
			string ext = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
			string cacheDir = Path.Combine(Path.GetTempPath(), "FrostDrop");
			Directory.CreateDirectory(cacheDir);
			try
			{
				string kind = OfficeConverter.KindFor(ext);
				string show = ImageConverter.Handles(ext) ? ImageConverter.ToPng(path, cacheDir)
					: kind != null ? OfficeConverter.ToPdf(path, cacheDir) : path;
				if (show == null) { Console.WriteLine("No converter could prepare " + path); return 1; }
				Console.WriteLine(kind == null ? show : kind + ": " + show);
				return 0;
			}
			catch (Exception e) { Console.Error.WriteLine("Preparing " + path + " failed: " + e.Message); return 2; }
		}
	}
}
