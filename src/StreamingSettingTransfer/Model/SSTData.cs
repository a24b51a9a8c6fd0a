/*
 * Assembles the encrypted settings file. The stream text is AES-encrypted with its key wrapped by
 * RSA, both parts follow a 12-byte header, and a SHA-512 hash of everything before it is appended.
 * With a 256-byte wrapped key and 112 bytes of ciphertext the body is 12 + 256 + 112 = 380 bytes,
 * and the 4 + 64 byte hash trailer makes 448.
 */
using System;
using System.Security.Cryptography; 

namespace StreamingSettingTransfer.Model
{
    public class SSTData
    {
        public const ushort ICRYPT_HYBRID_VERSION_1 = 0x0001;    // ハイブリッド方式バージョン1(公開鍵方式+共通鍵方式)

        public const ushort ICRYPT_CRYPTOR_MYSELF   = 0x0001;    // 開発者一人が使用する公開鍵方式であることを示す値
        public const ushort ICRYPT_CRYPTOR_RTMPAPP  = 0x0002;    // Streaming Setting Transfer使用を示す値
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SSTData()
        {
            ;
        }
        
        /// <summary>
        /// データ生成
        /// <param name="displayName">表示名</param>
        /// <param name="url">RTMP URL</param>
        /// <param name="streamName">ストリームキー</param>
        /// <param name="keyPath">公開鍵ファイルパス</param>
        /// <returns>生成データ</returns>
        /// </summary>
        internal static byte[] MakeOutputData(string displayName, string url, string streamName, string keyPath)
        {
            try
            {
                byte[] keyData = null;
                byte[] encode = SSTCryption.AESEncrypt(MakeComData(displayName, url, streamName), out keyData, keyPath);
                // 値を残してもセキュリティリスクしか上がらないので明示的にメモリ解放
                GC.Collect();

                // ファイル作成
                byte[] target = new byte[12 + keyData.Length + encode.Length];
                // Bytes 0 to 1 hold the version and bytes 2 to 3 the cryptor type, as 2-byte
                // ushorts. Bytes 4 to 7 hold the wrapped key length and bytes 8 to 11 the
                // ciphertext length, as 4-byte ints. After ReverseBytes these are little-endian on
                // any machine.
                target = Util.JoinByte(Util.ReverseBytes(System.BitConverter.GetBytes(ICRYPT_HYBRID_VERSION_1)), 0, target , 0);
                target = Util.JoinByte(Util.ReverseBytes(System.BitConverter.GetBytes(ICRYPT_CRYPTOR_RTMPAPP)), 0, target , 2);
                target = Util.JoinByte(Util.ReverseBytes(System.BitConverter.GetBytes(keyData.Length)), 0, target , 4);
                target = Util.JoinByte(Util.ReverseBytes(System.BitConverter.GetBytes(encode.Length)), 0, target , 8);

                // JoinByte returns a new copy with the source placed at the offset, so target is
                // reassigned at every step.
                target = Util.JoinByte(Util.ReverseBytes(keyData), 0, target, 12);
                target = Util.JoinByte(Util.ReverseBytes(encode), 0, target, (uint)(12 + keyData.Length));

                // ハッシュ生成して後にくっつける
                SetHashData(ref target);

                return target;
            }
            catch { throw; }
        }
        
        /// <summary>
        /// 格納用テキストを作成
        /// <param name="displayName">表示名</param>
        /// <param name="url">RTMP URL</param>
        /// <param name="streamName">ストリームキー</param>
        /// <return>生成した格納用テキスト</return>
        /// </summary>
        public static string MakeComData(string displayName, string url, string streamName)
        {
            try
            {
                string line00 = "rtmp\n";
                string line01 = "Application Name:Streaming Setting Transfer\n";
                string line02 = "App Version:1.00\n";
                string line03 = string.Format("Create Date:{0}\n", Util.GetCreateDate());
                string line04 = string.Format("DisplayName:{0}\n", displayName);
                string line05 = string.Format("DestinationURL:{0}", url);
                // The header lines and values are normalized together, and the stream name
                // separately. CR and CR LF inside any value become LF, and the text ends with a
                // NUL character after the stream name.
                string line06 = Util.LineFeedCodeReplace(string.Format("{0}{1}{2}{3}{4}{5}", line00, line01, line02, line03, line04, line05));
                return string.Format("{0}\nStreamName:{1}\0", line06, Util.LineFeedCodeReplace(streamName));
            }
            catch { throw; }
        }
        
        /// <summary>
        /// ハッシュ生成し後ろにくっつける
        /// <param name="target">付加する先のデータ</param>
        /// </summary>
        private static void SetHashData(ref byte[] target)
        {
            try
            {
                int dataLenPre = target.Length;

                SHA512Managed sha512 = new SHA512Managed();
                byte[] hash = sha512.ComputeHash(target);
                sha512.Dispose();
                // The hash is computed before the resize, so it covers only the original bytes.
                // Resize keeps those bytes and adds room for a 4-byte length and the 64-byte hash.
                Array.Resize(ref target, target.Length + 4 + hash.Length);

                // len 0 makes JoinByte copy the whole 4-byte length; the hash copy passes its
                // length explicitly.
                target = Util.JoinByte(Util.ReverseBytes(System.BitConverter.GetBytes(hash.Length)), 0, target, (uint)dataLenPre, 0);
                target = Util.JoinByte(Util.ReverseBytes(hash), 0, target, (uint)(dataLenPre + 4), (uint)hash.Length);
            }
            catch { throw; }
        }
    }
}
