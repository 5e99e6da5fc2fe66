/*
 * Stand-in for WPF's PresentationCore.dll, which Mono lacks. It holds only what
 * ImageConverter.ToPng calls, and every call throws NotSupportedException, so that ToPng falls
 * back to System.Drawing. It is loaded at run time through MONO_PATH and never referenced by the
 * product's build.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None = 0 }
    public enum BitmapCacheOption { OnLoad = 1 }

    public class BitmapSource { }

    public class BitmapFrame : BitmapSource {
        public static BitmapFrame Create(BitmapSource source) { throw new NotSupportedException("WPF is not available."); }
    }

    public class BitmapDecoder {
        public static BitmapDecoder Create(Uri bitmapUri, BitmapCreateOptions createOptions, BitmapCacheOption cacheOption) { throw new NotSupportedException("WPF is not available."); }
        public virtual ReadOnlyCollection<BitmapFrame> Frames { get { throw new NotSupportedException("WPF is not available."); } }
    }

    public class BitmapEncoder {
        public virtual IList<BitmapFrame> Frames { get { throw new NotSupportedException("WPF is not available."); } }
        public virtual void Save(Stream stream) { throw new NotSupportedException("WPF is not available."); }
    }

    public class PngBitmapEncoder : BitmapEncoder {
        public PngBitmapEncoder() { throw new NotSupportedException("WPF is not available."); }
    }
}
