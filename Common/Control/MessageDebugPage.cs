/*
 * Builds a scrollable page with one button per message. Clicking a button raises ShowMessage with
 * the shared message box, the message's 1-based number and its matching status text, so showing
 * the message is left to whichever handler subscribes.
 */
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.Tools;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// ツールのすべてのメッセージを一覧し、選んだものを表示して確認するページ
    /// </summary>
    public class MessageDebugPage : Page
    {
        /// <summary>メッセージを表示する(msgCode はメッセージの番号、1から)</summary>
        public delegate MessageBoxResult ShowMessageDelegate(MessageBoxEx msgBoxEx, int msgCode, string statusMessage);

        /// <summary>メッセージの表示を求める</summary>
        public event ShowMessageDelegate ShowMessage;

        /// <summary>
        /// メッセージの一覧を作成する
        /// </summary>
        /// <param name="msgBoxEx">表示に使うメッセージボックス</param>
        /// <param name="messages">メッセージ(番号の順)</param>
        /// <param name="statusMessages">メッセージに添える状態(null 可)</param>
        public MessageDebugPage(MessageBoxEx msgBoxEx, string[] messages, string[] statusMessages)
        {
            StackPanel list = new StackPanel { Name = "Control_StackPanel_Messages", Margin = new Thickness(8) };
            for (int i = 0; i < messages.Length; i++)
            {
                // Codes are 1-based: the message at index 0 gets code 1 and is labelled "1: ...".
                // The loop-local copy gives each click handler its own code.
                int msgCode = i + 1;
                // Status text is optional: a null array, or one shorter than messages, yields null
                // for the entries it lacks.
                string statusMessage = statusMessages == null || i >= statusMessages.Length ? null : statusMessages[i];
                Button button = new Button
                {
                    Content = msgCode + ": " + messages[i],
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0, 0, 0, 4)
                };
                // With no subscriber the click does nothing.
                button.Click += (sender, e) => this.ShowMessage?.Invoke(msgBoxEx, msgCode, statusMessage);
                list.Children.Add(button);
            }
            this.Content = new ScrollViewer { Content = list };
        }
    }
}
