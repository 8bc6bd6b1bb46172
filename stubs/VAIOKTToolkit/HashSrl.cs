// Stand-in for the toolkit's serial hashing (Utilities.HashSrl): serial numbers and BSSIDs are
// only ever stored hashed, salted with this installation's GUID.
using System;
using System.Security.Cryptography;
using System.Text;
using VAIOKTToolkit.Utilities;

namespace Utilities
{
    public static class HashSrl
    {
        /// <summary>This installation's GUID, kept in the KT registry value "VKGUID" and made on first use.</summary>
        public static string GetVKGUID()
        {
            string guid = CommonFunc.GetKTRegistryValue("VKGUID");
            if (string.IsNullOrEmpty(guid))
            {
                guid = Guid.NewGuid().ToString();
                CommonFunc.SetKTRegistryValue("VKGUID", guid);
            }
            return guid;
        }

        /// <summary>Lowercase hex SHA-256 of the GUID and the trimmed serial; "" for no serial.</summary>
        public static string GetHashedSerial(string serial, string guid)
        {
            if (serial == null)
            {
                return string.Empty;
            }

            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes((guid ?? string.Empty) + serial.Trim()));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        /// <summary>A serial read as bytes is hashed as its hex text.</summary>
        public static string GetHashedSerial(byte[] serial, string guid)
        {
            return GetHashedSerial(serial == null ? null : BitConverter.ToString(serial).Replace("-", string.Empty), guid);
        }
    }
}
