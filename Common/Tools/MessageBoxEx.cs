/*
 * Wraps WPF message boxes so that callers on any thread get them shown on the UI thread; every
 * call goes through Invoke, which returns the pressed button. Besides the modal boxes it keeps at
 * most one modeless window in the modeless field. ShowModeless closes the previous window before
 * creating another, and HideModeless and HideAll close it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// ツールのメッセージボックス(どのスレッドから呼んでもUIスレッドで表示する)
    /// </summary>
    public class MessageBoxEx
    {
        /// <summary>表示中のモードレスのメッセージ</summary>
        private Window modeless;

        /// <summary>タイトル</summary>
        public string Caption { get; set; }

        /// <summary>
        /// メッセージを表示し、押されたボタンを返す
        /// </summary>
        public MessageBoxResult Show(string message, MessageBoxButton button, MessageBoxImage image)
        {
            return Invoke(() => MessageBox.Show(message, this.Caption, button, image));
        }

        /// <summary>
        /// メッセージを最前面に表示し、押されたボタンを返す
        /// </summary>
        public MessageBoxResult ShowTopMost(string message, MessageBoxButton button, MessageBoxImage image)
        {
            // DefaultDesktopOnly shows the box on the active desktop as a topmost window with no
            // owner.
            return Invoke(() => MessageBox.Show(message, this.Caption, button, image, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly));
        }

        /// <summary>
        /// 例外の情報を添えてメッセージを表示する
        /// </summary>
        public MessageBoxResult ShowExcept(string message, MessageBoxImage image, string errorInfo)
        {
            // The two new lines leave a blank line between the message and errorInfo.
            return this.Show(message + Environment.NewLine + Environment.NewLine + errorInfo, MessageBoxButton.OK, image);
        }

        /// <summary>
        /// 操作を妨げないメッセージを表示する(前のものは閉じる)
        /// </summary>
        public void ShowModeless(string message, MessageBoxButton button, MessageBoxImage image)
        {
            Invoke(() =>
            {
                // This runs on the UI thread inside the outer Invoke, so the nested Invoke sees
                // CheckAccess true and runs directly.
                this.HideModeless();
                Button close = new Button { Content = "OK", MinWidth = 80, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right, IsDefault = true };
                StackPanel panel = new StackPanel { Margin = new Thickness(12) };
                panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 480 });
                panel.Children.Add(close);
                // When a main window exists it becomes the owner, so the message stays above it
                // without blocking input to it.
                this.modeless = new Window
                {
                    Title = this.Caption,
                    Content = panel,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    Owner = Application.Current == null ? null : Application.Current.MainWindow
                };
                close.Click += (sender, e) => this.HideModeless();
                this.modeless.Show();
                // The result only fits Invoke's Func signature; no button result is reported to
                // the caller.
                return MessageBoxResult.None;
            });
        }

        /// <summary>
        /// モードレスのメッセージを閉じる
        /// </summary>
        public void HideModeless()
        {
            Invoke(() =>
            {
                if (this.modeless != null)
                {
                    this.modeless.Close();
                    // Clearing the field turns later HideModeless or HideAll calls into no-ops
                    // until another window is shown.
                    this.modeless = null;
                }
                return MessageBoxResult.None;
            });
        }

        /// <summary>
        /// 閉じることのできるメッセージをすべて閉じる
        /// </summary>
        public void HideAll()
        {
            this.HideModeless();
        }

        /// <summary>
        /// UIスレッドで処理する
        /// </summary>
        private static MessageBoxResult Invoke(Func<MessageBoxResult> show)
        {
            // Without an Application, the current thread's dispatcher is used, so the work runs on
            // the caller's thread.
            Dispatcher dispatcher = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
            // On the UI thread show runs directly; from another thread Invoke blocks until the UI
            // thread has run it, then returns its result.
            return dispatcher.CheckAccess() ? show() : dispatcher.Invoke(show);
        }
    }
}
