using System;
using System.Security.Cryptography;
using System.Text;

namespace MadUtil
{
    /// <summary>
    /// AES-256-CBC (PKCS7) of the game server's messages. The key is the SHA-256 of the UTF-8 key
    /// string. The message is Base64 of ivSize random bytes followed by the cipher text; AES's
    /// block is 16 bytes, so the IV is the first 16 of those bytes (ivSize must be 16 or more).
    /// </summary>
    public static class MadCrypt
    {
        const int BlockSize = 16;

        static System.Security.Cryptography.Aes NewAes(string key)
        {
            var aes = System.Security.Cryptography.Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return aes;
        }

        public static string AESEncrypt256(string plainText, string key, int ivSize)
        {
            byte[] iv = RandomNumberGenerator.GetBytes(ivSize);
            using (var aes = NewAes(key))
            {
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), iv.AsSpan(0, BlockSize));
                byte[] result = new byte[ivSize + cipher.Length];
                iv.CopyTo(result, 0);
                cipher.CopyTo(result, ivSize);
                return Convert.ToBase64String(result);
            }
        }

        public static string AESDecrypt256(string cipherText, string key, int ivSize)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (var aes = NewAes(key))
            {
                byte[] plain = aes.DecryptCbc(data.AsSpan(ivSize), data.AsSpan(0, BlockSize));
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
