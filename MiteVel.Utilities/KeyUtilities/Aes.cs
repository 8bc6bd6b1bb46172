using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// Encrypts and decrypts the product's data files (features.xml, reports, messages, upload
    /// packages) with AES-256 in CBC mode. An encrypted file is a random 16-byte IV followed by
    /// the cipher text, so it never parses as XML.
    /// </summary>
    public static class Aes
    {
        /// <summary>
        /// The product's own file key.
        /// </summary>
        private static readonly byte[] FileKey =
        {
            0xC5, 0xDE, 0x90, 0x19, 0x8E, 0x44, 0xFB, 0x90, 0xA6, 0x1A, 0xCF, 0x54, 0xDA, 0x17, 0x95, 0x9D,
            0x06, 0x84, 0xD4, 0xE5, 0x1F, 0xE9, 0xC5, 0xB8, 0x6C, 0x84, 0x47, 0x15, 0xC8, 0x62, 0x2D, 0x8B
        };

        private const int IvLength = 16;

        /// <summary>
        /// Decrypts a file into a stream positioned at its start.
        /// </summary>
        /// <param name="path">Encrypted file</param>
        /// <param name="output">Receives the plain bytes</param>
        /// <returns>True on success; false when the file is not one this key encrypted</returns>
        public static bool DecryptFile(string path, ref MemoryStream output)
        {
            byte[] plain = Decrypt(File.ReadAllBytes(path));
            if (plain == null)
            {
                return false;
            }
            output = new MemoryStream(plain);
            return true;
        }

        /// <summary>
        /// Decrypts a file into a string, read as UTF-8.
        /// </summary>
        public static bool DecryptFileToString(string path, ref string output)
        {
            return DecryptFileToString(path, ref output, Encoding.UTF8);
        }

        /// <summary>
        /// Decrypts a file into a string, read with the given encoding.
        /// </summary>
        public static bool DecryptFileToString(string path, ref string output, Encoding encoding)
        {
            byte[] plain = Decrypt(File.ReadAllBytes(path));
            if (plain == null)
            {
                return false;
            }
            using (StreamReader reader = new StreamReader(new MemoryStream(plain), encoding))
            {
                output = reader.ReadToEnd();
            }
            return true;
        }

        /// <summary>
        /// Encrypts the bytes of a file into another one (or into itself).
        /// </summary>
        /// <param name="source">Plain file</param>
        /// <param name="destination">Encrypted file; may be the source</param>
        public static bool EncryptFile(string source, string destination)
        {
            File.WriteAllBytes(destination, Encrypt(File.ReadAllBytes(source)));
            return true;
        }

        /// <summary>
        /// Encrypts the text of a file, read and written with the given encoding.
        /// </summary>
        public static bool EncryptFile(string source, string destination, Encoding encoding)
        {
            File.WriteAllBytes(destination, Encrypt(encoding.GetBytes(File.ReadAllText(source, encoding))));
            return true;
        }

        /// <summary>
        /// Creates an encryptor for text whose chars are bytes (0-255); it returns base64 text.
        /// </summary>
        public static AesEncryption CreateAESEncryptionObject()
        {
            return new AesEncryption();
        }

        internal static byte[] Encrypt(byte[] plain)
        {
            using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = FileKey;
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] result = new byte[IvLength + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, IvLength);
                    Buffer.BlockCopy(cipher, 0, result, IvLength, cipher.Length);
                    return result;
                }
            }
        }

        /// <summary>
        /// The plain bytes, or null when the data is not one this key encrypted.
        /// </summary>
        private static byte[] Decrypt(byte[] data)
        {
            // Cipher text comes in whole blocks; anything else is not a file this key encrypted.
            if (data.Length <= IvLength || (data.Length - IvLength) % IvLength != 0)
            {
                return null;
            }
            using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
            {
                byte[] iv = new byte[IvLength];
                Buffer.BlockCopy(data, 0, iv, 0, IvLength);
                aes.Key = FileKey;
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    try
                    {
                        return decryptor.TransformFinalBlock(data, IvLength, data.Length - IvLength);
                    }
                    catch (CryptographicException)
                    {
                        return null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Encryptor handed out by Aes.CreateAESEncryptionObject.
    /// </summary>
    public class AesEncryption
    {
        /// <summary>
        /// Encrypts text whose chars each hold one byte and returns the result as base64.
        /// </summary>
        public string Encrypt(string data)
        {
            byte[] plain = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                plain[i] = (byte)data[i];
            }
            return Convert.ToBase64String(Aes.Encrypt(plain));
        }
    }
}
