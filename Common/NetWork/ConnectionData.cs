/*
 * Holds the camera host, credentials, connection type and camera type, built either from
 * command-line arguments or by copying a process-wide instance stored with SetConnectionData. The
 * parameterless constructor chooses between the two: while nothing is stored it parses
 * Environment.GetCommandLineArgs, and afterwards it passes null and copies the stored values.
 * Every string property starts as empty rather than null.
 */
using System;

namespace Selnevel.Common.NetWork
{
    /// <summary>
    /// 接続先カメラの情報
    /// 起動時のコマンドライン引数 "ホスト名[:ポート] [ユーザー名 [パスワード]] [/ssl] [/type:カメラ種別]" から読み込む(知らないカメラ種別は VBS のまま)
    /// </summary>
    public class ConnectionData
    {
        #region 列挙型

        /// <summary>カメラ種別(VBS が通常の起動、他はメッセージ確認画面を開く)</summary>
        public enum CameraType
        {
            /// <summary>
            /// VBS is the enum's default value, so a missing or unknown /type leaves the camera
            /// type as VBS.
            /// </summary>
            VBS,
            VBHttp,
            Network_Camera,
            CameraDebug
        }

        /// <summary>接続方式</summary>
        public enum ConnectionType
        {
            /// <summary>
            /// NonSSL is another name for HTTP (0), the default when /ssl is absent.
            /// </summary>
            HTTP = 0,
            NonSSL = HTTP,
            SSL = 1
        }

        #endregion

        /// <summary>SetConnectionData で確定した接続情報(未確定なら null)</summary>
        private static ConnectionData current;

        #region プロパティ

        /// <summary>ホスト名[:ポート](不明なら空)</summary>
        public string HostName { get; set; }

        /// <summary>ウィンドウタイトルに表示するホスト名</summary>
        public string HostNameForWindowTitle
        {
            get { return this.HostName; }
        }

        /// <summary>接続方式</summary>
        public ConnectionType ConnectType { get; set; }

        /// <summary>カメラ種別</summary>
        public CameraType CamType { get; set; }

        /// <summary>ユーザー名</summary>
        public string UserName { get; set; }

        /// <summary>パスワード</summary>
        public string Password { get; set; }

        /// <summary>プロキシのユーザー名</summary>
        public string ProxyUserName { get; set; }

        /// <summary>プロキシのパスワード</summary>
        public string ProxyPassword { get; set; }

        #endregion

        /// <summary>
        /// 現在の接続情報を取得する(確定した接続情報、なければコマンドライン引数)
        /// </summary>
        public ConnectionData()
            : this(current == null ? Environment.GetCommandLineArgs() : null)
        {
        }

        /// <summary>
        /// コマンドライン引数(先頭はプログラム名)から接続情報を作成する
        /// </summary>
        /// <param name="commandLineArgs">コマンドライン引数(null なら確定した接続情報を写す)</param>
        public ConnectionData(string[] commandLineArgs)
        {
            // Strings are set to empty first so that a short argument list leaves no property
            // null.
            this.HostName = string.Empty;
            this.UserName = string.Empty;
            this.Password = string.Empty;
            this.ProxyUserName = string.Empty;
            this.ProxyPassword = string.Empty;
            // A null list means copy the stored instance, so this path needs SetConnectionData to
            // have run first, because Copy reads the source's properties.
            if (commandLineArgs == null)
            {
                this.Copy(current);
                return;
            }

            int position = 0;
            // Index 0 is the program name and is skipped. Options may appear anywhere and do not
            // advance the position, so "tool.exe /ssl hostA user1 pw" gives HostName hostA,
            // UserName user1, Password pw and SSL.
            for (int i = 1; i < commandLineArgs.Length; i++)
            {
                string arg = commandLineArgs[i];
                if (arg.Equals("/ssl", StringComparison.OrdinalIgnoreCase))
                {
                    this.ConnectType = ConnectionType.SSL;
                }
                else if (arg.StartsWith("/type:", StringComparison.OrdinalIgnoreCase))
                {
                    CameraType type;
                    // Parsing ignores case and also accepts numbers, so /type:1 gives VBHttp;
                    // IsDefined rejects numbers with no name, such as /type:9.
                    if (Enum.TryParse(arg.Substring(6), true, out type) && Enum.IsDefined(typeof(CameraType), type))
                    {
                        this.CamType = type;
                    }
                }
                else if (position == 0)
                {
                    this.HostName = arg;
                    position++;
                }
                else if (position == 1)
                {
                    this.UserName = arg;
                    position++;
                }
                else
                {
                    // Every positional argument after the user name overwrites Password, so the
                    // last one wins.
                    this.Password = arg;
                }
            }
        }

        /// <summary>
        /// この接続情報を現在の接続情報として確定する(再ログインに成功したとき)
        /// </summary>
        public void SetConnectionData()
        {
            // An empty array parses nothing, which avoids both the command line and the null copy
            // path; copying into a new object keeps later changes to this instance out of the
            // stored one.
            current = new ConnectionData(new string[0]);
            current.Copy(this);
        }

        /// <summary>
        /// 別の接続情報の値を写す
        /// </summary>
        private void Copy(ConnectionData source)
        {
            this.HostName = source.HostName;
            this.ConnectType = source.ConnectType;
            this.CamType = source.CamType;
            this.UserName = source.UserName;
            this.Password = source.Password;
            this.ProxyUserName = source.ProxyUserName;
            this.ProxyPassword = source.ProxyPassword;
        }
    }
}
