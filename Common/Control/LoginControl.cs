/*
 * Provides a login form drawn over the page, with fields for host, port, SSL, user, password and
 * proxy credentials. The form stays collapsed until Open makes it visible. Open can refill it from
 * a new ConnectionData or keep what was typed before. OK and Cancel hide it and raise Closed with
 * the choice, and the caller then reads the entered values through the read-only properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Selnevel.Common.NetWork;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// ページの上に重ねて表示するカメラへのログイン(ホスト、ポート、SSL、ユーザー、パスワード、プロキシ)
    /// Open までは表示しない。
    /// </summary>
    public class LoginControl : UserControl
    {
        /// <summary>閉じたことの通知</summary>
        /// <param name="isOK">OK で閉じたか</param>
        public delegate void ClosedDelegate(bool isOK);

        /// <summary>閉じた</summary>
        public event ClosedDelegate Closed;

        /// <summary>ホスト名</summary>
        private readonly TextBox hostName = new TextBox();

        /// <summary>ポート番号</summary>
        private readonly TextBox portNumber = new TextBox();

        /// <summary>SSLを使うか</summary>
        private readonly CheckBox useSSL = new CheckBox();

        /// <summary>ユーザー名</summary>
        private readonly TextBox userName = new TextBox();

        /// <summary>パスワード</summary>
        private readonly PasswordBox password = new PasswordBox();

        /// <summary>プロキシのユーザー名</summary>
        private readonly TextBox proxyUserName = new TextBox();

        /// <summary>プロキシのパスワード</summary>
        private readonly PasswordBox proxyPassword = new PasswordBox();

        /// <summary>
        /// 入力欄と OK・キャンセルのボタンを作り、閉じた状態にする
        /// </summary>
        public LoginControl()
        {
            // The control starts collapsed, so it takes no space and receives no input until Open.
            this.Visibility = Visibility.Collapsed;
            Grid form = new Grid { Name = "Control_Grid_Login", Margin = new Thickness(16) };
            form.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            form.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            // labels and fields are parallel arrays: entry i of each forms grid row i, so both
            // must keep the same length and order.
            string[] labels = { "Common_Login_HostName", "Common_Login_PortNumber", "Common_Login_UseSSL", "Common_Login_UserName", "Common_Login_Password", "Common_Login_ProxyUserName", "Common_Login_ProxyPassword" };
            FrameworkElement[] fields = { this.hostName, this.portNumber, this.useSSL, this.userName, this.password, this.proxyUserName, this.proxyPassword };
            for (int i = 0; i < fields.Length; i++)
            {
                form.RowDefinitions.Add(new RowDefinition());
                Label label = new Label();
                label.SetResourceReference(ContentControl.ContentProperty, labels[i]);
                Grid.SetRow(label, i);
                fields[i].Margin = new Thickness(2);
                Grid.SetRow(fields[i], i);
                // Labels stay in column 0, which is Auto width, and each input goes in column 1,
                // which is 200 pixels wide.
                Grid.SetColumn(fields[i], 1);
                form.Children.Add(label);
                form.Children.Add(fields[i]);
            }
            // IsDefault makes Enter press OK and IsCancel makes Escape press Cancel while focus is
            // inside the form.
            Button ok = new Button { MinWidth = 80, Margin = new Thickness(4), IsDefault = true };
            ok.SetResourceReference(ContentControl.ContentProperty, "Common_Button_OK");
            ok.Click += (sender, e) => this.Close(true);
            Button cancel = new Button { MinWidth = 80, Margin = new Thickness(4), IsCancel = true };
            cancel.SetResourceReference(ContentControl.ContentProperty, "Common_Button_Cancel");
            cancel.Click += (sender, e) => this.Close(false);
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            // One more row at index fields.Length (7) holds the buttons, spanning both columns and
            // aligned right.
            form.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(buttons, fields.Length);
            Grid.SetColumnSpan(buttons, 2);
            form.Children.Add(buttons);
            // An outer grid with black at alpha 128 out of 255 covers the page behind the form and
            // dims it. The white border holding the form is centered on it.
            this.Content = new Grid
            {
                Background = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)),
                Children = { new Border { Background = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Child = form } }
            };
        }

        #region プロパティ

        /// <summary>ポートとプロキシの欄がある版か</summary>
        public bool IsProxyAuthVersion
        {
            // The property always returns true.
            get { return true; }
        }

        /// <summary>ホスト名</summary>
        public string HostName { get { return this.hostName.Text; } }

        /// <summary>ポート番号</summary>
        public string PortNumber { get { return this.portNumber.Text; } }

        /// <summary>SSL を使うか</summary>
        public bool IsUseSSL { get { return this.useSSL.IsChecked == true; } }

        /// <summary>ユーザー名</summary>
        public string UserName { get { return this.userName.Text; } }

        /// <summary>パスワード</summary>
        public string Password { get { return this.password.Password; } }

        /// <summary>プロキシのユーザー名</summary>
        public string ProxyUserName { get { return this.proxyUserName.Text; } }

        /// <summary>プロキシのパスワード</summary>
        public string ProxyPassword { get { return this.proxyPassword.Password; } }

        #endregion

        /// <summary>
        /// 入力した値のまま開く
        /// </summary>
        public void Open()
        {
            // Reopens the form without touching its fields, so values typed earlier, for example
            // before a failed login, stay in place.
            this.Open(false);
        }

        /// <summary>
        /// 開く
        /// </summary>
        /// <param name="isInitialize">真なら現在の接続情報を入れて開く(パスワードは空)</param>
        public void Open(bool isInitialize)
        {
            if (isInitialize)
            {
                ConnectionData current = new ConnectionData();
                // The host name may carry a port after a colon. "cam:8080" gives host "cam" and
                // port "8080", while plain "cam" gets "443" for an SSL connection and "80"
                // otherwise. Only the parts before the second colon are used.
                string[] host = current.HostName.Split(':');
                this.hostName.Text = host[0];
                this.portNumber.Text = host.Length > 1 ? host[1] : current.ConnectType == ConnectionData.ConnectionType.SSL ? "443" : "80";
                this.useSSL.IsChecked = current.ConnectType == ConnectionData.ConnectionType.SSL;
                this.userName.Text = current.UserName;
                // Both password boxes are emptied each time the form is refilled, so the user must
                // type them again.
                this.password.Password = string.Empty;
                this.proxyUserName.Text = current.ProxyUserName;
                this.proxyPassword.Password = string.Empty;
            }
            this.Visibility = Visibility.Visible;
            // Focus goes to the password box, since the other fields are usually already filled
            // in.
            this.password.Focus();
        }

        /// <summary>
        /// 閉じて、OK で閉じたかを知らせる
        /// </summary>
        private void Close(bool isOK)
        {
            // The form is hidden before Closed is raised, so a handler sees it closed and can call
            // Open again to show it.
            this.Visibility = Visibility.Collapsed;
            this.Closed?.Invoke(isOK);
        }
    }
}
