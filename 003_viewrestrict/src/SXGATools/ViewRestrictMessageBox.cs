/*
 * Looks up message text in the WPF application resources, keyed by enum member names, and shows it
 * through a MessageBoxEx instance. ShowMessage trims optional status text, formats it into the
 * resource string, picks buttons and icon from the code, and then shows the box modeless, topmost
 * or modal. ShowMessageWithErrorInfo picks the icon the same way but hands extra error details to
 * ShowExcept. GetMessageList collects the resource strings for both code enums. Exceptions in
 * these methods are swallowed, so a missing resource shows nothing.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using Selnevel.SXGATools.Common.Tools;

namespace Selnevel.SXGATools.ViewRestrict
{
    /// <summary>
    /// メッセージボックスクラスエラー情報構造体
    /// </summary>
    public class ViewRestrictMessageBox
    {
        /// <summary>
        /// Each member name is also a resource key, and its prefix (Error, Warning, Information)
        /// picks the icon, so renaming a member changes both. Values count up from 1, so
        /// Error_Other is 2 and Warning_CouldNotConnect is 16.
        /// </summary>
        public enum MessageCode //各メッセージに対応したコード番号
        {
            None = 0,
            Error_OutOfMemory = 1,
            Error_Other,
            Warning_Conflict,
            Warning_ConflictInSamePC,
            Information_AdminConflict,
            Warning_CameraAuthentication,
            Error_Connection,
            Error_LoadSettings,
            Warning_Preview,
            Information_ApplySettingsWithOutsidePresetAndHome,
            Warning_ApplySettingsWithInvalidSettings,
            Warning_InsifficientPrivilege,
            Warning_CloseWithoutSaving,
            Warning_UrgedRestart,
            Error_ConnectionDestinationNotSafe,
            Warning_CouldNotConnect,
        }

        /// <summary>
        /// Limits how many newline-separated lines of status text are kept. For example, 25 lines
        /// are cut to the first 20.
        /// </summary>
        private const int MAX_STATUS_MESSAGE_NUMBER = 20;

        /// <summary>
        /// メッセージボックスの表示
        /// </summary>
        /// <param name="msgBoxEx">MessageBoxExクラスのインスタンス</param>
        /// <param name="msgCode">messageBoxの内容に応じたコード</param>
        /// <param name="statusMessage">CMD_STATUSエラーによるメッセージ</param>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, MessageCode msgCode, string statusMessage)
        {
            // Stays None when msgBoxEx is null, when anything throws, or when the box is shown
            // modeless.
            MessageBoxResult result = MessageBoxResult.None;
            if (msgBoxEx != null)
            {
                try
                {
                    // The resource string is used as a format string: {0} receives a newline and
                    // {1} receives the status text. FindResource throws for a missing key, and the
                    // catch below then returns None.
                    if (string.IsNullOrEmpty(statusMessage) == false)
                    {
                        // Only '\n' splits lines, so a trailing newline adds an empty piece that
                        // counts toward the limit of 20.
                        string[] messages = statusMessage.Split('\n');
                        if (messages.Length > MAX_STATUS_MESSAGE_NUMBER)
                        {
                            // Resizing to 20 keeps pieces 0 to 19 and drops the rest before they
                            // are joined back together.
                            Array.Resize(ref messages, MAX_STATUS_MESSAGE_NUMBER);
                            statusMessage = string.Join("\n", messages);
                        }
                    }
                    //エラーメッセージ文字列の取得
                    string cnvstr = String.Format((string)Application.Current.FindResource(msgCode.ToString()), "\n", statusMessage);

                    // MessageBoxボタンの設定
                    MessageBoxButton boxbutton;
                    switch (msgCode)
                    {
                        // These codes ask a question, so the caller reads Yes or No from the
                        // returned result.
                        case ViewRestrictMessageBox.MessageCode.Information_AdminConflict:
                        case ViewRestrictMessageBox.MessageCode.Error_ConnectionDestinationNotSafe:
                            boxbutton = MessageBoxButton.YesNo;     //はい、いいえ
                            break;
                        // OK/Cancel lets the caller back out of applying settings.
                        case ViewRestrictMessageBox.MessageCode.Information_ApplySettingsWithOutsidePresetAndHome:
                            boxbutton = MessageBoxButton.OKCancel;  //「ＯＫ」、「キャンセル」ボタン表示
                            break;
                        default:
                            boxbutton = MessageBoxButton.OK;        // OKボタン
                            break;
                    }

                    // MessageBoxアイコンの設定
                    MessageBoxImage icon = MessageBoxImage.None;
                    // The icon is chosen by name prefix, so None, which has no prefix, keeps
                    // MessageBoxImage.None.
                    if (msgCode.ToString().StartsWith("Error"))
                    {
                        icon = MessageBoxImage.Hand;                //エラーアイコン

                    }
                    else if (msgCode.ToString().StartsWith("Warning"))
                    {
                        icon = MessageBoxImage.Exclamation;         //警告アイコン
                    }
                    else if (msgCode.ToString().StartsWith("Information"))
                    {
                        icon = MessageBoxImage.Asterisk;            //インフォメーションアイコン
                    }

                    // メッセージボックスを表示
                    switch (msgCode)
                    {
                        // The modeless display returns nothing here, so result stays None for
                        // these codes.
                        case ViewRestrictMessageBox.MessageCode.Warning_Preview:
                        case ViewRestrictMessageBox.MessageCode.Warning_ApplySettingsWithInvalidSettings:
                            msgBoxEx.ShowModeless(cnvstr, boxbutton, icon);
                            break;
                        case ViewRestrictMessageBox.MessageCode.Warning_CloseWithoutSaving:
                        case ViewRestrictMessageBox.MessageCode.Warning_UrgedRestart:
                            // The result from the topmost display is returned to the caller.
                            result = msgBoxEx.ShowTopMost(cnvstr, boxbutton, icon);
                            break;
                        default:
                            result = msgBoxEx.Show(cnvstr, boxbutton, icon);
                            break;
                    }
                }
                catch (Exception)
                {
                    //何もしない
                }
            }
            // The result is None whenever no modal box returned a choice.
            return result;
        }

        /// <summary>
        /// 例外メッセージボックスを表示するクラス
        /// </summary>
        /// <param name="msgBoxEx"></param>
        /// <param name="msgCode"></param>
        /// <param name="errorInfo"></param>
        public static void ShowMessageWithErrorInfo(MessageBoxEx msgBoxEx, MessageCode msgCode, string errorInfo)
        {
            // A null msgBoxEx shows nothing and gives no error.
            if (msgBoxEx != null)
            {
                try
                {
                    // MessageBoxアイコンの設定
                    MessageBoxImage icon = MessageBoxImage.None;
                    // Uses the same prefix rule as ShowMessage to choose the icon.
                    if (msgCode.ToString().StartsWith("Error"))
                    {
                        icon = MessageBoxImage.Hand;                //エラーアイコン

                    }
                    else if (msgCode.ToString().StartsWith("Warning"))
                    {
                        icon = MessageBoxImage.Exclamation;         //警告アイコン
                    }
                    else if (msgCode.ToString().StartsWith("Information"))
                    {
                        icon = MessageBoxImage.Asterisk;            //インフォメーションアイコン
                    }
                    // Only {0}, a newline, is supplied, so a resource that uses {1} makes Format
                    // throw, and nothing is shown.
                    msgBoxEx.ShowExcept(String.Format((string)Application.Current.FindResource(msgCode.ToString()), "\n"), icon, errorInfo);
                }
                catch
                {
                    //何もしない
                }
            }
        }

        /// <summary>
        /// The member names are resource keys, and here they are read only by GetMessageList.
        /// </summary>
        enum StatusMessageCode
        {
            Other_OverRengeStatusMessage = 0,
            Other_TopBottomErrStatusMessage = 1,
            Other_LeftRightErrStatusMessage = 2,
            Other_TeleWideErrStatusMessage = 3,
            Other_FormatErrorStatusMessage = 4,
            Other_TiltTopErrorStatusMessage = 5,
            Other_TiltBottomErrorStatusMessage = 6,
            Other_PanLeftErrorStatusMessage = 7,
            Other_PanRightErrorStatusMessage = 8,
            Other_ZoomTeleErrorStatusMessage = 9,
            Other_ZoomWideErrorStatusMessage = 10,
        }

        /// <summary>
        /// メッセージリストの取得
        /// </summary>
        /// <param name="messageList"></param>
        /// <param name="statusMessageList"></param>
        public static void GetMessageList(out string[] messageList, out string[] statusMessageList)
        {
            // Both outputs start as null. If a lookup throws after messageList is filled,
            // messageList keeps its value and statusMessageList stays null.
            messageList = null;
            statusMessageList = null;
            try
            {
                // メッセージリスト
                ArrayList msgList = new ArrayList();
                foreach (ViewRestrictMessageBox.MessageCode type in Enum.GetValues(typeof(ViewRestrictMessageBox.MessageCode)))
                {
                    // Skipping None leaves one string per remaining member, in value order. Index
                    // 0 is therefore Error_OutOfMemory, which is one less than its code.
                    if (type.ToString() == ViewRestrictMessageBox.MessageCode.None.ToString())
                    { }
                    else
                    {
                        msgList.Add((string)Application.Current.FindResource(type.ToString()));
                    }
                }
                messageList = (string[])msgList.ToArray(typeof(string));

                // ステータスメッセージリスト
                ArrayList stateList = new ArrayList();
                // Every member is included, so the array index equals the enum value, 0 to 10.
                foreach (ViewRestrictMessageBox.StatusMessageCode type in Enum.GetValues(typeof(ViewRestrictMessageBox.StatusMessageCode)))
                {
                    stateList.Add((string)Application.Current.FindResource(type.ToString()));
                }
                statusMessageList = (string[])stateList.ToArray(typeof(string));
            }
            catch
            {
                //何もしない
            }
        }

        //----------------------------Gui/Backダミーコード------------------------
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, int msgCode, string statusMessage)
        {
            // Code 2 (Error_Other) goes to the error-info path with a fixed detail string and
            // always reports OK.
            if (msgCode == (int)MessageCode.Error_Other)
            {
                ShowMessageWithErrorInfo(msgBoxEx, (MessageCode)msgCode, "test");
                return MessageBoxResult.OK;
            }
            else
            {
                // Any int is cast, even one with no matching member. Its ToString is then digits,
                // the resource lookup fails, and None is returned.
                return ShowMessage(msgBoxEx, (MessageCode)msgCode, statusMessage);
            }
        }
    }
}
