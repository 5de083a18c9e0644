/*
 * Shows localized panorama messages in a MessageBoxEx, keyed by MessageCode. Each code's name
 * doubles as the application resource key for its text, and its prefix (Error, Warning,
 * Information) selects the icon, so renaming a member needs a matching resource key. ShowMessage
 * also takes the button set and whether the box is top-most from the code. The int overload sends
 * Error_Other, with a status text, to ShowMessageWithErrorInfo, and GetMessageList collects every
 * message text in code order.
 */
using System;
using System.Collections;
using System.Windows;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.Panorama
{
    // メッセージ内容
    public class PanoramaMessageBox
    {
        // メッセージコード
        public enum MessageCode
        {
            /// <summary>
            /// None means no message: ShowMessage returns MessageBoxResult.None without showing
            /// anything, and GetMessageList skips it.
            /// </summary>
            None = 0,
            Error_Other = 1,
            Error_OutOfMemory = 2,
            Error_LoginFailed = 3,
            Error_SaveFileFailed = 4,
            Error_ReadFileFailed = 5,
            Error_ShootImageFailed = 6,
            Warning_InsifficientPrivilege = 7,
            Warning_Panorama_Conflict = 8,
            Warning_ConflictInSamePC = 9,
            Warning_UrgedRestart = 10,
            Warning_CameraAuthentication = 11,
            Error_Connection = 12,
            Warning_ReadOtherThanJPEG = 13,
            Warning_TooLargerFile = 14,
            Error_LoadSettings = 15,
            Warning_CanNotGetCameraControlRight = 16,
            Warning_CloseWithoutSaving = 17,
            Error_ConnectionDestinationNotSafe = 18,
            Information_AdminConflict = 19,
            Information_NotLogin = 20,
            Information_ConfirmLogin = 21,
            Information_ConfirmDelete = 22,
            Warning_CouldNotConnect = 23,
            Warning_ImageFlip = 24,
            Warning_PasswordChanged = 25,
        }

        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, MessageCode msgCode)
        {
            MessageBoxResult msgBoxResult = MessageBoxResult.None;

            if (msgBoxEx != null && msgCode != MessageCode.None)
            {
                // Any {0} in the resource text becomes a line break. FindResource throws when no
                // resource carries the code's name, and this method does not catch that.
                String msgStr = String.Format((String)Application.Current.FindResource(msgCode.ToString()), "\n");

                // メッセージウィンドウのボタンタイプ選択
                MessageBoxButton msgBoxButtonType = MessageBoxButton.OK;
                // YesNo and OKCancel codes return the user's choice; every other code shows OK
                // only.
                switch (msgCode)
                {
                    case MessageCode.Error_ConnectionDestinationNotSafe:
                    case MessageCode.Information_AdminConflict:
                        msgBoxButtonType = MessageBoxButton.YesNo;
                        break;
                    case MessageCode.Information_NotLogin:
                    case MessageCode.Information_ConfirmLogin:
                    case MessageCode.Information_ConfirmDelete:
                        msgBoxButtonType = MessageBoxButton.OKCancel;
                        break;
                    default:
                        break;
                }

                // メッセージウィンドウのアイコンタイプ選択
                MessageBoxImage msgBoxIconType = MessageBoxImage.None;
                // The icon follows the name prefix; a code with none of these prefixes gets no
                // icon.
                if (msgCode.ToString().StartsWith("Error"))
                {
                    msgBoxIconType = MessageBoxImage.Hand;
                }
                else if (msgCode.ToString().StartsWith("Warning"))
                {
                    msgBoxIconType = MessageBoxImage.Exclamation;
                }
                else if (msgCode.ToString().StartsWith("Information"))
                {
                    msgBoxIconType = MessageBoxImage.Asterisk;
                }

                // 前面表示するか否か 
                switch (msgCode)
                {
                    // These four warnings use ShowTopMost; every other code uses Show.
                    case MessageCode.Warning_UrgedRestart:
                    case MessageCode.Warning_CloseWithoutSaving:
                    case MessageCode.Warning_ImageFlip:
                    case MessageCode.Warning_PasswordChanged:
                        msgBoxResult = msgBoxEx.ShowTopMost(msgStr, msgBoxButtonType, msgBoxIconType);
                        break;
                    default:
                        msgBoxResult = msgBoxEx.Show(msgStr, msgBoxButtonType, msgBoxIconType);
                        break;
                }
            }

            return msgBoxResult;
        }

        public static void ShowMessageWithErrorInfo(MessageBoxEx msgBoxEx, MessageCode msgCode,String errorInfo)
        {

            if (msgBoxEx != null )
            {
                // Any exception from resource lookup or display is swallowed, so a missing text
                // shows nothing instead of reaching the caller. No result is returned.
                try
                {

                    MessageBoxImage msgBoxIconType = MessageBoxImage.None;
                    if (msgCode.ToString().StartsWith("Error"))
                    {
                        msgBoxIconType = MessageBoxImage.Hand;
                    }
                    else if (msgCode.ToString().StartsWith("Warning"))
                    {
                        msgBoxIconType = MessageBoxImage.Exclamation;
                    }
                    else if (msgCode.ToString().StartsWith("Information"))
                    {
                        msgBoxIconType = MessageBoxImage.Asterisk;
                    }

                    msgBoxEx.ShowExcept(String.Format((String)Application.Current.FindResource(msgCode.ToString()), "\n")
                        , msgBoxIconType, errorInfo);
                }
                catch
                {

                }
            }

        }

        public static void GetMessageList(out String[] messageList, out String[] statusMessageList)
        {
            messageList = null;
            statusMessageList = null;

            // messageListの解析
            ArrayList list = new ArrayList();
            // Enum.GetValues yields codes in ascending value order, so messageList[n] holds the
            // text of code n + 1 while the values stay consecutive from 1. statusMessageList is
            // left null.
            foreach (PanoramaMessageBox.MessageCode msg in Enum.GetValues(typeof(PanoramaMessageBox.MessageCode)))
            {
                if (msg.ToString()!="None")
                {
                    list.Add((String)Application.Current.FindResource(msg.ToString()));
                }
            }
            messageList = (String[])list.ToArray(typeof(String));
        }



        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, int msgCode, String statusMessage)
        {

            // Error_Other goes to the error-info dialog with the status text, or a fixed fallback
            // when it is null, and is reported as OK whatever the user chose. Any other int is
            // cast to MessageCode and shown normally.
            if ((MessageCode)msgCode == MessageCode.Error_Other)
            {
                ShowMessageWithErrorInfo(msgBoxEx, (MessageCode)msgCode, statusMessage ?? "test");
                return MessageBoxResult.OK;
            }
            else
            {
                return ShowMessage(msgBoxEx, (MessageCode)msgCode);
            }
        }
    }
}
