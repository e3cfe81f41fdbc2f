/*
 * Encrypts byte arrays into a stream and decrypts streams or byte arrays back with Rijndael. The
 * key and IV are derived with PBKDF2 from a fixed passphrase and salt. Every instance therefore
 * gets the same key and IV, so data written by Encrypt on one instance can be read by Decrypt on
 * any other.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VD.Core.Helpers
{
    public class EncryptionHelper
    {
        private SymmetricAlgorithm cryptoAlgorithm;
        public EncryptionHelper()
        {
            cryptoAlgorithm = Rijndael.Create();
            byte[] salt = Encoding.Unicode.GetBytes("owner@mail.example");
            var pdb = new Rfc2898DeriveBytes("ENCRYPTION_PASSPHRASE", salt);
            // Key and IV are drawn in turn from one Rfc2898DeriveBytes, so swapping these lines
            // changes both and makes earlier ciphertext unreadable; Rijndael's default sizes give
            // a 32-byte key and a 16-byte IV.
            cryptoAlgorithm.Key = pdb.GetBytes(cryptoAlgorithm.KeySize / 8);
            cryptoAlgorithm.IV = pdb.GetBytes(cryptoAlgorithm.BlockSize / 8);
            cryptoAlgorithm.Padding = PaddingMode.ISO10126;
        }

        public void Encrypt(byte[] source, long sourceLength, Stream targetStream)
        {
            var encryptor = cryptoAlgorithm.CreateEncryptor();
            // A negative or too-large sourceLength falls back to the whole array: 10 on a 64-byte
            // array writes 10 bytes, while -1 or 100 writes all 64.
            int count = sourceLength >= 0 && sourceLength < source.Length ? (int)sourceLength : source.Length;
            using (var encryptStream = new CryptoStream(targetStream, encryptor, CryptoStreamMode.Write))
            {
                encryptStream.Write(source, 0, count);
                // Writes the padded last block; disposing the CryptoStream then also closes
                // targetStream.
                encryptStream.FlushFinalBlock();
            }
        }

        public void Encrypt(byte[] source, Stream targetStream)
        {
            Encrypt(source, source.Length, targetStream);
        }

        public string Decrypt(Stream sourceStream)
        {
            var decryptor = cryptoAlgorithm.CreateDecryptor();
            string result;
            // Disposing the reader also closes sourceStream.
            using (var decryptorReader = new StreamReader(new CryptoStream(sourceStream, decryptor, CryptoStreamMode.Read)))
            {
                result = decryptorReader.ReadToEnd();
            }

            return result;
        }

        public byte[] Decrypt(byte[] encryptedData, int dataLength)
        {
            var decryptor = cryptoAlgorithm.CreateDecryptor();
            var outputStream = new MemoryStream();
            var decryptorWriter = new CryptoStream(outputStream, decryptor, CryptoStreamMode.Write);
            decryptorWriter.Write(encryptedData, 0, dataLength);
            
            // Close flushes the final block and strips the ISO10126 padding; dataLength must cover
            // whole 16-byte blocks.
            decryptorWriter.Close();
            return outputStream.ToArray();
        }

    }
}
