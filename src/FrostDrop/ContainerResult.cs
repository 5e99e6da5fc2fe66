/*
 * Holds the outcome of opening a container: its file path, name, a token, and a string-keyed
 * snapshot dictionary.
 */
using System.Collections.Generic;
using System.IO.Compression;
using SharpCompress.Archives;
using SharpCompress.Archives.Rar;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace FrostDrop
{
    internal sealed class ContainerResult
    {
        public Dictionary<string, object> Snapshot;
        public string FilePath;
        public string Name;
        public string Token;
    }
}
