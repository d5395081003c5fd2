// Stands in for the ZipStorer library, a single-file zip library that no registry here serves. It holds only
// the members that UpdateManager calls and hands the work to the framework's ZipArchive.
using System.Collections.Generic;
using System.Linq;

namespace System.IO.Compression
{
    public class ZipStorer
    {
        private ZipArchive _archive;

        /// <summary>
        /// Open a zip file for reading.
        /// </summary>
        public static ZipStorer Open(string filename, FileAccess access)
        {
            return new ZipStorer { _archive = new ZipArchive(new FileStream(filename, FileMode.Open, access), ZipArchiveMode.Read) };
        }

        /// <summary>
        /// List the entries, each with its name as stored in the zip.
        /// </summary>
        public List<ZipFileEntry> ReadCentralDir()
        {
            return _archive.Entries.Select(entry => new ZipFileEntry { FilenameInZip = entry.FullName, Entry = entry }).ToList();
        }

        /// <summary>
        /// Write the entry to the given path, creating its folder and overwriting a file that is there. An entry
        /// that is a folder only creates the folder.
        /// </summary>
        public void ExtractFile(ZipFileEntry zipFileEntry, string filename)
        {
            if (zipFileEntry.FilenameInZip.EndsWith("/"))
            {
                Directory.CreateDirectory(filename);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            using (var input = zipFileEntry.Entry.Open())
            using (var output = File.Create(filename))
            {
                input.CopyTo(output);
            }
        }

        public void Close()
        {
            _archive.Dispose();
        }

        public class ZipFileEntry
        {
            public string FilenameInZip { get; set; }

            internal ZipArchiveEntry Entry { get; set; }
        }
    }
}
