/*
 * Builds key files and checks output files for the tests. Write makes a fresh RSA key and stores
 * its public PEM under a SHA-512 seal. Decrypt uses the matching private key to check an output
 * file's layout and return its text.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace StreamingSettingTransfer.Tests
{
    /// <summary>
    /// Writes a .pub key file in the layout SSTCryption reads, from an RSA key made by the test.
    /// </summary>
    static class KeyFile
    {
        public static RSA Write(string path)
        {
            var rsa = RSA.Create(2048);
            var pem = Encoding.UTF8.GetBytes(rsa.ExportSubjectPublicKeyInfoPem());
            // The head is four zero bytes, then the PEM length in BitConverter's byte order, then
            // the PEM; the hash written after it covers exactly these bytes.
            var head = new byte[4].Concat(BitConverter.GetBytes(pem.Length)).Concat(pem).ToArray();
            var hash = SHA512.HashData(head);
            File.WriteAllBytes(path, head.Concat(BitConverter.GetBytes(hash.Length)).Concat(hash).ToArray());
            return rsa;
        }

        /// <summary>
        /// Checks the .rtmp layout and returns the decrypted text.
        /// </summary>
        public static string Decrypt(byte[] data, RSA rsa)
        {
            Assert.Equal(1, BitConverter.ToUInt16(data, 0));
            Assert.Equal(2, BitConverter.ToUInt16(data, 2));
            int keyLength = BitConverter.ToInt32(data, 4), textLength = BitConverter.ToInt32(data, 8);
            // Example: a 2048-bit key encrypts to 256 bytes, so with 80 bytes of ciphertext the
            // hash-length field sits at 12+256+80 = 348.
            int hashAt = 12 + keyLength + textLength;
            Assert.Equal(64, BitConverter.ToInt32(data, hashAt));
            Assert.Equal(SHA512.HashData(data.AsSpan(0, hashAt)), data.Skip(hashAt + 4).ToArray());
            Assert.Equal(hashAt + 4 + 64, data.Length);
            var block = rsa.Decrypt(data.AsSpan(12, keyLength).ToArray(), RSAEncryptionPadding.Pkcs1);
            using var aes = Aes.Create();
            // The decrypted RSA block holds the 16-byte IV first and the AES key after it.
            aes.Key = block[16..];
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(12 + keyLength, textLength), block[..16]));
        }
    }
}
