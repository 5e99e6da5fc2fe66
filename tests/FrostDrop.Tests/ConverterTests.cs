/*
 * Checks that the image and office converters write their output into a given folder and reuse it
 * as a cache. Each test instance gets its own GUID-named folder under the temp folder, and that
 * folder is never deleted. The TIFF test draws a known picture and checks pixels in the PNG. It
 * then shows that a cached file is returned untouched until the source's write time moves. The RTF
 * test checks the kind names, then shows that a non-empty PDF is reused but an empty one is
 * rebuilt.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace FrostDrop.Tests
{
	public class ConverterTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets a fresh, empty folder.
		/// </summary>
		readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

		[Fact]
		public void Tiff_becomes_a_cached_png_of_the_same_picture()
		{
			string tiff = Path.Combine(dir, "picture.tiff");
			using (Bitmap bitmap = new Bitmap(8, 6))
			{
				// The 8×6 picture is red with a blue 4×3 block at the top left, so pixel (1,1) is
				// blue and pixel (6,5) is red.
				using (Graphics g = Graphics.FromImage(bitmap)) { g.Clear(Color.Red); g.FillRectangle(Brushes.Blue, 0, 0, 4, 3); }
				bitmap.Save(tiff, ImageFormat.Tiff);
			}
			Assert.True(ImageConverter.Handles("tiff"));
			string png = ImageConverter.ToPng(tiff, dir);
			using (Bitmap result = new Bitmap(png))
			{
				Assert.Equal(Color.Blue.ToArgb(), result.GetPixel(1, 1).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), result.GetPixel(6, 5).ToArgb());
			}
			// A cached PNG is returned as it is.
			File.WriteAllText(png, "cached");
			Assert.Equal(png, ImageConverter.ToPng(tiff, dir));
			Assert.Equal("cached", File.ReadAllText(png));
			// Moving the source's write time forward gives a different PNG path, so the cache name
			// depends on that time and not only on the source path.
			File.SetLastWriteTimeUtc(tiff, DateTime.UtcNow.AddMinutes(1));
			Assert.NotEqual(png, ImageConverter.ToPng(tiff, dir));
		}

		[Fact]
		public void Rtf_becomes_a_cached_pdf_of_pages()
		{
			// The rest of this test converts a real file, so it needs the converter that Describe
			// reports.
			Assert.Contains("libreoffice", OfficeConverter.Describe());
			Assert.Equal("pages", OfficeConverter.KindFor("rtf"));
			Assert.Equal("slides", OfficeConverter.KindFor("pptx"));
			Assert.Null(OfficeConverter.KindFor("txt"));
			string rtf = Path.Combine(dir, "letter.rtf");
			File.WriteAllText(rtf, @"{\rtf1\ansi{\fonttbl\f0 Arial;}\f0 Hello from FrostDrop.\par}");
			string pdf = OfficeConverter.ToPdf(rtf, dir);
			Assert.StartsWith("%PDF", File.ReadAllText(pdf));
			File.WriteAllText(pdf, "cached");
			Assert.Equal(pdf, OfficeConverter.ToPdf(rtf, dir));
			Assert.Equal("cached", File.ReadAllText(pdf));
			// An empty PDF left by a failed run is not a cache hit.
			File.WriteAllText(pdf, "");
			Assert.Equal(pdf, OfficeConverter.ToPdf(rtf, dir));
			Assert.StartsWith("%PDF", File.ReadAllText(pdf));
			// No subfolders remain in the output folder after the conversions.
			Assert.Empty(Directory.GetDirectories(dir));
		}
	}
}
