/*
 * Encrypts setting text with a fresh AES key and wraps that key with an RSA public key read from a
 * key file. The key file is split into a PEM key part and a SHA-512 hash, and the hash is checked.
 * The PEM is then decoded to DER, and a small DER reader takes the modulus and exponent out of the
 * SubjectPublicKeyInfo structure. The AES IV and key are packed into one 48-byte block, IV first,
 * and that block is what the RSA step encrypts.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace StreamingSettingTransfer.Model
{
    /// <summary>
    /// 暗号化クラス
    /// </summary>
    public class SSTCryption
    {
        // 128bit暗号化
        private static readonly int BLOCK_SIZE = 128;
        // 256bit(32byte)暗号化
        private static readonly int KEY_SIZE   = 256;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SSTCryption()
        {
            ;
        }
        
        /// <summary>
        /// 公開鍵を使用した暗号化
        /// <param name="plainText">encryptData</param>
        /// <param name="encryptKeyData">暗号鍵データ中身</param> 
        /// <param name="publicKeyPath">公開鍵ファイルパス</param> 
        /// <return>暗号化後byte列</return>
        /// </summary>
        public static byte[] AESEncrypt(string plainText, out byte[] encryptKeyData, string publicKeyPath)
        {
            AesCryptoServiceProvider aesCryptoProvider = null;  // 暗号器

            try
            {
                /**
                 * AES暗号器生成
                 */
                aesCryptoProvider = new AesCryptoServiceProvider
                {
                    BlockSize = BLOCK_SIZE,
                    KeySize   = KEY_SIZE,
                    Mode      = CipherMode.CBC,
                    Padding   = PaddingMode.PKCS7,
                    IV        = System.Guid.NewGuid().ToByteArray(),
                };
                // The IV set above is the 16 bytes of a new GUID, matching the 128-bit block.
                // GenerateKey then supplies a random 32-byte key for the 256-bit key size.
                aesCryptoProvider.GenerateKey();

                /**
                 * 暗号化
                 */
                using (var outStream = new MemoryStream())
                {
                    using (var encryptor = aesCryptoProvider.CreateEncryptor())
                    {
                        // 暗号化ストリーム生成
                        using (var encryptionStream = new CryptoStream(outStream, encryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the writer disposes the CryptoStream, which writes the
                            // final padded block; MemoryStream.ToArray still works on the closed
                            // stream. The writer's default UTF-8 encoding adds no byte order mark.
                            // PKCS7 always pads, so 100 text bytes give 112 cipher bytes and 96
                            // also give 112.
                            using (var writer = new StreamWriter(encryptionStream))
                            {
                                writer.Write(plainText);
                            }

                            // 暗号鍵取得
                            var keyData = new byte[48];
                            // Bytes 0 to 15 of the block hold the IV and bytes 16 to 47 the key.
                            System.Array.Copy(aesCryptoProvider.IV,  0, keyData, 0,  16);
                            System.Array.Copy(aesCryptoProvider.Key, 0, keyData, 16, 32);

                            // 暗号鍵を公開鍵を使用して暗号化
                            encryptKeyData = SACEncrypt(keyData, publicKeyPath);

                            return outStream.ToArray();
                        }
                    }
                }
            }
            catch { throw; }
            finally
            {
                // 暗号器の中身を破棄
                if (aesCryptoProvider != null)
                {
                    // Clear releases the provider's key material whether the method returns or
                    // throws.
                    aesCryptoProvider.Clear();
                }
            }
        }
        
        /// <summary>
        /// 暗号鍵データ生成のみ実施
        /// <param name="key">暗号鍵データ中身</param> 
        /// <param name="encryptedKey">暗号化された暗号鍵</param>
        /// <param name="publicKeyPath">公開鍵ファイルパス</param> 
        /// </summary>
        public static void getKey(out byte[] key, out byte[] encryptedKey, string publicKeyPath)
        {
            AesCryptoServiceProvider aesCryptoProvider = null;  // 暗号器

            try
            {
                /**
                 * AES暗号器生成
                 */
                aesCryptoProvider = new AesCryptoServiceProvider
                {
                    BlockSize = BLOCK_SIZE,
                    KeySize   = KEY_SIZE,
                    Mode      = CipherMode.CBC,
                    Padding   = PaddingMode.PKCS7,
                    IV        = System.Guid.NewGuid().ToByteArray(),
                };
                aesCryptoProvider.GenerateKey();
                
                // 暗号鍵取得
                var keyData = new byte[48];
                System.Array.Copy(aesCryptoProvider.IV,  0, keyData, 0,  16);
                System.Array.Copy(aesCryptoProvider.Key, 0, keyData, 16, 32);
                // Unlike AESEncrypt, the plain 48-byte block is handed back alongside its
                // RSA-encrypted form.
                key = keyData;

                // 暗号鍵を公開鍵を使用して暗号化
                encryptedKey = SACEncrypt(keyData, publicKeyPath);
            }
            catch { throw; }
            finally
            {
                // 暗号器の中身を破棄
                if (aesCryptoProvider != null)
                {
                    aesCryptoProvider.Clear();
                }
            }
        }
        
        /// <summary>
        /// 暗号鍵の暗号化
        /// <param name="data">暗号化する暗号鍵</param>
        /// <param name="publickeyPath">公開鍵ファイルパス</param>
        /// <return>暗号化後の暗号鍵</return>
        /// </summary>
        private static byte[] SACEncrypt(byte[] data, string publickeyPath)
        {
            try
            {
                byte[] encodedKey = null;
                using (var stream = new FileStream(publickeyPath, FileMode.Open, FileAccess.Read))
                {
                    // ファイルバイトサイズ取得
                    var length = (int)new FileInfo(publickeyPath).Length;
                    var buf = new byte[length];

                    stream.Read(buf, 0, length);

                    byte[] key = null;
                    byte[] hash = null;
                    ParseKeyData(buf, out key, out hash);

                    // The hash covers every byte before the hash length field. With a 450-byte key
                    // part and a 64-byte hash the file is 526 bytes, and the first 526 - (4 + 64)
                    // = 458 bytes, header and key part, are hashed.
                    if (!CheckKeyHash(Util.GetPartByte(buf, 0, (uint)(buf.Length - (4 + hash.Length))), hash))
                    {
                        throw new CryptographicException("Public key file hash mismatch.");
                    }

                    // The key part holds PEM text.
                    var base64Str = Encoding.UTF8.GetString(key);

                    // Remove the public key header and footer lines
                    base64Str = base64Str.Replace("-----BEGIN PUBLIC KEY-----", string.Empty);
                    base64Str = base64Str.Replace("-----END PUBLIC KEY-----", string.Empty);

                    // Base64 convert (remove line feed code)
                    base64Str = new Regex(@"\r?\n").Replace(base64Str, string.Empty);

                    // Base64 decode
                    encodedKey = System.Convert.FromBase64String(base64Str);
                }

                // Create CryptParameter from public key
                using (var rsa = new RSACryptoServiceProvider(2048))
                {
                    var cryptParam = CreatePublicKeyParameter(encodedKey);

                    // ImportParameters replaces the provider's generated key with the file's
                    // modulus and exponent. The output length therefore follows the imported
                    // modulus, for example 256 bytes for a 2048-bit modulus.
                    rsa.ImportParameters(cryptParam);

                    // false selects PKCS#1 v1.5 padding rather than OAEP.
                    return rsa.Encrypt(data, false);
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// 公開鍵ファイルより鍵データとハッシュデータに分割
        /// <param name="data">分割前の公開鍵</param>
        /// <param name="key">公開鍵データ</param>
        /// <param name="hash">ハッシュデータ</param>
        /// </summary>
        private static void ParseKeyData(byte[] data, out byte[] key, out byte[] hash)
        {
            try
            {
                // Bytes 0 to 3 are skipped, and bytes 4 to 7 give the key length n. The key fills
                // bytes 8 to n+7, the next four bytes give the hash length m, and the hash starts
                // at byte n+12. Lengths are read in the machine's byte order.
                var dataLen = System.BitConverter.ToUInt32(Util.GetPartByte(data, 4, 4), 0);
                key = Util.GetPartByte(data, 8, dataLen);

                var hashLen = System.BitConverter.ToUInt32(Util.GetPartByte(data, 8 + dataLen, 4), 0);
                hash = Util.GetPartByte(data, 12 + dataLen, hashLen);
            }
            catch { throw; }
        }
        
        /// <summary>
        /// 公開鍵ファイルのハッシュ照合
        /// <param name="keyData">鍵データ部</param>
        /// <param name="hash">ハッシュ部</param>
        /// <return>鍵データ部のSHA512とハッシュ部が一致する場合true</return>
        /// </summary>
        private static bool CheckKeyHash(byte[] keyData, byte[] hash)
        {
            try
            {
                SHA512Managed sha512 = new SHA512Managed();

                // ReverseBytes changes the stored hash only on a big-endian machine. The
                // structural comparer checks the length and every byte, so a stored hash of any
                // length other than 64 fails.
                return ((System.Collections.IStructuralEquatable)sha512.ComputeHash(keyData)).Equals(Util.ReverseBytes(hash), System.Collections.StructuralComparisons.StructuralEqualityComparer);
            }
            catch { throw; }
        }
        
        /// <summary>
        /// 公開鍵ファイルよりパラメーター作成
        /// <param name="der">ファイルデータ</param>
        /// <return>RSAパラメーター</return>
        /// </summary>
        private static RSAParameters CreatePublicKeyParameter(byte[] der)
        {
            try
            {
                byte[] key;
                using (var reader = new BinaryReader(new MemoryStream(der)))
                {
                    // Takes the contents of the outermost SEQUENCE, which holds the algorithm
                    // identifier and the BIT STRING.
                    key = Read(reader);
                }

                byte[] identity;
                using (var reader = new BinaryReader(new MemoryStream(key)))
                {
                    // Skips the algorithm identifier SEQUENCE.
                    Read(reader);
                    // Read drops the BIT STRING's leading zero unused-bits byte, leaving the
                    // RSAPublicKey SEQUENCE as its content.
                    identity = Read(reader);
                }

                byte[] key2;
                using (var reader = new BinaryReader(new MemoryStream(identity)))
                {
                    key2 = Read(reader);
                }

                RSAParameters cryptParam = default(RSAParameters);
                using (var reader = new BinaryReader(new MemoryStream(key2)))
                {
                    // Read drops the 0x00 that DER puts before an INTEGER whose top bit is set.
                    // This gives the unsigned big-endian value RSAParameters expects.
                    cryptParam.Modulus  = Read(reader);
                    cryptParam.Exponent = Read(reader);
                }

                return cryptParam;
            }
            catch { throw; }
        }

        /// <summary>
        /// バイナリ読み込み
        /// <param name="reader">読み込み対象データ</param>
        /// </summary>
        private static byte[] Read(BinaryReader reader)
        {
            // 型タグ Integer, Sequence
            byte tag = reader.ReadByte();

            // 長さ
            int length = 0;
            // The tag is read but not checked, so any element type is accepted.
            byte lengthData = reader.ReadByte();
            // In long form, the low seven bits count the big-endian length bytes that follow. They
            // are stored reversed in tmp for BitConverter: 0x82 0x01 0x0F gives tmp {0x0F, 0x01,
            // 0, 0} and a length of 271.
            if ((lengthData & 0x80) == 0x80)
            {
                int bytes = lengthData & 0x7f;
                byte[] tmp = new byte[4];
                for (int i = bytes - 1; i >= 0; i--)
                {
                    tmp[i] = reader.ReadByte();
                }
                length = System.BitConverter.ToInt32(tmp, 0);
            }
            else
            {
                length = lengthData;
            }

            // Returns before the peek below, which would otherwise consume a byte of the next
            // element.
            if (length == 0)
            {
                return new byte[0];
            }

            // 先頭の0x00は読み飛ばす
            if (reader.ReadByte() == 0x00)
            {
                // A leading zero is dropped from every element, not only INTEGERs; this is what
                // strips the BIT STRING's unused-bits byte.
                length--;
            }
            else
            {
                // Any other first byte belongs to the content, so the reader steps back to include
                // it.
                reader.BaseStream.Seek(-1, SeekOrigin.Current);
            }

            return reader.ReadBytes(length);
        }
    }
}
