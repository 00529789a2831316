using System;
using System.Security.Cryptography;
using System.Text;

namespace Alpha
{
    /// <summary>
    /// AES with this class's key; the text is Base64 of the IV followed by the cipher.
    /// </summary>
    public static class APCryptography
    {
        static readonly byte[] key = Encoding.ASCII.GetBytes("Alpha.APCryptography.SaveDataKey");

        public static string Encrypt(string text)
        {
            using(var aes = Aes.Create())
            {
                aes.Key = key;
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                var data = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(data, 0);
                cipher.CopyTo(data, aes.IV.Length);
                return Convert.ToBase64String(data);
            }
        }

        /// <summary>
        /// Throws on text that this class did not encrypt.
        /// </summary>
        public static string Decrypt(string text)
        {
            var data = Convert.FromBase64String(text);
            using(var aes = Aes.Create())
            {
                aes.Key = key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
            }
        }
    }
}
