using System;
using System.IO;

namespace MiteVel.Utilities.VCUtilities.FileSecurity
{
    /// <summary>
    /// Gives a plain temporary copy of a file the product keeps encrypted (KeyUtilities.Aes).
    /// </summary>
    public class FileSecurityManager
    {
        /// <summary>
        /// Decrypts a file into a temporary copy with the same extension.
        /// </summary>
        /// <param name="encryptedPath">Encrypted file</param>
        /// <returns>Path of the copy, or an empty string when it cannot be decrypted</returns>
        public string GetDecryptFilePath(string encryptedPath)
        {
            string decryptedPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(encryptedPath));
            try
            {
                MemoryStream plain = new MemoryStream();
                if (!KeyUtilities.Aes.DecryptFile(encryptedPath, ref plain))
                {
                    return string.Empty;
                }
                File.WriteAllBytes(decryptedPath, plain.ToArray());
                return decryptedPath;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Deletes a copy made by GetDecryptFilePath.
        /// </summary>
        public void DeleteDecryptFile(string decryptedPath)
        {
            if (!string.IsNullOrEmpty(decryptedPath) && File.Exists(decryptedPath))
            {
                File.Delete(decryptedPath);
            }
        }
    }
}
