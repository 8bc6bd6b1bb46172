// Stand-in for WinVerifyTrust off Windows, where the platform's trust check does not exist: it
// answers from the file alone, true when the PE file carries an Authenticode certificate table
// (the security data directory). It does not check the certificate chain.
using System.IO;

namespace WelbeLio.Utilities
{
    internal static class AuthenticodeFileCheck
    {
        public static bool HasSignature(string path)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                {
                    reader.BaseStream.Position = 0x3C;
                    reader.BaseStream.Position = reader.ReadInt32();
                    if (reader.ReadUInt32() != 0x00004550)
                    {
                        return false;
                    }
                    reader.BaseStream.Position += 20;
                    bool pe32Plus = reader.ReadUInt16() == 0x20B;
                    // The security directory is the fifth data directory of the optional header.
                    reader.BaseStream.Position += (pe32Plus ? 110 : 94) + 4 * 8;
                    reader.ReadUInt32();
                    return reader.ReadUInt32() > 0;
                }
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
