/*
 * Holds the input state of the window that writes an encrypted streaming-settings file, and
 * performs the write. Each text property accepts a value only when it passes its own character
 * check, then raises a change notification and recomputes IsEnableCreateFile. The constructor
 * fills the key combo box with key files found on drive roots. CreateFile reads the selected key
 * path, derives the output path from it and the preset number, asks before overwriting, has
 * SSTData build the bytes and reports the outcome in a dialog.
 */
using StreamingSetterTransfer;
using StreamingSettingTransfer.Model;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace StreamingSettingTransfer
{
    /// <summary>
    /// メインビューモデル
    /// </summary>
    public class MainViewModel : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// Owner of the dialogs while the window is loaded. The constructor sets it before
        /// ReloadFileList runs, because that method's error path reads it.
        /// </summary>
        private MainView _view = null;
        private string _publicKey = "";
        private string _presetNo = "";
        /// <summary>
        /// Starts non-empty, so the create button needs only a key, a preset number and a URL to
        /// become enabled.
        /// </summary>
        private string _displayName = "SETTING";
        private string _destinationURL = "";
        private string _streamName = "";
        private bool _isEnableCreateFile = false;

        /// <summary>
        /// 起動元画面からコンポーネント取得
        /// </summary>
        public System.Windows.Controls.ComboBox PublicKeyBox = null;

        /// <summary>
        /// 公開鍵ファイルパス
        /// </summary>
        public string PublicKey
        {
            get { return _publicKey; }
            set
            {
                _publicKey = value;
                this.OnPropertyChanged("PublicKey");
                this.UpdateIsEnableCreateFile();
            }
        }
        
        /// <summary>
        /// プリセット番号
        /// </summary>
        public string PresetNo
        {
            get { return _presetNo; }
            set
            {
                // All is true for an empty string, so clearing the field is accepted. A value with
                // any non-numeric character is dropped without notification, keeping the previous
                // number.
                if (value.All(e => char.IsNumber(e)))
                {
                    _presetNo = value;
                    this.OnPropertyChanged("PresetNo");
                    this.UpdateIsEnableCreateFile();
                }
            }
        }
        
        /// <summary>
        /// 表示名
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                try
                {
                    // 変更内容が許可文字列のみで構成されている場合のみ変更を反映する
                    if (Regex.IsMatch(value, @"^[a-zA-Z0-9!#$%&'()*+,\-./;:<=>?@\[\]~]*$"))
                    {
                        _displayName = value;
                        this.OnPropertyChanged("DisplayName");
                        this.UpdateIsEnableCreateFile();
                    }
                }
                catch
                {
                    // 元ダイアログのオーナー設定不要
                    var view = new ErrorView();
                    view.ShowDialog();
                }
            }
        }
        
        /// <summary>
        /// ストリームキー
        /// </summary>
        public string StreamName
        {
            get { return _streamName; }
            set
            {
                try
                {
                    // 変更内容が許可文字列のみで構成されている場合のみ変更を反映する
                    if (Regex.IsMatch(value, @"^[a-zA-Z0-9!#$%&'()*+,\-./;:<=>?@\[\]_~]*$"))
                    {
                        _streamName = value;
                        this.OnPropertyChanged("StreamName");
                        this.UpdateIsEnableCreateFile();
                    }
                }
                catch
                {
                    // 上記で二度出しているので省略
                }
            }
        }
        
        /// <summary>
        /// RTMP URL
        /// </summary>
        public string DestinationURL
        {
            get { return _destinationURL; }
            set
            {
                try
                {
                    // 変更内容が許可文字列のみで構成されている場合のみ変更を反映する
                    if (Regex.IsMatch(value, @"^[a-zA-Z0-9!#$%&'()*+,\-./;:<=>?@\[\]_~]*$"))
                    {
                        _destinationURL = value;
                        this.OnPropertyChanged("DestinationURL");
                        this.UpdateIsEnableCreateFile();
                    }
                }
                catch
                {
                    // 上記で二度出しているので省略
                }
            }
        }
        
        /// <summary>
        /// ファイル作成ボタン押下状態
        /// </summary>
        public bool IsEnableCreateFile
        {
            get { return _isEnableCreateFile; }
            set
            {
                _isEnableCreateFile = value;
                this.OnPropertyChanged("IsEnableCreateFile");
            }
        }

        /// <summary>
        /// エラーイベントハンドラー
        /// </summary>
        public event System.EventHandler<System.EventArgs> ErrorEvent;


        /// <summary>
        /// ファイル作成ロジック
        /// <param name="sender">イベントを発行したオブジェクト</param>
        /// <param name="e">イベントデータを格納しているインスタンス</param>
        /// </summary>
        public void CreateFile(object sender, RoutedEventArgs e)
        {
            bool overWriteFlag = true;                      // 上書きフラグ
            // The key path comes from the combo box selection, not from the PublicKey property.
            string pubKeyPath = PublicKeyBox.SelectedItem.ToString();     // 公開鍵パス
            bool fileCreateResult = true;                   // ファイル作成結果
            string outFilePath = "";                        // ファイル出力先パス

            // ファイル出力先パス決定
            try
            {
                // If building the path fails, for example int.Parse on an empty preset number, the
                // method shows an error dialog and ends before any file is touched.
                outFilePath = this.MakeOutputFilePath(pubKeyPath);
            }
            catch
            {
                var view = new ErrorView();
                // Owner is set only while the window is loaded, since WPF refuses a window that
                // has not been shown as a dialog owner.
                if (_view.IsLoaded)
                {
                    view.Owner = _view;
                }
                view.ShowDialog();
                return;
            }

            // 上書きチェック
            if (File.Exists(outFilePath))
            {
                // ファイルが存在していた場合

                try
                {
                    var view = new OverWriteView(outFilePath);
                    if (_view.IsLoaded)
                    {
                        view.Owner = _view;
                    }
                    // ShowDialog returns null when the dialog closes without a result, and that
                    // case exits like a refusal.
                    bool? result = view.ShowDialog();
                    switch (result)
                    {
                        case false:
                            // ファイル出力ダイアログで撤回が選択された場合は処理を抜ける
                            // 本質的にはNOP
                            return;
                        case true:
                            // ファイル出力ダイアログで承認が選択された場合は続行
                            // 上書きフラグは上書き承認のまま
                            break;
                        default:
                            return;
                    }
                }
                catch
                {
                }
            }

            // ファイル出力
            try
            {
                // FileMode.Create truncates an existing file, which is why the overwrite question
                // comes first and the data is made before the file is opened.
                var data = SSTData.MakeOutputData(DisplayName, DestinationURL, StreamName, pubKeyPath);
                using (var stream = new FileStream(outFilePath, FileMode.Create))
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            catch
            {
                // Any failure while building the data or writing the file, such as a hash mismatch
                // in the key file, is reported through the completion dialog's false result.
                fileCreateResult = false;
            }

            // ファイル出力完了ダイアログ表示判断
            var fileCreateView = new CreateFileView(fileCreateResult, outFilePath);
            if (_view.IsLoaded)
            {
                fileCreateView.Owner = _view;
            }
            fileCreateView.ShowDialog();
        }

        /// <summary>
        /// メインビューモデルコンストラクタ
        /// <param name="comboBox">起動元画面のコンボボックス</param>
        /// <param name="view">起動元画面のビュー</param>
        /// </summary>
        public MainViewModel(System.Windows.Controls.ComboBox comboBox, MainView view)
        {
            // 起動元画面のコンポーネント取得
            this.PublicKeyBox = comboBox;
            this._view = view;
            this.ReloadFileList();
        }
        
        /// <summary>
        /// 公開鍵ファイルの再取得
        /// </summary>
        public void ReloadFileList()
        {
            try
            {
                // The list is cleared before the scan. A failure part way through leaves only the
                // paths added so far, followed by the error dialog.
                this.PublicKeyBox.Items.Clear();
                var list = Util.GetKeyPathList();
                foreach (var item in list)
                {
                    this.PublicKeyBox.Items.Add(item);
                }
            }
            catch
            {
                var view = new ErrorView();
                if (_view.IsLoaded)
                {
                    view.Owner = _view;
                }
                view.ShowDialog();
            }
        }

        /// <summary>
        /// ファイル作成ボタン情報活性判定
        /// </summary>
        private void UpdateIsEnableCreateFile()
        {
            try
            {
                string pubKey = this.PublicKey ?? String.Empty;
                // StreamName is not required; PublicKey, PresetNo, DisplayName and DestinationURL
                // must each be non-empty. The catch absorbs a null in the last three and leaves
                // the previous enabled state.
                this.IsEnableCreateFile =
                    pubKey.Any() &&
                    this.PresetNo.Any() &&
                    this.DisplayName.Any() &&
                    this.DestinationURL.Any();
            }
            catch
            {
                ;
            }
        }
        
        /// <summary>
        /// 出力先パス作成
        /// <param name="keyPath">公開鍵ファイルパス</param>
        /// </summary>
        private string MakeOutputFilePath(string keyPath)
        {
            try
            {
                // Directory and file name are joined without a separator. For the root-level paths
                // the key list supplies, E:\abc.pub gives E:\ plus abc, and a preset number of 007
                // parses to 7, so the result is E:\abc_setting7.rtmp.
                string baseFileName = Path.GetDirectoryName(keyPath) + Path.GetFileNameWithoutExtension(keyPath);
                return string.Format("{0}_setting{1}.rtmp", baseFileName, int.Parse(this.PresetNo));
            }
            catch { throw; }
        }
    }
}
