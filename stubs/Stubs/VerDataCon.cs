// Stand-in for the maker's ABSM_VerDataCon library (not to be had here): encrypts the values the
// program keeps in the registry with AES, keyed by the two registry keys KeyDB and KeyDBSec.
using System;
using System.Security.Cryptography;
using System.Text;

namespace ABSM_VerDataCon
{
    public static class VerDataCon
    {
        public static byte[] SetCryptData(string data, byte[] key, byte[] keySec)
        {
            if (data == null)
            {
                return null;
            }
            using (Aes aes = CreateAes(key, keySec))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(data);
                return encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }
        }

        public static string GetUnCryptData(byte[] data, byte[] key, byte[] keySec)
        {
            if (data == null)
            {
                return null;
            }
            using (Aes aes = CreateAes(key, keySec))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static Aes CreateAes(byte[] key, byte[] keySec)
        {
            if (key == null) throw new ArgumentNullException("key");
            if (keySec == null) throw new ArgumentNullException("keySec");
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(key);
                byte[] iv = new byte[16];
                Array.Copy(sha.ComputeHash(keySec), iv, 16);
                aes.IV = iv;
            }
            return aes;
        }
    }
}
