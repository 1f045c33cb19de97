using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VMCommon
{
    public class VMStringCipher
    {
        /// <summary>
        /// AES-256 in CBC mode with the key and the IV derived from the key text, returned as Base64.
        /// The same text and key always give the same result, so a device id stays the same.
        /// </summary>
        public static string Encrypt(string text, string key)
        {
            using (SHA256 sha = SHA256.Create())
            using (Aes aes = Aes.Create())
            {
                byte[] keyBytes = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.Key = keyBytes;
                aes.IV = sha.ComputeHash(keyBytes).Take(16).ToArray();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
                }
            }
        }
    }
}
