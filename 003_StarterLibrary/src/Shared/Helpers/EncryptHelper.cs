/*
 * Encrypts text with AES under a key made by hashing the given passphrase with SHA-256. The output
 * is Base64 of a fresh IV followed by the ciphertext. Decryption reads the IV back from the front
 * of that data, so the two methods only work as a pair with the same passphrase.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Starter.Shared.Helpers
{
    /// <summary>
    /// Criptografia AES de textos (vetor de inicialização gravado à frente do texto cifrado)
    /// </summary>
    public static class EncryptHelper
    {
        public static string AESEncrypt(string text, string key)
        {
            using (var aes = CreateAes(key))
            {
                // A new random IV on every call means encrypting the same text twice gives
                // different output.
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(text);
                        crypto.Write(bytes, 0, bytes.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string AESDecrypt(string text, string key)
        {
            var data = Convert.FromBase64String(text);
            using (var aes = CreateAes(key))
            {
                // 16 bytes is the AES block size, which is the length of the IV that AESEncrypt
                // wrote first.
                var iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var bytes = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(bytes);
                }
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            // SHA-256 always yields 32 bytes, so the key is AES-256 whatever the length of the
            // passphrase.
            using (var sha = SHA256.Create()) { aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty)); }
            return aes;
        }
    }
}
