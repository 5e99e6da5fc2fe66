/*
 * Converts an image the browser can't show into a PNG in the cache folder by decoding its first
 * frame with WPF, falling back to System.Drawing. A PNG already cached for the same path, size and
 * write time is returned as is.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FrostDrop {
    // WPF decodes far more than the browser can: TIFF, HEIC via the HEIF codec,
    // and the camera RAW formats through the WIC RAW codec. Decoding RAW can
    // mean rendering someone's full-sized photo, so the result is cached as a
    // PNG and handed the browser from there.
    static class ImageConverter {
        static readonly string[] exts = "tif,tiff,heic,heif,jxr,wdp,hdp,dng,cr2,cr3,nef,nrw,arw,srf,sr2,orf,rw2,raf,pef,erf,kdc,dcr,mrw,3fr,fff,iiq,x3f,raw,dds,tga,emf,wmf".Split(',');
        public static bool Handles(string ext) { return Array.IndexOf(exts, ext) >= 0; }

        public static string ToPng(string path, string cacheDir) {
            FileInfo fi = new FileInfo(path);
            // Path, length and ticks are joined into one string without separators, and the
            // absolute value of its hash gives a non-negative decimal file name.
            string key = Math.Abs((fi.FullName + fi.Length + fi.LastWriteTimeUtc.Ticks).GetHashCode()).ToString() + ".png";
            string png = Path.Combine(cacheDir, key);
            if (File.Exists(png)) return png;
            // Any WPF failure goes to the catch, where System.Drawing tries; an exception there
            // removes the PNG either of them may have left half-written and reaches the caller.
            try {
                // first frame of whatever the host can decode - enough for a
                // viewer preview
                BitmapDecoder dec = BitmapDecoder.Create(new Uri(path), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                PngBitmapEncoder enc = new PngBitmapEncoder();
                // Only the first frame is kept, so a multi-page TIFF previews just its first page.
                enc.Frames.Add(BitmapFrame.Create(dec.Frames[0]));
                using (FileStream s = File.Create(png)) enc.Save(s);
                return png;
            } catch {
                // last resort: let System.Drawing try
                try {
                    using (System.Drawing.Image img = System.Drawing.Image.FromFile(path))
                        img.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                } catch { File.Delete(png); throw; }
                return png;
            }
        }
    }
}
