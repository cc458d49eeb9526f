using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Wormhole.Common.Security
{
    /// <summary>
    /// String encryption with a pass phrase: DES, key and IV derived from the phrase, Base64 text.
    /// </summary>
    public static class GeneralEncryption
    {
        private static readonly byte[] Salt = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 };

        /// <summary>
        /// Encrypts Text with Key; the result is Base64.
        /// </summary>
        public static string Encrypt(string Text, string Key)
        {
            byte[] data = Transform(Encoding.Unicode.GetBytes(Text), Key, true);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Decrypts what Encrypt made with the same Key. Text that is not such cipher text comes back unchanged.
        /// </summary>
        public static string Decrypt(string Text, string Key)
        {
            try
            {
                return Encoding.Unicode.GetString(Transform(Convert.FromBase64String(Text), Key, false));
            }
            catch (FormatException)
            {
                return Text;
            }
            catch (CryptographicException)
            {
                return Text;
            }
        }

        private static byte[] Transform(byte[] Data, string Key, bool Encrypting)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Key, Salt);
            using (DES des = DES.Create())
            {
                des.Key = pdb.GetBytes(8);
                des.IV = pdb.GetBytes(8);
                MemoryStream memStream = new MemoryStream();
                using (CryptoStream crStream = new CryptoStream(memStream, Encrypting ? des.CreateEncryptor() : des.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    crStream.Write(Data, 0, Data.Length);
                }
                return memStream.ToArray();
            }
        }
    }
}
