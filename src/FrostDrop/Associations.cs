/*
 * Holds the extensions the viewer claims and writes the per-user registration for them. Register
 * looks for an installed copy and lets PreferInstalled choose between that copy's executable and
 * the running one. If the copy sits in the machine-wide directory and HKLM already covers every
 * extension for that target, nothing is written. Otherwise the associations are written under
 * HKCU.
 */
using System;
using FrostDropIntegration;
using Microsoft.Win32;

namespace FrostDrop
{
	static class Associations
	{
		/// <summary>
		/// Entries are lower case with no leading dot, grouped by kind: documents, text and code,
		/// images, video, audio, 3D, fonts and archives. The same array is passed both to the
		/// completeness check and to the write, so adding an entry here changes both.
		/// </summary>
		public static readonly string[] Exts = new[] {
			"pdf", "doc","docx","docm","dot","dotx","dotm","rtf","odt","ott","fodt","pages","wpd","wps","epub","fb2","mobi","djvu","xps","oxps",
			"ppt","pptx","pptm","pps","ppsx","ppsm","pot","potx","potm","odp","otp","fodp","key",
			"xls","xlsx","xlsm","xlsb","xlt","xltx","xltm","ods","ots","fods","csv","tsv","tab","numbers","dif","slk","sylk","prn","dbf",
			"txt","log","nfo","diz","md","markdown","rst","adoc","org","tex","bib","json","jsonc","json5","xml","xsd","xsl","xslt","yaml","yml","toml","ini","cfg","conf","config","env","properties","reg",
			"srt","vtt","ass","ssa","sub","lrc","m3u","m3u8","pls","cue","ics","vcf",
			"js","mjs","cjs","ts","tsx","jsx","py","pyw","cs","csx","cpp","cc","cxx","c","h","hpp","hxx","java","kt","kts","scala","groovy","gradle","go","rs","php","rb","swift","m","mm","dart","lua","r","jl","pl","pm","sql","sh","bash","zsh","fish","ps1","psm1","psd1","bat","cmd","vb","fs","fsx","html","htm","xhtml","css","scss","sass","less","vue","svelte","astro","zig","nim","ex","exs","erl","hrl","clj","cljs","hs","elm","ml","mli","pas","dpr","asm","s","vhd","vhdl","sv","v","glsl","vert","frag","hlsl","shader","wgsl","proto","graphql","gql","dockerfile","cmake",
			"png","apng","jpg","jpeg","jfif","pjpeg","pjp","webp","gif","bmp","dib","ico","cur","svg","svgz","avif","tif","tiff","heic","heif","jxr","wdp","hdp","dng","cr2","cr3","nef","nrw","arw","srf","sr2","orf","rw2","raf","pef","erf","kdc","dcr","mrw","3fr","fff","iiq","x3f","raw","dds","tga","icb","vda","vst","pbm","pgm","ppm","pnm","pam","hdr","exr","psd","psb","pcx","xcf","jp2","j2k","jpx","emf","wmf",
			"mp4","m4v","mkv","webm","mov","qt","avi","wmv","asf","flv","f4v","f4p","f4a","f4b","mpg","mpeg","mpe","mpv","m1v","m2v","mp2v","ts","mts","m2ts","m2t","tod","trp","vob","evo","ifo","ogv","ogm","3gp","3gpp","3g2","3gp2","rm","rmvb","divx","xvid","dv","mxf","gxf","bik","smk","roq","nsv","amv","gifv","mng","svi","viv","wtv","dvr-ms","hevc","h264","264","265","av1","vp8","vp9","y4m",
			"mp3","wav","wave","flac","ogg","oga","opus","m4a","aac","wma","aiff","aif","aifc","alac","ape","amr","awb","ac3","eac3","dts","mp2","mp1","mpa","mka","weba","caf","au","snd","gsm","voc","tta","wv","spx","ra","rmj","mid","midi","rmi","kar","dsf","dff","pcm","m4b","m4p","m4r","3ga","aa","aax","cda","mpc","rf64","vox","8svx","mod","xm","it","s3m","stl","obj","ply","glb","gltf","fbx","3ds","dae","3mf","amf","off","wrl","vrml","vtk","pcd","xyz","pts","asc","gcode","nc","step","stp","iges","igs","ttf","otf","woff","woff2","eot",
			"zip","cbz","jar","war","ear","apk","ipa","xpi","vsix","nupkg","whl","rar","7z","tar","gz","gzip","bz2","bzip2","xz","tgz","tbz","tbz2","txz","cbr","cb7","cbt",
		};

		public static void Register()
		{
			string installed = Installation.FindInstalledDirectory();
			// The executable name is fixed. When no install is found this stays null, so
			// PreferInstalled receives null alongside the running path.
			string installedExe = installed == null ? null : System.IO.Path.Combine(installed, "FrostDrop.exe");
			string target = FileAssociations.PreferInstalled(System.Windows.Forms.Application.ExecutablePath, installedExe);
			// Windows paths are case-insensitive, so an install found as "C:\Program Files\X"
			// still matches a MachineDirectory of "c:\program files\x". A missing install is never
			// treated as managed.
			bool managed = installed != null && string.Equals(installed, Installation.MachineDirectory, StringComparison.OrdinalIgnoreCase);
			// The early return needs both conditions. A per-user install, or a machine-wide one
			// missing any extension for this target, falls through to the write.
			if (managed && FileAssociations.IsComplete(Registry.LocalMachine, target, Exts)) return;
			// Writes under the current user's hive, so it needs no administrator rights.
			FileAssociations.Register(Registry.CurrentUser, target, Exts, true, true);
		}
	}
}
