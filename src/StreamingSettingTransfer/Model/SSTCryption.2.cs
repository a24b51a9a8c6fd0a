/*
 * Builds hybrid encryption: text is encrypted with a fresh AES-256-CBC key and a 16-byte IV, and
 * those 48 bytes (IV first, then key) are RSA-encrypted with a public key read from a file. The
 * key file must end with a 4-byte hash length and a SHA-512 hash of everything before them.
 * SACEncrypt checks that hash, strips the PEM armor and Base64, and CreatePublicKeyParameter walks
 * the DER structure with Read to get the modulus and exponent. getKey returns the same 48-byte
 * blob, both plain and RSA-encrypted, without encrypting any data.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace StreamingSettingTransfer.Model
{
    public class SSTCryption
    {
        private static readonly int BLOCK_SIZE = 128;
	    private static readonly int KEY_SIZE = 256;

        // <summary>
        // 文字列をAES暗号化します
        // </summary>
        // <param name="plainText">暗号化前の文字列</param>
        // <param name="encryptKeyData">[OUT]暗号化した共通鍵</param>
        // <param name="publicKeyPath">暗号化の公開鍵パス</param>
        // <returns>byte[]</returns>
        /// <summary>AES暗号化</summary>
        public static byte[] AESEncrypt(string plainText, out byte[] encryptKeyData, string publicKeyPath)
        {
            AesCryptoServiceProvider aes = null;
            byte[] encryptData = null;

            try
            {
                aes = new AesCryptoServiceProvider();
                aes.BlockSize = BLOCK_SIZE;
                aes.KeySize = KEY_SIZE;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // A Guid's byte form is exactly 16 bytes, the IV length a 128-bit block requires.
                aes.IV = Guid.NewGuid().ToByteArray();
                aes.GenerateKey();

                
                // StreamWriter writes UTF-8. The whole writer chain is disposed before ToArray is
                // called, which flushes the final PKCS7-padded block, and a MemoryStream still
                // returns its bytes after it is closed.
                using (var ms = new MemoryStream())
                {
                    using (var encryptor = aes.CreateEncryptor())
                    using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    using (var sw = new StreamWriter(cs))
                    {
                        sw.Write(plainText);
                    }

                    // Bytes 0-15 hold the IV and bytes 16-47 the AES key. RSA with PKCS#1 v1.5
                    // padding turns the blob into one block the size of the modulus, for example
                    // 256 bytes for a 2048-bit key.
                    var tmpKey = new byte[48];
                    Array.Copy(aes.IV, 0, tmpKey, 0, 16);
                    Array.Copy(aes.Key, 0, tmpKey, 16, 32);
                    encryptKeyData = SACEncrypt(tmpKey, publicKeyPath);
                    encryptData = ms.ToArray();
                }
                
                return encryptData;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Clear releases the AES object and its key material whether encryption succeeded
                // or threw.
                if (aes != null) { aes.Clear(); }
            }
        }
        
        public static void getKey(out byte[] key,out byte[] encryptedKey, string publicKeyPath)
        {
            AesCryptoServiceProvider aes = null;
            
            try
            {
                aes = new AesCryptoServiceProvider();
                aes.BlockSize = BLOCK_SIZE;
                aes.KeySize = KEY_SIZE;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.IV = Guid.NewGuid().ToByteArray();
                aes.GenerateKey();
                byte[] tmpKey = new byte[48];
                Array.Copy(aes.IV, 0, tmpKey, 0, 16);
                Array.Copy(aes.Key, 0, tmpKey, 16, 32);
                key = tmpKey;
                encryptedKey = SACEncrypt(tmpKey, publicKeyPath);
                return;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (aes != null) { aes.Clear(); }
            }
        }
        
        /// <summary>SAC暗号</summary>
        /// <param name="data">暗号化対象のレコードのみの文字列</param>
        /// <param name="publickeyPath">公開鍵へのパス</param>
        /// <returns>暗号化されたバイナリ</returns>
        private static byte[] SACEncrypt(byte[] data, string publickeyPath)
        {
            try
            {
                byte[] publicKeyData = null;

                using (var fs = new FileStream(publickeyPath, FileMode.Open, FileAccess.Read))
                {
                    // The whole file is read into buf, and ParseKeyData then splits it into key
                    // text and hash.
                    int size = (int)new FileInfo(publickeyPath).Length;
					byte[] buf = new byte[size];
					fs.Read(buf, 0, size);

					// 直近のキーハッシュを作成して突き合わせる
					byte[] keyData = null;
					byte[] hash = null;
					ParseKeyData(buf, out keyData, out hash);
					// The hashed range is buf minus its last 4 + hash.Length bytes, that is,
					// everything before the hash length field and the hash. Example: a 500-byte
					// file with a 64-byte hash has bytes 0-431 hashed.
					if (!CheckKeyHash(Util.GetPartByte(buf,0,(uint)(buf.Length - (4 + hash.Length))), hash))
					{
						throw new CryptographicException("Public key hash mismatch.");
					}

                    // keyData is PEM text; removing the header, the footer and the line breaks
                    // leaves the Base64 body, which decodes to a DER SubjectPublicKeyInfo.
                    string key = Encoding.UTF8
                        .GetString(keyData)
                        .Replace("-----BEGIN PUBLIC KEY-----", string.Empty)
                        .Replace("-----END PUBLIC KEY-----", string.Empty);
                    key = new Regex(@"\r?\n").Replace(key, string.Empty);
                    publicKeyData = Convert.FromBase64String(key);
                }

                // ImportParameters replaces the key the constructor sets up, so the modulus from
                // the file sets the real key size; false selects PKCS#1 v1.5 padding rather than
                // OAEP.
                using (var rsa = new RSACryptoServiceProvider(2048))
                {
                    var param = CreatePublicKeyParameter(publicKeyData);
                    rsa.ImportParameters(param);
                    return rsa.Encrypt(data, false);
                }
            }
            catch
            {
                throw;
            }
        }

		/// <summary>
		/// Bytes 4-7 hold the key length L in host byte order, bytes 8 to 8+L-1 the key, the next 4
		/// bytes the hash length H, and the H bytes after that the hash; bytes 0-3 are not read. A
		/// length that runs past the buffer makes GetPartByte throw.
		/// </summary>
		private static void ParseKeyData(byte[] data,out byte[] key,out byte[] hash)
		{
			try{
				// キー情報長を取得
				uint keyLen = BitConverter.ToUInt32(
					Util.GetPartByte(data, 4, 4), 0);

				// 公開鍵の部分を切り出す
				key = Util.GetPartByte(data, 8, keyLen);

				// キーハッシュ情報長を取得
				uint hashLen = BitConverter.ToUInt32(
					Util.GetPartByte(data, 8 + keyLen, 4), 0);

				// キーハッシュ情報を切り出す
				hash = Util.GetPartByte(data, 12 + keyLen, hashLen);
			}
			catch
			{
				throw;
			}
		}

		private static bool CheckKeyHash(byte[] keyData, byte[] hash)
		{
			try{
				SHA512 sha512 = new SHA512Managed();
				// Compares the computed SHA-512 value with the stored hash element by element;
				// ReverseBytes leaves the stored hash unchanged on little-endian hosts.
				return ((IStructuralEquatable)sha512.ComputeHash(keyData)).Equals(
					Util.ReverseBytes(hash),StructuralComparisons.StructuralEqualityComparer);
			}
			catch
			{
				throw;
			}
		}
        
        /// <summary>公開鍵からRSAパラメータを作成します</summary>
        /// <param name="der">公開鍵</param>
        /// <returns>RSAパラメータ</returns>
        /// <exception cref="Exception">変換できない公開鍵である場合</exception>
        private static RSAParameters CreatePublicKeyParameter(byte[] der)
        {
            try
            {
                // Peels the DER layers in turn: the outer SEQUENCE, then inside it the
                // AlgorithmIdentifier is skipped and the BIT STRING taken. The BIT STRING's
                // content holds the RSAPublicKey SEQUENCE, whose two INTEGERs are the modulus and
                // then the exponent.
                byte[] seq = null;
                using (var reader = new BinaryReader(new MemoryStream(der)))
                {
                    seq = Read(reader);
                }

                byte[] obj = null;
                using (var reader = new BinaryReader(new MemoryStream(seq)))
                {
                    Read(reader);
                    obj = Read(reader);
                }

                byte[] mod = null;
                using (var reader = new BinaryReader(new MemoryStream(obj)))
                {
                    mod = Read(reader);
                }

                var parameter = new RSAParameters();
                using (var reader = new BinaryReader(new MemoryStream(mod)))
                {
                    parameter.Modulus = Read(reader);
                    parameter.Exponent = Read(reader);
                }

                return parameter;
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>公開鍵バイナリからモデュラス、エクスポーネンシャルを取得する</summary>
        /// <param name="reader">公開鍵</param>
        /// <returns>モデュラス又はエクスポーネンシャル</returns>
        /// <exception cref="Exception">変換できない公開鍵である場合</exception>
        private static byte[] Read(BinaryReader reader)
        {
            try
            {
                // The tag byte is skipped without a check; which element is read depends only on
                // its position.
                reader.ReadByte();
                var size = 0;

                var b = reader.ReadByte();
                // In long form, the low 7 bits give the count of length bytes that follow, most
                // significant first. They are stored in reverse into work so BitConverter reads
                // the value on a little-endian host. Example: 0x82 0x01 0x0F gives len 2, work =
                // 0F 01 00 00, and size 271.
                if ((b & 0x80) == 0x80)
                {
                    var len = b & 0x7F;
                    var work = new byte[4];
                    for (int i = len - 1; 0 <= i; i--)
                    {
                        work[i] = reader.ReadByte();
                    }
                    size = BitConverter.ToInt32(work, 0);
                }
                else
                {
                    size = b;
                }

                if (size == 0) { return new byte[0]; }

                // A leading 0x00 content byte is dropped and counted out of size, which removes
                // the sign byte of a positive INTEGER and the unused-bits byte of a BIT STRING;
                // any other byte is put back by seeking one step.
                if (reader.ReadByte() == 0x00)
                {
                    size--;
                }
                else
                {
                    reader.BaseStream.Seek(-1, SeekOrigin.Current);
                }

                return reader.ReadBytes(size);
            }
            catch
            {
                throw;
            }
        }
    }
}
