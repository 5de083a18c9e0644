/*
 * Builds the App, makes a new NavigationWindow its main window, shows it and then runs the
 * application.
 */
using System;
using System.Windows.Navigation;

namespace Selnevel.AdminTool.ViewRestrict
{
    /// <summary>
    /// デスクトップでの起動: ブラウザの代わりに NavigationWindow をメインウィンドウにしてアプリケーションを実行する
    /// 接続先のカメラはコマンドライン引数で指定する(ConnectionData)。
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// メインウィンドウを作ってアプリケーションを実行する
        /// </summary>
        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.MainWindow = new NavigationWindow();
            app.MainWindow.Show();
            // Run blocks on the UI message loop until the application shuts down, so nothing after
            // it runs while the window is open.
            app.Run();
        }
    }
}
