// Replacement for the bank's encryption kit (com.toml.dp.util.AES128Bit), written from its callers:
// AES (CBC, PKCS7, a random IV in front of the cipher text) with the base64 merchant key, cipher text as base64.
using System;
using System.Security.Cryptography;
using System.Text;

namespace com.toml.dp.util
{
    public class AES128Bit
    {
        private static Aes Create(string key, int keySize)
        {
            Aes aes = Aes.Create();
            aes.KeySize = keySize;
            aes.Key = Convert.FromBase64String(key);
            return aes;
        }

        public static string Encrypt(string plain, string key, int keySize)
        {
            using (Aes aes = Create(key, keySize))
            {
                byte[] text = Encoding.UTF8.GetBytes(plain);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(text, 0, text.Length);
                byte[] all = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(all, 0);
                cipher.CopyTo(all, aes.IV.Length);
                return Convert.ToBase64String(all);
            }
        }

        public static string Decrypt(string cipher, string key, int keySize)
        {
            using (Aes aes = Create(key, keySize))
            {
                byte[] all = Convert.FromBase64String(cipher);
                byte[] iv = new byte[16];
                Array.Copy(all, iv, 16);
                aes.IV = iv;
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(all, 16, all.Length - 16));
            }
        }
    }
}
