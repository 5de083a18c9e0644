/*
 * Shows localized message boxes for a set of message codes and can list every message text.
 * ShowMessage looks up the resource string whose key is the code's name, fills it, and picks the
 * buttons, icon and display mode from the code. ShowMessageWithErrorInfo shows a message together
 * with separate error details. The integer overload turns a raw code into one of these two paths.
 * GetMessageList reads the same resource keys for both enums, so each enum name must exist as a
 * string resource in the application.
 */
using System;
using System.Windows;
using System.Collections;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.ViewRestrict
{
    public class ViewRestrictMessageBox
    {
        /// <summary>
        /// The names double as resource keys, and their Error, Warning or Information prefix
        /// selects the icon, so renaming a member changes both its text lookup and its icon.
        /// </summary>
        public enum MessageCode
        {
            None,
            Error_OutOfMemory,
            Error_Other,
            Warning_Conflict,
            Warning_ConflictInSamePC,
            Information_AdminConflict,
            Warning_CameraAuthentication,
            Error_Connection,
            Error_LoadSettings,
            Warning_Preview,
            Information_ApplySettingsWithOutsidePresetAndHome,
            Warning_InsifficientPrivilege,
            Warning_CanNotGetCameraControlRight,
            Warning_CloseWithoutSaving,
            Warning_UrgedRestart,
            Error_ConnectionDestinationNotSafe,
            Warning_CouldNotConnect,
            Warning_ImageFlip,
            Warning_PasswordChanged,
            Warning_ApplySettingsWithInvalidSettings,
        }

        /// <summary>
        /// Only read by GetMessageList; each name is also a string resource key.
        /// </summary>
        enum StatusMessageCode 
        {
		    Other_OverRengeStatusMessage,
		    Other_TopBottomErrStatusMessage,
		    Other_LeftRightErrStatusMessage,
            Other_TeleWideErrStatusMessage,
		    Other_FormatErrorStatusMessage,
		    Other_TiltTopErrorStatusMessage,
		    Other_TiltBottomErrorStatusMessage,
		    Other_PanLeftErrorStatusMessage,
		    Other_PanRightErrorStatusMessage,
		    Other_ZoomTeleErrorStatusMessage,
		    Other_ZoomWideErrorStatusMessage
        }

        /// <summary>
        /// Caps how many newline-separated lines of a status message are shown.
        /// </summary>
        const int MAX_STATUS_MESSAGE_NUMBER = 20;

        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, MessageCode msgCode)
        {
            return ShowMessage(msgBoxEx, msgCode, string.Empty);
        }


        /// <summary>
        /// Show messagebox
        /// </summary>
        /// <param name="msgBoxEx">Messagebox to use</param>
        /// <param name="msgCode">Message code</param>
        /// <param name="statusMessage">Additional info</param>
        /// <returns>return MessageBoxResult</returns>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx , MessageCode msgCode, string statusMessage)
        {
            // Stays None when nothing is shown or the box is modeless, so callers must not treat
            // None as a user choice.
            MessageBoxResult msgBoxResult = MessageBoxResult.None;

            if (msgBoxEx != null)
            {
                if (msgCode != MessageCode.None)
                {
                    if ((statusMessage != null) && (statusMessage != String.Empty))
                    {
                        string[] statusMessageArray = statusMessage.Split('\n');
                        if (statusMessageArray.Length > MAX_STATUS_MESSAGE_NUMBER)
                        {
                            Array.Resize<string>(ref statusMessageArray, MAX_STATUS_MESSAGE_NUMBER);
                            statusMessage = String.Join("\n", statusMessageArray);
                        }
                    }

                    // The resource text uses placeholder 0 for a line break and 1 for the status
                    // text, and Format fills them in that order. A key missing from the
                    // application resources makes FindResource throw here.
                    string message = String.Format((string)Application.Current.FindResource(msgCode.ToString()), "\n", statusMessage);

                    //Button type
                    MessageBoxButton button;
                    // Only these codes ask the user to decide; YesNo and OKCancel results are
                    // returned to the caller for checking.
                    switch (msgCode)
                    {
                    case MessageCode.Information_AdminConflict:
                    case MessageCode.Error_ConnectionDestinationNotSafe:
                        button = MessageBoxButton.YesNo;
                        break;
                    case MessageCode.Information_ApplySettingsWithOutsidePresetAndHome:
                        button = MessageBoxButton.OKCancel;
                        break;
                    default:
                        button = MessageBoxButton.OK;
                        break;
                    }

                    //Image
                    MessageBoxImage image = MessageBoxImage.None;
                    // The icon is chosen by the name prefix, e.g. Error_Connection gets Hand and
                    // Warning_Preview gets Exclamation; a name with none of the three prefixes
                    // shows no icon.
                    if (msgCode.ToString().StartsWith("Error"))
                    {
                        image = MessageBoxImage.Hand;
                    }
                    else if (msgCode.ToString().StartsWith("Warning"))
                    {
                        image = MessageBoxImage.Exclamation;
                    }
                    else if (msgCode.ToString().StartsWith("Information"))
                    {
                        image = MessageBoxImage.Asterisk;
                    }

                    //Displays the message box
                    switch (msgCode)
                    {
                    // These are shown modeless, so the call does not wait for the user and the
                    // result stays None.
                    case MessageCode.Warning_Preview:
                    case MessageCode.Warning_ApplySettingsWithInvalidSettings:
                        msgBoxEx.ShowModeless(message, button, image);
                        break;
                    // These go through ShowTopMost, keeping the box above other windows.
                    case MessageCode.Warning_CloseWithoutSaving:
                    case MessageCode.Warning_UrgedRestart:
                    case MessageCode.Warning_ImageFlip:
                    case MessageCode.Warning_PasswordChanged:
                        msgBoxResult = msgBoxEx.ShowTopMost(message, button, image);
                        break;
                    default:
                        msgBoxResult = msgBoxEx.Show(message, button, image);
                        break;
                    }
                }
            }

            return msgBoxResult;
        }

        /// <summary>
        /// Does not return a result, and unlike ShowMessage it does not reject MessageCode.None.
        /// </summary>
        public static void ShowMessageWithErrorInfo(MessageBoxEx msgBoxEx, MessageCode msgCode, string errorInfo)
        {
            if (msgBoxEx != null)
            {
                // Any exception, such as a missing resource key, is swallowed, so the caller gets
                // no sign that nothing was shown.
                try
                {
                    MessageBoxImage image = MessageBoxImage.None;

                    if (msgCode.ToString().StartsWith("Error"))
                    {
                        image = MessageBoxImage.Hand;
                    }
                    else if (msgCode.ToString().StartsWith("Warning"))
                    {
                        image = MessageBoxImage.Exclamation;
                    }
                    else if (msgCode.ToString().StartsWith("Information"))
                    {
                        image = MessageBoxImage.Asterisk;
                    }

                    // Only the line-break placeholder is filled; the error details go to
                    // ShowExcept as a separate argument instead of into the text.
                    msgBoxEx.ShowExcept(String.Format((string)Application.Current.FindResource(msgCode.ToString()), "\n"), image, errorInfo);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The resource texts are listed in enum value order, which matches declaration order here.
        /// </summary>
        public static void GetMessageList(out string[] messageList, out string[] statusMessageList)
        {
            messageList = null;
            statusMessageList = null;
            ArrayList messageAList = new ArrayList();
            foreach (MessageCode code in Enum.GetValues(typeof(MessageCode)))
            {
                // None has no resource text, so it is skipped and messageList has one fewer entry
                // than MessageCode.
                if (code.ToString() != "None")
                {
                    messageAList.Add((string)Application.Current.FindResource(code.ToString()));
                }
            }
            messageList = (string[])messageAList.ToArray(typeof(string));

            ArrayList statusMessageAList = new ArrayList();
            foreach (StatusMessageCode code in Enum.GetValues(typeof(StatusMessageCode)))
            {
                statusMessageAList.Add((string)Application.Current.FindResource(code.ToString()));
            }

            statusMessageList = (string[])statusMessageAList.ToArray(typeof(string));
        }

        /// <summary>
        /// Takes a raw integer code; values outside the enum still cast and then fail the resource
        /// lookup.
        /// </summary>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, int msgCode, string statusMessage)
        {
            // Error_Other is sent to the error-info path with a fixed details string, and OK is
            // reported without a user choice.
            if (msgCode == (int)MessageCode.Error_Other)
            {
                ShowMessageWithErrorInfo(msgBoxEx, (MessageCode)msgCode, "test");
                return MessageBoxResult.OK;
            }

            return ShowMessage(msgBoxEx, (MessageCode)msgCode, statusMessage);

        }
    }

}
