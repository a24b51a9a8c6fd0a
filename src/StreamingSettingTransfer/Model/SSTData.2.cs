/*
 * Assembles the output bytes. MakeComData builds a text record from fixed lines plus the display
 * name, URL and stream name, and SSTCryption.AESEncrypt encrypts it. MakeOutputData lays out a
 * 12-byte header, the RSA-encrypted key blob and the ciphertext. SetHashData then appends a 4-byte
 * hash length and a SHA-512 hash of all preceding bytes, the same trailer layout SACEncrypt checks
 * in the key file.
 */
using System;
using System.Text;

using System.Security.Cryptography;

namespace StreamingSettingTransfer.Model
{
    public class SSTData
    {	
		public const ushort ICRYPT_HYBRID_VERSION_1 = 1;
		public const ushort ICRYPT_CRYPTOR_MYSELF = 1;
		public const ushort ICRYPT_CRYPTOR_RTMPAPP = 2;

		// <summary>
        // 出力データを作成します
        // </summary>
        // <param name="displayName">表示名</param>
        // <param name="url">URL</param>
        // <param name="streamName">ストリーム名</param>
        // <param name="keyPath">キーパス</param>
        // <returns>出力データ</returns>
        // <exception cref="Exception">作成データの生成に失敗した場合</exception>
        internal static byte[] MakeOutputData(string displayName, string url,
                string streamName, string keyPath)
        {
            try
            {
                byte[] ecKeyData = null;
                var outComData = SSTCryption
                    .AESEncrypt(MakeComData(displayName, url, streamName),
                        out ecKeyData, keyPath);
				// LOH対策に強制GC回収
				System.GC.Collect();
                // Bytes 0-1 hold the version (1), 2-3 the cryptor ID (2), 4-7 the encrypted key
                // length and 8-11 the ciphertext length, followed by the key and the ciphertext.
                // Example: a 256-byte key and 96 bytes of ciphertext give 364 bytes, and 432 once
                // the hash trailer is added.
                byte[] outputdata = new byte[12 + ecKeyData.Length + outComData.Length];

                // 各ヘッダ情報挿入
                outputdata = Util.JoinByte(Util.ReverseBytes(BitConverter.GetBytes(ICRYPT_HYBRID_VERSION_1)),
                    0, outputdata, 0);
                outputdata = Util.JoinByte(Util.ReverseBytes(BitConverter.GetBytes(ICRYPT_CRYPTOR_RTMPAPP)),
                    0, outputdata, 2);
                outputdata = Util.JoinByte(Util.ReverseBytes(BitConverter.GetBytes(ecKeyData.Length)),
                    0, outputdata, 4);
                outputdata = Util.JoinByte(Util.ReverseBytes(BitConverter.GetBytes(outComData.Length)),
                    0, outputdata, 8);
                outputdata = Util.JoinByte(Util.ReverseBytes(ecKeyData),
                    0, outputdata, 12);
                outputdata = Util.JoinByte(Util.ReverseBytes(outComData),
                    0, outputdata, (uint)(12 + ecKeyData.Length));

                // ハッシュ長情報を挿入
                SetHashData(ref outputdata);

                return outputdata;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 暗号化を行う部分をstringで返します。
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="url"></param>
        /// <param name="streamName"></param>
        /// <returns></returns>
        public static string MakeComData(string displayName, string url, string streamName)
        {
            try
            {
                // Produces LF-separated lines rtmp, Application Name, App Version, Create Date,
                // DisplayName, DestinationURL and StreamName, ending with a NUL character. CR and
                // CRLF inside the display name, URL and stream name become LF, so a value
                // containing line breaks spans several lines.
                string str_rtmp = "rtmp\n";
                string str_AppName = "Application Name:Streaming Setting Transfer\n";
                string str_AppVersion = "App Version:1.00\n";
                string str_CreateDate = string.Format("Create Date:{0}\n", Util.GetCreateDate());
                string str_DisplayName = string.Format("DisplayName:{0}\n", displayName);
                string str_DestinationURL = string.Format("DestinationURL:{0}", url);

                string AesToString = Util.LineFeedCodeReplace(string.Format("{0}{1}{2}{3}{4}{5}",
                    str_rtmp, str_AppName, str_AppVersion, str_CreateDate,
                    str_DisplayName, str_DestinationURL));
                return string.Format("{0}\nStreamName:{1}\0",
                    AesToString, Util.LineFeedCodeReplace(streamName));
            }
            catch
            {
				throw;
            }
        }

        /// <summary>
        /// 出力データに対してハッシュを作成して結合します
        /// </summary>
        /// <param name="target">ハッシュを作成する対象</param>
        private static void SetHashData(ref byte[] target)
        {
            try
            {
                // length is taken before the resize, so the hash covers only the original bytes
                // and the trailer starts right after them; a 64-byte SHA-512 hash grows the array
                // by 68 bytes.
                var length = target.Length;
                SHA512 sha512 = new SHA512Managed();
                var hash = sha512.ComputeHash(target);
                sha512.Dispose();
                Array.Resize(ref target, target.Length + 4 + hash.Length);

                target = Util.JoinByte(Util.ReverseBytes(BitConverter.GetBytes(hash.Length)),
                    0, target, (uint)length);
                target = Util.JoinByte(Util.ReverseBytes(hash),
                    0, target, (uint)(length + 4), (uint)hash.Length);
            }
            catch
            {
                throw;
            }
        }
    }
}
