using System;
using System.IO;
using System.IO.Compression;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// Packs files into a zip archive.
    /// </summary>
    public class GZip
    {
        /// <summary>
        /// Packs the files of a folder that match a pattern.
        /// </summary>
        /// <param name="sourceFolder">Folder of the files</param>
        /// <param name="pattern">File name pattern, for example "*.*"</param>
        /// <param name="option">Whether sub folders are searched too</param>
        /// <param name="destinationFolder">Folder of the archive</param>
        /// <param name="archiveName">File name of the archive</param>
        /// <param name="overwrite">True replaces an archive of that name</param>
        /// <returns>Whether it failed and how many files it packed</returns>
        public CompressResult Compress(string sourceFolder, string pattern, SearchOption option, string destinationFolder, string archiveName, bool overwrite)
        {
            CompressResult result = new CompressResult();
            string archivePath = Path.Combine(destinationFolder, archiveName);
            try
            {
                string[] files = Directory.GetFiles(sourceFolder, pattern, option);
                using (ZipArchive archive = new ZipArchive(new FileStream(archivePath, overwrite ? FileMode.Create : FileMode.CreateNew), ZipArchiveMode.Create))
                {
                    foreach (string file in files)
                    {
                        archive.CreateEntryFromFile(file, file.Substring(sourceFolder.Length).TrimStart('\\', '/'));
                    }
                }
                result.FileCountValue = files.Length;
            }
            catch (Exception)
            {
                result.ErrorValue = true;
            }
            return result;
        }
    }

    /// <summary>
    /// Outcome of GZip.Compress.
    /// </summary>
    public class CompressResult
    {
        /// <summary>
        /// True when the archive could not be made.
        /// </summary>
        public bool ErrorValue { get; set; }

        /// <summary>
        /// Number of files in the archive.
        /// </summary>
        public int FileCountValue { get; set; }
    }
}
