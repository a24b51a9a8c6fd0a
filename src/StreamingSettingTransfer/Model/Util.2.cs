/*
 * Static helpers for the model classes: slicing and pasting byte arrays, formatting timestamps and
 * line breaks, adjusting for host byte order, and scanning drives for *.pub files. The private
 * constructor prevents instances.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace StreamingSettingTransfer.Model
{
	// <summary>
	// 各モデルクラスに必要な汎用的関数を含んだクラス。
    // </summary>
	public class Util
    {
		private Util()
		{
		}

        ///<summary>byte配列から一部を複製して取得する。 </summary>
        ///<param name="data">複製対象のデータ</param>
        ///<param name="startPos">複製開始位置</param> 
        ///<param name="len">複製の長さ </param> 
        ///<returns>複製データ</returns>
        public static byte[] GetPartByte(byte[] data, uint startPos, uint len)
        {
            try
            {
                // Throws if startPos + len runs past the end of data; len 0 gives an empty array.
                byte[] part = new byte[len];
                Array.Copy(data, startPos, part, 0, len);
                return part;
            }
            catch
            {
                throw;
            }
        }

        
        /// <summary>作成日を取得する</summary>
        /// <returns>作成日</returns>
        public static string GetCreateDate()
        {
            try
            {
                // Local time as twelve digits (year, month, day, hour, minute) with no separators;
                // seconds are dropped.
                DateTime dt = DateTime.Now;
                return string.Format("{0}{1}{2}{3}{4}",
                    dt.Year.ToString("D4"), dt.Month.ToString("D2"),
                    dt.Day.ToString("D2"), dt.Hour.ToString("D2"),
                    dt.Minute.ToString("D2"));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>改行コードをLFに置換する</summary>
        /// <param name="target">置換を行う対象の文字列</param>
        /// <returns>CRLFをLFに置換したもの</returns>
		public static string LineFeedCodeReplace(string target)
        {
			// CRLF must be replaced first, because replacing lone CR first would turn each CRLF
			// into two LFs; a null target throws.
			return target.Replace("\r\n", "\n").Replace("\r", "\n");
        }

		/// <summary>コピー先のバイトを結合する</summary>
		/// <param name="source">コピーするbyte配列</param>
		/// <param name="startPos">コピー開始位置</param>
		/// <param name="destination">貼り付け先のbyte配列</param>
		/// <param name="joinPos">貼り付け位置</param>
		/// <returns>コピー先のバイトをjoinPosから文字列を挿入する</returns>
		public static byte[] JoinByte(byte[] source, uint startPos, byte[] destination,
			uint joinPos,uint len = 0)
		{
			try
			{
				// destination itself is never changed: the method copies it and writes copyLen
				// bytes of source, starting at startPos, into the copy at joinPos. The result has
				// the same length as destination, and the copy throws if the written bytes would
				// run past its end; len 0 means the whole source.
				uint copyLen = (len == 0) ? (uint)source.Length : len;
				byte[] bytes = new byte[destination.Length];
				Array.Copy(destination, 0, bytes, 0, destination.Length);
				Array.Copy(source, startPos, bytes, joinPos, copyLen);

				return bytes;
			}
			catch
			{
				throw;
			}
		}
        /// <summary>
        /// パス一覧を返す
        /// </summary>
        /// <returns>PubKey保存場所のパス一覧</returns>
        public static ArrayList GetKeyPathList()
        {
			// Only the top directory of each drive is searched, because EnumerateFiles without a
			// search option does not recurse.
			return GetFilePathList(Directory.GetLogicalDrives(), "*.pub");
        }
        /// <summary>
        /// 指定ドライブにある指定ファイル一覧を返す
        /// </summary>
        /// <param name="directories">スキャン対象ドライブ(配列)</param>
        /// <param name="fileName">指定ファイル名(*.XXXX)の書式</param>
        /// <returns>指定ファイル一覧</returns>
        public static ArrayList GetFilePathList(string[] directories, string fileName)
        {
            try
            {
                var files = new ArrayList();

                foreach (var drive in directories)
                {
                    // A drive is skipped unless its first character matches a ready fixed or
                    // removable drive.
                    if (!IsRemovable(drive.Substring(0, 1))) { continue; }
                    foreach (var filePath in Directory.EnumerateFiles(drive, fileName))
                    {
                        files.Add(filePath);
                    }
                }

                return files;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>ドライブ種別チェック</summary>
        /// <param name="driveName">ドライブ名</param>
        /// <returns>固定ドライブまたはリムーバブルならTrue</returns>
        private static bool IsRemovable(string driveName)
        {
            try
            {
                if (string.IsNullOrEmpty(driveName)) { return false; }

                foreach (var di in DriveInfo.GetDrives())
                {
                    // Only the first character is compared, against the uppercased DriveInfo name,
                    // and drives that are not ready are passed over.
                    if (di.IsReady && driveName.Equals(di.Name.Substring(0, 1).ToUpper()))
                    {
                        if (di.DriveType == DriveType.Fixed ||
                            di.DriveType == DriveType.Removable)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Reverses the array in place only on big-endian hosts and always returns the same array,
        /// so BitConverter output passed through it comes out little-endian on any host.
        /// </summary>
        public static byte[] ReverseBytes(byte[] bytes)
        {
            try
            {
                if (!BitConverter.IsLittleEndian) { Array.Reverse(bytes); }
                return bytes;
            }
            catch
            {
				throw;
            }
        }
    }
}
