using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PelsaRex
{
    /// <summary>
    /// Encrypts the trial's code and end date that the settings keep, so they can't be read or
    /// edited as plain text (AES with a key bound to this computer and user; each text gets its own
    /// random IV, stored in front of it, and the result is Base64).
    /// </summary>
    public static class LicenseEncryptionHelper
    {
        /// <summary>
        /// The key text: this computer's and user's names, so settings copied to another computer
        /// don't carry the trial with them.
        /// </summary>
        public static readonly string key = "TelmeLin.Trial|" + Environment.MachineName + "|" + Environment.UserName;

        public static string EncryptTrial(string text, string keyText)
        {
            using (var aes = CreateAes(keyText))
            {
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                        crypto.Write(plain, 0, plain.Length);
                        crypto.FlushFinalBlock();
                        return Convert.ToBase64String(output.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// The text EncryptTrial encrypted with the same key. Throws (FormatException or
        /// CryptographicException) when the data was not made so.
        /// </summary>
        public static string Decrypt(string encrypted, string keyText)
        {
            byte[] data = Convert.FromBase64String(encrypted ?? string.Empty);
            using (var aes = CreateAes(keyText))
            {
                int ivLength = aes.BlockSize / 8;
                if (data.Length <= ivLength)
                    throw new CryptographicException("The encrypted text is too short.");
                byte[] iv = new byte[ivLength];
                Array.Copy(data, iv, ivLength);
                aes.IV = iv;
                using (var input = new MemoryStream(data, ivLength, data.Length - ivLength))
                using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static Aes CreateAes(string keyText)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(keyText ?? string.Empty));
            }
            return aes;
        }
    }
}
