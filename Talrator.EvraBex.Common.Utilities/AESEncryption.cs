using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Talrator.EvraBex.Common.Utilities
{
    public static class AESEncryption
    {
        /// <summary>
        /// Decrypts a Base64 value in the salted format of
        /// <c>openssl enc -aes-256-cbc -pbkdf2 -a -A -pass pass:KEY</c>: "Salted__", an 8-byte salt,
        /// then the ciphertext; key and IV come from PBKDF2-SHA256 of the key string with 10000
        /// iterations.
        /// </summary>
        public static string DecryptBase64(string base64, string key)
        {
            byte[] data = Convert.FromBase64String(base64);
            if (data.Length < 16 || Encoding.ASCII.GetString(data, 0, 8) != "Salted__")
            {
                throw new CryptographicException("Not a salted AES value");
            }
            byte[] salt = data.Skip(8).Take(8).ToArray();
            using (var derive = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(key), salt, 10000, HashAlgorithmName.SHA256))
            using (var aes = Aes.Create())
            {
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
        }
    }
}
