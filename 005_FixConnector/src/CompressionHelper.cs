using System.IO;
using System.IO.Compression;

namespace OBVENO.Common.Compression
{
    /// <summary>
    /// Unpacks an archive held in memory (the stunnel kit) into a directory.
    /// </summary>
    internal static class CompressionHelper
    {
        public static void DecompressToDirectory(byte[] data, string directory)
        {
            using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                foreach (var entry in zip.Entries)
                {
                    var path = Path.Combine(directory, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    if (entry.Name.Length == 0)
                        continue;
                    using (var source = entry.Open())
                    using (var target = File.Create(path))
                        source.CopyTo(target);
                }
        }
    }
}
