/*
 * Static helpers for the model: byte-array slicing and placement at offsets, byte order for the
 * file format, line-ending normalization, a minute-resolution timestamp, and a scan for .pub files
 * at the roots of ready fixed or removable drives. Of the byte helpers, only ReverseBytes works on
 * the array it is given; the others return new arrays.
 */
using System;
using System.Collections;
using System.IO;

namespace StreamingSettingTransfer.Model
{
    /// <summary>
    /// 共通ユーティリティクラス
    /// </summary>
    public class Util
    {
        /// <summary>
        /// インスタンス生成不要クラス
        /// </summary>
        private Util()
        {
            ;
        }
        
        /// <summary>
        /// 対象バイト列から任意のバイト列を取得
        /// <param name="data">取得元</param>
        /// <param name="startPos">取得開始位置</param>
        /// <param name="len">取得長さ</param>
        /// <return>取得結果</return>
        /// </summary>
        public static byte[] GetPartByte(byte[] data, uint startPos, uint len)
        {
            try
            {
                // Array.Copy throws when startPos plus len runs past the end of data, which is how
                // a truncated key file fails in ParseKeyData.
                byte[] target = new byte[len];
                Array.Copy(data, startPos, target, 0, len);
                return target;
            }
            catch { throw; }
        }
        
        /// <summary>
        /// 現在時刻をyyyyMMddHHmmで取得(ローカル時刻)
        /// </summary>
        public static string GetCreateDate()
        {
            try
            {
                // Produces twelve digits from local time: a four-digit year, then two digits each
                // for month, day, hour and minute.
                System.DateTime dt = System.DateTime.Now;
                return string.Format("{0}{1}{2}{3}{4}",
                    dt.Year.ToString("D4"),
                    dt.Month.ToString("D2"),
                    dt.Day.ToString("D2"),
                    dt.Hour.ToString("D2"),
                    dt.Minute.ToString("D2"));
            }
            catch { throw; }
        }
        
        /// <summary>
        /// 改行コード(CRLF or CR)　→　LFに変換
        /// <param name="target">変換対象文字列</param>
        /// <return>変換結果</return>
        /// </summary>
        public static string LineFeedCodeReplace(string target)
        {
            // CR LF is replaced before lone CR; in the other order each CR LF would become two
            // LFs.
            return target.Replace("\r\n", "\n").Replace("\r", "\n");
        }
        
        /// <summary>
        /// 任意の位置へバイト列結合
        /// <param name="source">結合対象バイト列</param>
        /// <param name="startPos">開始位置</param>
        /// <param name="destination">結合先バイト列</param>
        /// <param name="joinPos">結合場所</param>
        /// <param name="len">結合長さ</param>
        /// <return>結合完了バイト列</return>
        /// </summary>
        public static byte[] JoinByte(byte[] source, uint startPos, byte[] destination, uint joinPos, uint len = 0)
        {
            try
            {
                // 長さ未指定(0)の場合はsource全体を結合
                uint setLen = (len == 0? (uint)source.Length : len);

                // destination itself stays unchanged, and the result has its length. Array.Copy
                // throws if the copied span does not fit at joinPos.
                byte[] target = new byte[destination.Length];
                Array.Copy(destination, 0, target, 0, destination.Length);
                Array.Copy(source, startPos, target, joinPos, setLen);

                return target;
            }
            catch { throw; }
        }
        
        /// <summary>
        /// Streaming Setting Transferで使用する公開鍵ファイルのパスを取得
        /// <return>Streaming Setting Transferで使用する公開鍵ファイルのパス</return>
        /// </summary>
        public static ArrayList GetKeyPathList()
        {
            // GetLogicalDrives returns root paths such as E:\, so only files directly at each
            // drive root are listed.
            return Util.GetFilePathList(System.IO.Directory.GetLogicalDrives(), "*.pub");
        }
        
        /// <summary>
        /// ドライブ配下のファイル一覧を取得
        /// <param name="fileName">検索ファイル名</param>
        /// <return>Streaming Setting Transferで使用する公開鍵ファイルのパス</return>
        /// </summary>
        public static ArrayList GetFilePathList(string[] directories, string fileName)
        {
            try
            {
                var targetList = new ArrayList();

                foreach (var item in directories)
                {
                    // リムーバブルディスクか
                    if (IsRemovable(item.Substring(0, 1)))
                    {
                        var fileList = System.IO.Directory.EnumerateFiles(item, fileName);

                        foreach (var file in fileList)
                        {
                            targetList.Add(file);
                        }
                    }
                }

                return targetList;
            }
            catch { throw; }
        }

        /// <summary>
        /// 指定したドライブがリムーバブルディスクかを判定
        /// <param name="driveName">ドライブネーム</param>
        /// <return>リムーバブルディスクの場合true</return>
        /// </summary>
        private static bool IsRemovable(string driveName)
        {
            try
            {
                if (String.IsNullOrEmpty(driveName))
                {
                    return false;
                }

                foreach (var item in System.IO.DriveInfo.GetDrives())
                {
                    // Drives that are not ready, such as an empty card reader, are skipped. The
                    // given letter is compared with the upper-cased first letter of each drive
                    // name.
                    if (item.IsReady && driveName.Equals(item.Name.Substring(0, 1).ToUpper()))
                    {
                        // Fixed drives count as well as removable ones, so network, optical and
                        // RAM drives are left out.
                        if (item.DriveType == System.IO.DriveType.Fixed || item.DriveType == System.IO.DriveType.Removable)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch { throw; }
        }
        
        /// <summary>
        /// バイト列の反転
        /// <param name="bytes">反転対象バイト列</param>
        /// <return>反転済みバイト列</return>
        /// </summary>
        public static byte[] ReverseBytes(byte[] bytes)
        {
            try
            {
                // リトルエンディアン環境ならそのまま返却
                if (!BitConverter.IsLittleEndian)
                {
                    // Reverses in place, and only on a big-endian machine; the same array is
                    // returned either way. For BitConverter output this gives little-endian bytes
                    // on every machine.
                    Array.Reverse(bytes);
                }

                return bytes;
            }
            catch { throw; }
        }
    }
}
