/*
 * Shows localized preset messages through a MessageBoxEx and picks the buttons, icon and display
 * mode from a MessageCode. Message text is looked up in application resources under the enum
 * member's name, then formatted with a newline as {0} and an optional status message as {1}. An
 * int overload converts raw codes to the enum, replaces the status text for one code and sends
 * Error_Other to the error-info display. GetMessageList reads every resource string for both enums
 * and returns them as arrays.
 */
using System;
using System.Windows;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.Preset
{
    /// <summary>
    /// Preset message box class
    /// </summary>
    public class PresetMessageBox
    {
        /// <summary>
        /// Upper limit on the number of newline-separated status lines kept, so a status of 25
        /// lines is cut to its first 20 before display.
        /// </summary>
        private const int MAX_STATUS_MESSAGE_NUMBER = 20;

        /// <summary>
        /// Show message
        /// </summary>
        /// <param name="msgBoxEx">MessageBoxEx</param>
        /// <param name="msgCode">Message Code</param>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, PresetMessageBox.MessageCode msgCode)
        {
            // Passing an empty status skips the line-trimming step and makes the {1} placeholder
            // format as nothing.
            return ShowMessage(msgBoxEx, msgCode, string.Empty);
        }

        /// <summary>
        /// Show message
        /// </summary>
        /// <param name="msgBoxEx">MessageBoxEx</param>
        /// <param name="msgCode">Message Code</param>
        /// <param name="statusMessage">Status Message</param>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, PresetMessageBox.MessageCode msgCode, string statusMessage)
        {
            // Stays None when msgBoxEx is null or the code is None, so the caller gets None and
            // nothing is shown.
            MessageBoxResult msgBoxResult = MessageBoxResult.None;

            if (msgBoxEx != null && msgCode != PresetMessageBox.MessageCode.None)
            {
                if (!string.IsNullOrEmpty(statusMessage))
                {
                    // Splits on '\n' only, so in text with "\r\n" endings each piece keeps its
                    // '\r', and Join puts it back unchanged.
                    string[] strList = statusMessage.Split('\n');
                    // cut 20 rows
                    if (strList.Length > MAX_STATUS_MESSAGE_NUMBER)
                    {
                        // Resize drops every element past the twentieth, and Join rebuilds the
                        // text with "\n", so everything after the 20th newline is lost.
                        Array.Resize(ref strList, MAX_STATUS_MESSAGE_NUMBER);
                        statusMessage = string.Join("\n", strList);
                    }
                }

                // The resource key is the member name, for example "Warning_Conflict". WPF's
                // FindResource throws if the key is missing, and a non-string resource becomes
                // null through "as", which string.Format rejects.
                string message = string.Format(Application.Current.FindResource(msgCode.ToString()) as string, "\n", statusMessage);

                // OK is the default. Only the four codes below get a two-button set, and the
                // returned result tells the caller which button was pressed.
                MessageBoxButton buttons = MessageBoxButton.OK;

                MessageBoxImage messageBoxImg = MessageBoxImage.None;

                switch (msgCode)
                {
                    case PresetMessageBox.MessageCode.Error_ConnectionDestinationNotSafe:
                    case PresetMessageBox.MessageCode.Information_AdminConflict:
                        {
                            buttons = MessageBoxButton.YesNo;
                            break;
                        }
                    case PresetMessageBox.MessageCode.Information_PresetSettingChanged:
                    case PresetMessageBox.MessageCode.Information_ApplySettingsWithOutsidePresetAndHome:
                        {
                            buttons = MessageBoxButton.OKCancel;
                            break;
                        }
                }
                // The icon depends only on the prefix of the enum name, so renaming a member
                // changes both its icon and its resource key.
                if (msgCode.ToString().StartsWith("Error"))
                {
                    messageBoxImg = MessageBoxImage.Error;
                }
                else if (msgCode.ToString().StartsWith("Warning"))
                {
                    messageBoxImg = MessageBoxImage.Warning;
                }
                else if (msgCode.ToString().StartsWith( "Information"))
                {
                    messageBoxImg = MessageBoxImage.Information;
                }
                // Warning_InvalidPresetSettings is shown modeless and the result stays None
                // because ShowModeless's return value is not used. Four warnings are shown
                // top-most, and every other code uses a normal Show.
                switch (msgCode)
                {
                    case PresetMessageBox.MessageCode.Warning_InvalidPresetSettings:
                        {
                            msgBoxEx.ShowModeless(message, buttons, messageBoxImg);
                            break;
                        }
                    case PresetMessageBox.MessageCode.Warning_ImageFlip:
                    case PresetMessageBox.MessageCode.Warning_UrgedRestart:
                    case PresetMessageBox.MessageCode.Warning_CloseWithoutSaving:
                    case PresetMessageBox.MessageCode.Warning_PasswordChanged:
                        {
                            msgBoxResult = msgBoxEx.ShowTopMost(message, buttons, messageBoxImg);
                            break;
                        }
                    default:
                        {
                            msgBoxResult = msgBoxEx.Show(message, buttons, messageBoxImg);
                            break;
                        }
                }
            }

            return msgBoxResult;
        }

        /// <summary>
        /// Show message with error information.
        /// </summary>
        /// <param name="msgBoxEx">MessageBoxEx</param>
        /// <param name="msgCode">Message Code</param>
        /// <param name="errorInfo">Error Info</param>
        public static void ShowMessageWithErrorInfo(MessageBoxEx msgBoxEx, PresetMessageBox.MessageCode msgCode, string errorInfo)
        {
            // A null msgBoxEx shows nothing. Any exception inside, including a missing resource
            // key, is caught and ignored, so failures are silent.
            if (msgBoxEx != null)
            {
                try
                {
                    MessageBoxImage messageBoxImg = MessageBoxImage.None;

                    if (msgCode.ToString().StartsWith("Error"))
                    {
                        messageBoxImg = MessageBoxImage.Error;
                    }
                    else if (msgCode.ToString().StartsWith("Warning"))
                    {
                        messageBoxImg = MessageBoxImage.Warning;
                    }
                    else if (msgCode.ToString().StartsWith("Information"))
                    {
                        messageBoxImg = MessageBoxImage.Information;
                    }

                    // Only {0} receives a value here (the newline), and errorInfo is passed
                    // separately instead of being placed in the text. A resource that uses {1}
                    // would throw inside Format and be caught.
                    msgBoxEx.ShowExcept(
                        string.Format(Application.Current.FindResource(msgCode.ToString()) as string, "\n"),
                        messageBoxImg,
                        errorInfo);
                }
                catch
                {
                    // do nothing.
                }
            }
        }

        /// <summary>
        /// Get message list
        /// </summary>
        /// <param name="messageList">Message List</param>
        /// <param name="statusMessageList">Status Message List</param>
        public static void GetMessageList(out string[] messageList, out string[] statusMessageList)
        {
            // Both outputs start as null. If the first loop throws, both stay null. If the second
            // loop throws, messageList is already filled and statusMessageList stays null.
            messageList = null;
            statusMessageList = null;

            try
            {
                System.Collections.ArrayList list1 = new System.Collections.ArrayList();
                // Enum.GetValues returns members in value order, so messageList holds 20 strings
                // for codes 1 to 20 in that order.
                foreach (PresetMessageBox.MessageCode code in Enum.GetValues(typeof(PresetMessageBox.MessageCode)))
                {
                    // None is skipped by comparing names, because it has no message resource.
                    if (code.ToString() != PresetMessageBox.MessageCode.None.ToString())
                    {
                        list1.Add(Application.Current.FindResource(code.ToString()) as string);
                    }
                }
                messageList = list1.ToArray(typeof(string)) as string[];

                System.Collections.ArrayList list2 = new System.Collections.ArrayList();
                // Every status code is included, so statusMessageList holds 10 strings for codes 0
                // to 9.
                foreach (PresetMessageBox.StatusMessageCode statusCode in Enum.GetValues(typeof(PresetMessageBox.StatusMessageCode)))
                {
                    list2.Add(Application.Current.FindResource(statusCode.ToString()) as string);
                }
                statusMessageList = list2.ToArray(typeof(string)) as string[];
            }
            catch
            {
                //do nothing.
            }
        }

        /// <summary>
        /// The cast does not check the number, and 0 becomes None, which the enum overload shows
        /// nothing for.
        /// </summary>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, int msgCode, string statusMessage)
        {
            PresetMessageBox.MessageCode errCode = (PresetMessageBox.MessageCode)msgCode;
            if (errCode == PresetMessageBox.MessageCode.Information_PresetSettingChanged)
            {
                // For Information_PresetSettingChanged, the caller's status text is always
                // replaced by the "Other_Preset_Debug" resource.
                statusMessage = Application.Current.FindResource("Other_Preset_Debug") as string;
            }

            if (errCode == PresetMessageBox.MessageCode.Error_Other)
            {
                // Error_Other uses the status text as the error info, with "test" when it is null,
                // and reports OK whether or not anything was shown.
                ShowMessageWithErrorInfo(msgBoxEx, errCode, statusMessage ?? "test");
                return MessageBoxResult.OK;
            }
            else
            {
                return ShowMessage(msgBoxEx, errCode, statusMessage);
            }
        }
        public PresetMessageBox() { }

        /// <summary>
        /// Member names double as resource keys, and their prefix selects the icon. The numbers are
        /// the values the int overload accepts.
        /// </summary>
        public enum MessageCode
        {
            None = 0,

            Error_OutOfMemory = 1,

            Error_Other = 2,

            Error_Connection = 3,

            Error_LoadSettings = 4,

            Error_ConnectionDestinationNotSafe = 5,

            Warning_Conflict = 6,

            Warning_ConflictInSamePC = 7,

            Warning_CameraAuthentication = 8,

            Warning_CanNotGetCameraControlRight = 9,

            Warning_InsifficientPrivilege = 10,

            Warning_UrgedRestart = 11,

            Warning_InvalidPresetSettings = 12,

            Warning_CloseWithoutSaving = 13,

            Warning_CouldNotConnect = 14,

            Warning_ImageFlip = 15,

            Warning_PasswordChanged = 16,

            Information_AdminConflict = 17,

            Information_PresetSettingChanged = 18,

            Information_ApplySettingsWithOutsidePresetAndHome = 19,

            Information_SetToMaxOpticalTele = 20
        }

        /// <summary>
        /// Only used by GetMessageList. Each name is the resource key of a status text.
        /// </summary>
        private enum StatusMessageCode
        {
            Other_PresetNameRepetitionErrorStatusMessage = 0,

            Other_OverRengeStatusMessage = 1,

            Other_PTZNoInputErrorStatusMessage = 2,

            Other_PTZFormatErrorStatusMessage = 3,

            Other_TiltTopErrorStatusMessage = 4,

            Other_TiltBottomErrorStatusMessage = 5,

            Other_PanLeftErrorStatusMessage = 6,

            Other_PanRightErrorStatusMessage = 7,

            Other_ZoomTeleErrorStatusMessage = 8,

            Other_ZoomWideErrorStatusMessage = 9
        }
    }
}
