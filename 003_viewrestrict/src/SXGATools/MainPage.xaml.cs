using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Net;
using System;
using Selnevel.SXGATools.Common.NetWork.AdminSet;
using Selnevel.SXGATools.Common.NetWork.WVHttp;
using Selnevel.SXGATools.Common.Tools;
using Selnevel.SXGATools.Common.Control;

namespace Selnevel.SXGATools.ViewRestrict
{
    /// <summary>
    /// This Viewrestrict app main page.
    /// </summary>
    public partial class MainPage : Page
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public MainPage()
        {
            // When executing this viewrestrict application, IsFirstLoading is true. 
            isFirstLoading = true;

            // InitializeComponent visual component.
            InitializeComponent();

            // Set text formatting mode of MainPage.
            TextFormattingModeSetup.SetTextFormattingMode(this);

            // Set PresetNum value to each event handler. 
            CurrentTotalPresetNumberReceived += new UpdateCurrentTotalNumberCompleted(SetCurrentPresetsLength);

            // Set CameraNum value to each event handler.
            CurrentTotalCameraNumberReceived += new UpdateCurrentTotalNumberCompleted(SetCurrentHomesLength);

            // Set PresetInfomation to each event handler.
            CurrentPresetReceived += new UpdateCurrentPresetCompleted(SetCurrentPreset);
            
            // Set HomeInformation to each event handler.
            CurrentHomeReceived += new UpdateCurrentHomeCompleted(SetCurrentHome);

            // Set DigitalZoom information to each event handler.
            CurrentDigitalZoomReceived += new UpdateCurrentDigitalZoomCompleted(SetCurrentDigitalZoom);

            // Save CameraControl Event Handler.
            Control_CommonControl_Camera.ScreenLock += new CameraControl.ScreenLockDelegate(Control_CommonControl_Video.ScreenLock);
            // Preview key events tunnel down from the page, so the video control sees them before
            // any child handles them.
            PreviewKeyDown += new KeyEventHandler(Control_CommonControl_Video.OnKeyDown);

            // Save KeyUp event hanler.
            PreviewKeyUp += new KeyEventHandler(Control_CommonControl_Video.OnKeyUp);

            // Save screen resize event handler.
            Control_CommonControl_Camera.ScreenResize += new CameraControl.ScreenResizeDelegate(Control_CommonControl_Video.ScreenResize);

            // Save keyboard focus event handler of the video control.
            GotKeyboardFocus += new KeyboardFocusChangedEventHandler(Control_CommonControl_Video.OnGotKeyboardFocus);

            // Save current focus control.
            GotKeyboardFocus += new KeyboardFocusChangedEventHandler(UpdateCurrentKeyboardFocus);

            // Save mouse wheel event handler.
            Control_CommonControl_Video.PreviewMouseWheel += new MouseWheelEventHandler(Control_CommonControl_Camera.OnPreviewMouseWheel);

            // Update digital zoom labels.
            CurrentDigitalZoomReceived += new UpdateCurrentDigitalZoomCompleted(UpdateDigitalZoomLabels);

            // Update IS labels.
            CurrentImageStabilizerReceived += new UpdateCurrentISTypeCompleted(UpdateISTypeLabels);

            // Save each event handler.
            Control_UserControl_TopEdge.Control_Button_TakeIn.Click += new RoutedEventHandler(Control_Button_Preview_Click);
            // The TakeIn buttons share the preview handler. That handler skips validation for
            // them, because the sender is not Control_Button_Preview, and redraws the frame from
            // the edge values as they stand.
            Control_UserControl_BottomEdge.Control_Button_TakeIn.Click += new RoutedEventHandler(Control_Button_Preview_Click);
            Control_UserControl_LeftEdge.Control_Button_TakeIn.Click += new RoutedEventHandler(Control_Button_Preview_Click);
            Control_UserControl_RightEdge.Control_Button_TakeIn.Click += new RoutedEventHandler(Control_Button_Preview_Click);
            Control_UserControl_TeleEdge.Control_Button_TakeIn.Click += new RoutedEventHandler(Control_Button_Preview_Click);
            Control_UserControl_WideEdge.Control_Button_TakeIn.Click += new RoutedEventHandler(Control_Button_Preview_Click);

            // Any dirty change in the apply control or in an edge control recomputes the save
            // button over all seven controls.
            Control_UserControl_Apply.IsDirtyChanged += new ApplyViewRestrictControl.ApplyButtonEventHandler(UpdateSaveButtonEnable);
            Control_UserControl_TopEdge.IsDirtyChanged += new EdgeControl.EdgeControlEventHandler(UpdateSaveButtonEnable);
            Control_UserControl_BottomEdge.IsDirtyChanged += new EdgeControl.EdgeControlEventHandler(UpdateSaveButtonEnable);
            Control_UserControl_LeftEdge.IsDirtyChanged += new EdgeControl.EdgeControlEventHandler(UpdateSaveButtonEnable);
            Control_UserControl_RightEdge.IsDirtyChanged += new EdgeControl.EdgeControlEventHandler(UpdateSaveButtonEnable);
            Control_UserControl_TeleEdge.IsDirtyChanged += new EdgeControl.EdgeControlEventHandler(UpdateSaveButtonEnable);
            Control_UserControl_WideEdge.IsDirtyChanged += new EdgeControl.EdgeControlEventHandler(UpdateSaveButtonEnable);

            Control_UserControl_TeleEdge.Control_TextBox_Value.IsOnlyPlus = true;
            Control_UserControl_WideEdge.Control_TextBox_Value.IsOnlyPlus = true;

            // Switching the restriction off disables edge entry and preview; see
            // EnablePageControlsByApplyButton.
            Control_UserControl_Apply.SelectionChanged += new ApplyViewRestrictControl.ApplyButtonEventHandler(EnablePageControlsByApplyButton);
        }

        /// <summary>
        /// Page control initialization event handler.
        /// </summary>
        /// <param name="sender">Object initiated event.</param>
        /// <param name="e">Parameter of this event.</param>
        private void Page_Main_Initialized(object sender, EventArgs e)
        {
            // Loads the Visual C++ library if the .NET Framework is version 3.5 or earlier.
            if (CLRInfo.GetRuntimeMajorVersion() < 4)
            {
                LoadCRuntimeDLL.LoadDLL();
            }            
        }
        #endregion

        #region private

        #region Constants

        /// <summary>
        /// Parameter name of the preset number.
        /// </summary>
        private const string PRESET_NUM_PARAM = "ra04";

        /// <summary>
        /// Parameter name of the camera number.
        /// </summary>
        private const string CAMERA_NUM_PARAM = "ra03";

        /// <summary>
        /// Parameter names of the preset data.
        /// </summary>
        private const string PRESET_DATA_PARAM = "ea00-{0},ea01-{0},ea02-{0},ea03-{0},ea04-{0},ea05-{0},ea06-{0},ea07-{0}";

        /// <summary>
        /// Parameter names of the home position.
        /// </summary>
        private const string HOME_POSITION_PARAM = "db11-{0},db12-{0},db13-{0},db14-{0}";

        /// <summary>
        /// Parameter names of the visible area.
        /// </summary>
        private const string VISIBLE_AREA_PARAM = "db20-{0},db21-{0},db22-{0},db23-{0},db24-{0},db25-{0},db26-{0}";
        #endregion

        #region Enum

        /// <summary>
        /// The enum of EdgeCheckResult.
        /// </summary>
        private enum EdgeCheckResult
        {
            /// <summary>
            /// Range is normal.
            /// </summary>
            Normality = 1,

            /// <summary>
            /// Range has overed.
            /// </summary>
            OverRengeError = -1,

            /// <summary>
            /// Format has illegal.
            /// </summary>
            FormatError = -4,

            /// <summary>
            /// Range has inconsistencied.
            /// </summary>
            ConsistencyError = -5
        }

        /// <summary>
        /// The enum of ISType.
        /// </summary>
        private enum ISTypeEnum
        {
            /// <summary>
            /// ON1
            /// </summary>
            On1 = 1,

            /// <summary>
            /// ON2
            /// </summary>
            On2 = 2,

            /// <summary>
            /// OFF
            /// </summary>
            Off = 0
        }
        #endregion

        #region DigitalZoom class

        /// <summary>
        /// The DigitalZoomInfo class.
        /// </summary>
        private class DigitalZoomInfo
        {
            /// <summary>
            /// Returns true if digitalzoom is available.
            /// </summary>
            public bool IsActive
            {
                // Active only when the limits differ and the digital value lies in (min, max].
                // With min 100 and max 400, a digital value of 400 is active and 100 is not. When
                // all three are unset the limits are equal, so it is inactive.
                get
                {
                    // Returns true if conditional expression is met.
                    return (ZoomLimitMin != ZoomLimitMax
                        && ZoomLimitMin < ZoomDigital
                        && ZoomDigital <= ZoomLimitMax);
                }
            }

            /// <summary>
            /// Digitalzoom minimum.
            /// </summary>
            public int ZoomLimitMin = int.MinValue;

            /// <summary>
            /// Digitalzoom maximumt
            /// </summary>
            public int ZoomLimitMax = int.MinValue;

            /// <summary>
            /// Digitalzoom value.
            /// </summary>
            public int ZoomDigital = int.MinValue;
        }
        #endregion

        #region CameraControl

        #region Member variables

        /// <summary>
        /// A sum of preset numbers.
        /// </summary>
        private int totalPresetNumber;

        /// <summary>
        /// A sum of camera numbers.
        /// </summary>
        private int totalCameraNumber;

        /// <summary>
        /// Array of current PresetInfo objects.
        /// </summary>
        private PresetInfo[] currentPresets;

        /// <summary>
        /// Array of current HomeInfo objects.
        /// </summary>
        private HomeInfo[] currentHomes;

        /// <summary>
        /// A current DigitalZoom info.
        /// </summary>
        private DigitalZoomInfo currentDigitalZoom;

        #endregion 

        #region Delegate

        /// <summary>
        /// Delegate with processing to after completion of communication.
        /// </summary>
        private delegate void CommunicationCompleted();

        /// <summary>
        /// Delegate with processing to after completion of updating current preset.
        /// </summary>
        /// <param name="totalNumber">preset numbers</param>
        private delegate void UpdateCurrentTotalNumberCompleted(int totalNumber);

        /// <summary>
        /// Delegate with processing to after completion of updating preset information.
        /// </summary>
        /// <param name="info">PresetInfomation that is obtained from the camera</param>
        /// <param name="presetNum">It refers to preset entry count as zero origin</param>
        private delegate void UpdateCurrentPresetCompleted(PresetInfo info, int presetNum);

        /// <summary>
        /// Delegate with processing to after completion of updating home information.
        /// </summary>
        /// <param name="info">HomeInformation that is obtained from the camera</param>
        /// <param name="camNum">It refers to home entry count as zero origin</param>
        private delegate void UpdateCurrentHomeCompleted(HomeInfo info, int camNum);

        /// <summary>
        /// Delegate with processing to after completion of updating current Digital Zoom Stetting.
        /// </summary>
        /// <param name="zoomLimitMin">digital zoom minimum value.</param>
        /// <param name="zoomLimitMax">digital zoom maximum value</param>
        /// <param name="zoomDigital">digital zoom value</param>
        private delegate void UpdateCurrentDigitalZoomCompleted(int zoomLimitMin, int zoomLimitMax, int zoomDigital);

        /// <summary>
        /// Delegate with processing to after completion of updating current Image Stabilizer Stetting.
        /// </summary>
        /// <param name="isType">ISTypeEnum</param>
        private delegate void UpdateCurrentISTypeCompleted(ISTypeEnum isType);
        #endregion

        #region Event

        /// <summary>
        /// Occurs when Current PresetNum is received.
        /// </summary>
        private event UpdateCurrentTotalNumberCompleted CurrentTotalPresetNumberReceived;

        /// <summary>
        /// Occurs when Current CameraNum is received.
        /// </summary>
        private event UpdateCurrentTotalNumberCompleted CurrentTotalCameraNumberReceived;

        /// <summary>
        /// Occurs when Current Preset is received.
        /// </summary>
        private event UpdateCurrentPresetCompleted CurrentPresetReceived;

        /// <summary>
        /// Occurs when Current Home is received.
        /// </summary>
        private event UpdateCurrentHomeCompleted CurrentHomeReceived;

        /// <summary>
        /// Occurs when Current DigitalZoom setting is received.
        /// </summary>
        private event UpdateCurrentDigitalZoomCompleted CurrentDigitalZoomReceived;

        /// <summary>
        /// Occurs when Current Image Stabilizer setting is received.
        /// </summary>
        private event UpdateCurrentISTypeCompleted CurrentImageStabilizerReceived;
        #endregion

        #endregion

        #region Status flags

        /// <summary>
        /// A Flag which executed first load.
        /// </summary>
        private bool isFirstLoading;

        /// <summary>
        /// A flag which executed reload.
        /// </summary>
        private bool isReloading;

        /// <summary>
        /// A flag which executed save.
        /// </summary>
        private bool isSaving;

        /// <summary>
        /// Gets a value indicating whether communicating. (Comminicating is true when Saving event, Reloading event or firstloading occurs)
        /// </summary>
        private bool IsCommunicating
        {
            // Any of the three flags blocks focus tracking and keeps the settings panel disabled
            // until the last one clears.
            get { return (isFirstLoading || isReloading || isSaving); }
        }
        #endregion

        /// <summary>
        /// A keyboard focus element before communicating,
        /// </summary>
        private IInputElement currentKeyboardFocus;

        #region AdminSetManager event handler

        /// <summary>
        /// Causes notification of the open end to a client.
        /// </summary>
        private void OpenCameraServerCompleted()
        {
            // The operation during loading is executed.
            if (!isFirstLoading)
            {
                // The server-open notice starts the admin session only during the first load;
                // later notices are ignored.
                return;
            }

            // Open an admin session with the camera.
            AdminSetManager manager = ((App)Application.Current).AdminSetMan;
            // The result of Open arrives in AdminSetOpenCompleted, which starts the read chain.
            manager.Open();
        }

        /// <summary>
        /// Causes notification of an exception to a client.
        /// </summary>
        /// <param name="exception">An occured exeption.</param>
        private void OpenCameraServerExcept(Exception exception)
        {
            // Close camera comuunication.
            ((App)Application.Current).AdminSetMan = null;
            ((App)Application.Current).WVHttpMan = null;

            // Both managers are dropped before reporting, so nothing keeps using the failed
            // connection.
            NetworkExcept(exception);
        }

        /// <summary>
        /// Displays a message for a network exception and exits if necessary.
        /// </summary>
        /// <param name="exception">An occured exeption.</param>
        private void NetworkExcept(Exception exception)
        {
            // Set default value with MessageCode.
            ViewRestrictMessageBox.MessageCode messageType = ViewRestrictMessageBox.MessageCode.Error_Connection;

            // Exception clarification based on response.
            WebException webException = exception as WebException;
            // The HTTP status picks the message first; the transport status checked below may then
            // override it.
            if (webException != null)
            {
                // conversion HttpWebResponse.
                HttpWebResponse response = webException.Response as HttpWebResponse;
                if (response != null)
                {
                    // Exception clarification based on response HttpstatusCode.
                    switch (response.StatusCode)
                    {
                        // if status code is PaymentRequired.
                        case HttpStatusCode.PaymentRequired:
                            // This keeps the default Error_Connection.
                            break;

                        // if status code is Unauthorized.
                        case HttpStatusCode.Unauthorized:
                        // if status code is ProxyAuthenticationRequired.
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            // change MessageCode Warning_CameraAuthentication.
                            messageType = ViewRestrictMessageBox.MessageCode.Warning_CameraAuthentication;
                            break;

                        // if status code is Forbidden.
                        case HttpStatusCode.Forbidden:
                            // change MessageCode Warning_InsifficientPrivilege.
                            messageType = ViewRestrictMessageBox.MessageCode.Warning_InsifficientPrivilege;
                            break;

                        // if status code is OK.
                        case HttpStatusCode.OK:
                            // only camera Operation Authority.
                            if (((WebException)exception).Message.StartsWith("Livescope-Status:"))
                            {
                                // Reads the three characters after the 17-character
                                // "Livescope-Status:" prefix as a status code. Other codes keep
                                // the default message.
                                switch (((WebException)exception).Message.Substring(17, 3))
                                {
                                    // Camera control is taken by another client.
                                    case "408":
                                        // change MessageCode Warning_Conflict.
                                        messageType = ViewRestrictMessageBox.MessageCode.Warning_Conflict;
                                        break;

                                    // When camera control is disabled.
                                    case "507":
                                        // change MessageCode Warning_InsifficientPrivilege.
                                        messageType = ViewRestrictMessageBox.MessageCode.Warning_InsifficientPrivilege;
                                        break;
                                }
                            }
                            break;
                    }
                }

                // Exception clarification based on responsestatus.
                switch (webException.Status)
                {
                    // if status is ReceiveFailure.
                    case WebExceptionStatus.ReceiveFailure:
                        // change MessageCode Warning_UrgedRestart.
                        messageType = ViewRestrictMessageBox.MessageCode.Warning_UrgedRestart;
                        // This overrides any message chosen from the HTTP status.
                        break;

                    // if status is Timeout.
                    case WebExceptionStatus.Timeout:
						// change MessageCode Warning_UrgedRestart.
                        messageType =ViewRestrictMessageBox.MessageCode.Warning_UrgedRestart;

						// Close camera comuunication.
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).WVHttpMan = null;
                        // After a timeout both managers are dropped, in addition to showing the
                        // restart message.
                        break;

                    // if status is TrustFailure.
                    case WebExceptionStatus.TrustFailure:
                        // Close camera comuunication.
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).WVHttpMan = null;
                        // TrustFailure drops both managers but keeps whatever message was chosen
                        // above.
                        break;
                }
            }

            // Display an error dialog and exit if necessary.
            ((App)Application.Current).ShowMessageAndShutdown(messageType);
        }

		/// <summary>
		/// Causes notification of the open completion to a client.
		/// </summary>
		/// <param name="code">A result code.</param>
		private void AdminSetOpenCompleted(AdminSetManager.Code code)
        {
			// The operation during loading is executed.
            if (!isFirstLoading)
            {
                // This is the same first-load guard as in OpenCameraServerCompleted.
                return;
            }
            
			// Cache of AdminSetManager instance.
            AdminSetManager manager = ((App)Application.Current).AdminSetMan;

            // Message code of the error dialog to display.
            ViewRestrictMessageBox.MessageCode messageType = ViewRestrictMessageBox.MessageCode.None;

            // Branch by result code.
            switch (code)
            {
                // InsifficientPrivilege.
                case AdminSetManager.Code.InsifficientPrivilege:
                    // Setting message code.
                    messageType = ViewRestrictMessageBox.MessageCode.Warning_InsifficientPrivilege;
                    break;

                // Authentication denied.
                case AdminSetManager.Code.AuthenticationFailure:
                    // Setting message code.
                    messageType = ViewRestrictMessageBox.MessageCode.Warning_CameraAuthentication;
                    // On Yes the session is closed, and AdminSetCloseCompleted reopens it.
                    // messageType stays None here, so no dialog or shutdown follows.
                    break;

                // A conflict.
                case AdminSetManager.Code.ResourceLockConflict:
                    // Impart a message to the administrator.
                    if (ViewRestrictMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, ViewRestrictMessageBox.MessageCode.Information_AdminConflict, null) == MessageBoxResult.Yes)
                    {
                        // I register a closing handler.
                        manager.CloseCompleted += new AdminSetManager.AdminTransactionCompletedDelegate(AdminSetCloseCompleted);

                        // and close the session.
                        manager.Close();
                    }
                    else
                    {
                        // Exit an appliction.
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).ApplicationShutdown();
                    }
                    break;

                // Success.
                case AdminSetManager.Code.Success:
                    // A request to obtain the preset number is given to a camera.
                    manager.Get(PRESET_NUM_PARAM.Split(','));
                    // First step of the load chain: preset count, camera count, presets, home
                    // positions, visible areas, panorama, then camera information. Each reply
                    // handled in AdminGetCompleted requests the next step.
                    break;

                // When other errors occured.
                default:
                    // Setting message code.
                    messageType = ViewRestrictMessageBox.MessageCode.Error_Connection;
                    // Any open result not listed above ends with the connection error.
                    break;
            }

            // Exit if messageType exists.
            if (messageType != ViewRestrictMessageBox.MessageCode.None)
            {
                // Dispplay an error message and exit.
                ((App)Application.Current).ShowMessageAndShutdown(messageType);
            }
        }

        /// <summary>
        /// Causes notification of the close completion to a client.
        /// </summary>
        /// <param name="code">A result code.</param>
        private void AdminSetCloseCompleted(AdminSetManager.Code code)
        {
            // Cache of AdminSetManager instance.
            AdminSetManager manager = ((App)Application.Current).AdminSetMan;

            // Unregister a handler.
            manager.CloseCompleted -= new AdminSetManager.AdminTransactionCompletedDelegate(AdminSetCloseCompleted);

            // Unsubscribing with a new delegate works because delegates compare by target and
            // method. Without it, a later Close would reopen the session again.
            switch (code)
            {
                // Success.
                case AdminSetManager.Code.Success:
                    // reopen a session.
                    manager.Open();
                    // The reopen reaches AdminSetOpenCompleted again. isFirstLoading is still
                    // true, so the load chain starts over from the preset count.
                    break;

                // Any failed close ends the program; no retry is made.
                default:
                    // Dispalay an error message and exit.
                    ((App)Application.Current).ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Error_Connection);
                    break;
            }
        }

        /// <summary>
        /// Causes notification of the end of acquisition to a client.
        /// </summary>
        /// <param name="code">A result code.</param>
        /// <param name="items">The list of name of the obtained parameter.</param>
        /// <param name="values">A list of settings of the obtained parameter a client.</param>
        private void AdminGetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            // Cache of AdminSetManager instance.
            AdminSetManager manager = ((App)Application.Current).AdminSetMan;

            // Replies are told apart by the joined item names. These equal the request constants,
            // because each request was the constant split on commas; for example, the first preset
            // request joins back to "ea00-0,ea01-0,...,ea07-0".
            try
            {
                // Success.
                if (code == AdminSetManager.Code.Success)
                {
                    // Save parameter name.
                    string parameter = string.Join(",", items);

                    // PresetNum case.
                    if (parameter.CompareTo(PRESET_NUM_PARAM) == 0)
                    {
                        // Save PresetNum.
                        totalPresetNumber = int.Parse(values[0]);

                        // Invoke CurrentTotalPresetNumberReceived event handler.
                        if (CurrentTotalPresetNumberReceived != null)
                        {
                            // Dispatcher.Invoke is synchronous, so arrays sized by these handlers
                            // exist before the next request is sent.
                            Dispatcher.Invoke(CurrentTotalPresetNumberReceived, int.Parse(values[0]));
                        }

                        // In case of loading.
                        if (isFirstLoading)
                        {
                            // Send request to get the camera number to the camera.
                            manager.Get(CAMERA_NUM_PARAM.Split(','));
                        }
                    }
                    // CameraNum case.
                    else if (parameter.CompareTo(CAMERA_NUM_PARAM) == 0)
                    {
                        // Save CameraNum.
                        totalCameraNumber = int.Parse(values[0]);

                        // Invoke CurrentTotalCameraNumberReceived event handler.
                        if (CurrentTotalCameraNumberReceived != null)
                        {
                            // A reload re-reads only the visible areas; presets and home positions
                            // keep their first-load values.
                            Dispatcher.Invoke(CurrentTotalCameraNumberReceived, int.Parse(values[0]));
                        }

                        // In case of loading.
                        if (isFirstLoading)
                        {
                            // Send request to get Preset Settings to the camera.
                            manager.Get(string.Format(PRESET_DATA_PARAM, 0).Split(','));
                        }
                        // In case of isReloading.
                        else if (isReloading)
                        {
                            // Send request to get Visible Area Settings to the camera.
                            manager.Get(string.Format(VISIBLE_AREA_PARAM, 0).Split(','));
                        }
                    }
                    // PresetData case.
                    else if (parameter.StartsWith(PRESET_DATA_PARAM.Substring(0, 5)))
                    {
                        // Check each preset setting.
                        for (int presetNum = 0; presetNum < totalPresetNumber; presetNum++)
                        {
                            // When parameter and setting value is matched.
                            if (parameter.CompareTo(string.Format(PRESET_DATA_PARAM, presetNum)) == 0)
                            {
                                // Invoke CurrentPresetReceived handler.
                                if (CurrentPresetReceived != null)
                                {
                                    // Presets, homes and visible areas are requested one index at
                                    // a time. The next request follows only the reply for the
                                    // current index, and after index total - 1 the chain moves to
                                    // the next group.
                                    Dispatcher.Invoke(CurrentPresetReceived, PresetInfo.Parse(values), presetNum);
                                }

                                // In case of loading.
                                if (isFirstLoading)
                                {
                                    // Except for the last.
                                    if (presetNum < totalPresetNumber - 1)
                                    {
                                        // Send request to get Preset Settings to the camera.
                                        manager.Get(string.Format(PRESET_DATA_PARAM, presetNum + 1).Split(','));
                                    }
                                    // In case of last.
                                    else
                                    {
                                        // Send request to get Home position to the camera.
                                        manager.Get(string.Format(HOME_POSITION_PARAM, 0).Split(','));
                                    }
                                }
                            }
                        }
                    }
                    // HomePosition case.
                    else if (parameter.StartsWith(HOME_POSITION_PARAM.Substring(0, 5)))
                    {
                        // Check each home position setting.
                        for (int camNum = 0; camNum < totalCameraNumber; camNum++)
                        {
                            // When parameter and setting value is matched.
                            if (parameter.CompareTo(string.Format(HOME_POSITION_PARAM, camNum)) == 0)
                            {
                                // Invoke CurrentHomeReceived handler.
                                if (CurrentHomeReceived != null)
                                {
                                    // Each home reply fills its camera index in currentHomes
                                    // through SetCurrentHome.
                                    Dispatcher.Invoke(CurrentHomeReceived, HomeInfo.Parse(values), camNum);
                                }

                                // The conditions correspond only for the load.
                                if (isFirstLoading)
                                {
                                    // Except for the last.
                                    if (camNum < totalCameraNumber - 1)
                                    {
                                        // Send request to get Home Settings to the camera.
                                        manager.Get(string.Format(HOME_POSITION_PARAM, camNum + 1).Split(','));
                                    }
                                    // In case of last.
                                    else
                                    {
                                        // Send request to get Visible Area Settings to the camera.
                                        manager.Get(string.Format(VISIBLE_AREA_PARAM, 0).Split(','));
                                    }
                                }
                            }
                        }

                    }
                    // VisibleArea case.
                    else if (parameter.StartsWith(VISIBLE_AREA_PARAM.Substring(0, 5)))
                    {
                        // Check each visible area setting.
                        for (int camNum = 0; camNum < totalCameraNumber; camNum++)
                        {
                            // When parameter and setting value is matched.
                            if (parameter.CompareTo(string.Format(VISIBLE_AREA_PARAM, camNum)) == 0)
                            {
                                // The conditions correspond to when the load or reload.
                                if (isFirstLoading || isReloading)
                                {
                                    // Except for the last.
                                    if (camNum < totalCameraNumber - 1)
                                    {
                                        // Send request to get next camera Visible Area Settings to the camera.
                                        manager.Get(string.Format(VISIBLE_AREA_PARAM, camNum + 1).Split(','));
                                    }
                                        
                                    // In case of last.
                                    else
                                    {
                                        // Cache of WVHttpManager instance.
                                        WVHttpManager WVManager = ((App)Application.Current).WVHttpMan;

                                        // Get panoramaimage.
                                        WVManager.GetPanoramaImage(new PanoramaImageParameter());
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception above, such as an int.Parse failure, becomes a code outside the
                // listed cases, which the switch below reports as Error_LoadSettings.
                code = (AdminSetManager.Code)(-100);
            }
            finally
            {
                // This runs both for error codes from the camera and for exceptions caught above.
                // NotImplemented shuts the program down without a dialog.
                if (code != AdminSetManager.Code.Success)
                {
                    // Message code of the error dialog to display.
                    ViewRestrictMessageBox.MessageCode messageType = ViewRestrictMessageBox.MessageCode.None;

                    // Branch by result code.
                    switch (code)
                    {
                        // InsifficientPrivilege.
                        case AdminSetManager.Code.InsifficientPrivilege:
                            messageType = ViewRestrictMessageBox.MessageCode.Warning_InsifficientPrivilege;
                            break;

                        // When an error occurs due to a communication.
                        case AdminSetManager.Code.RequestInitializingFailure:
                        // Transport failures show the connection error instead of the load error.
                        case AdminSetManager.Code.RequestSetupFailure:
                        case AdminSetManager.Code.RequestTransferFailure:
                        case AdminSetManager.Code.ReceiveHeaderFailure:
                        case AdminSetManager.Code.ReceiveDataFailure:
                            messageType = ViewRestrictMessageBox.MessageCode.Error_Connection;
                            break;

                        // When other errors occured.
                        default:
                            // Any other code, including the one set by the catch, is reported as a
                            // failure to load settings.
                            messageType = ViewRestrictMessageBox.MessageCode.Error_LoadSettings;
                            break;
                    }

                    // when code is NotImplemented.
                    if (code == AdminSetManager.Code.NotImplemented)
                    {
                        // Close an appliction.
                        ((App)Application.Current).ApplicationShutdown();
                    }
                        // During normal operation.
                    else
                    {
                        // Dispplay an error message and exit.
                        ((App)Application.Current).ShowMessageAndShutdown(messageType);
                    }
                }
            }
        }
        #endregion

        #region WVHttpManager event handler


        /// <summary>
        /// Causes notification of the end of the acquisition response to a client.
        /// </summary>
        /// <param name="panoramaImageData">The image data obtained from a camera.</param>
        private void GetPanoramaImageCompleted(byte[] panoramaImageData)
        {
            // The operation during loading is executed.
            if (!(isFirstLoading || isReloading))
            {
                // Panorama replies outside a load or reload are ignored.
                return;
            }

            // When reload is finished.
            if (isReloading)
            {
                // The reload ends here, but camera information is still requested below, and its
                // reply restarts the video stream.
                Dispatcher.Invoke(new CommunicationCompleted(ReloadCompleted));
            }
            // Cache of WVHttpManager instance.
            WVHttpManager manager = ((App)Application.Current).WVHttpMan;

            // Start Information CGI to acquire the camera.
            manager.StartGetCameraInformation(null, CameraInformation.CameraInformationType.Capped, -1);
        }

        /// <summary>
        /// Causes notification of an exception to a client.
        /// </summary>
        /// <param name="exception">An occured exeption.</param>
        private void GetPanoramaImageExcept(Exception exception)
        {
            // Exception clarification based on response.
            WebException webException = exception as WebException;
            // A 404 means the camera has no panorama image. Loading continues with null data
            // instead of failing.
            if (webException != null)
            {
                // conversion HttpWebResponse.
                HttpWebResponse response = webException.Response as HttpWebResponse;
                if (response != null)
                {
                    // if status code is NotFound.
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        // set blank to panoramaimage.
                        GetPanoramaImageCompleted(null);

                        // Exception-handling is not performed because it is processing at normal time.
                        return;
                    }
                }
            }

            // Any other failure goes through the common network message and shutdown.
            NetworkExcept(exception);
        }

        /// <summary>
        /// Causes notification of the end of the acquisition response to a client.
        /// </summary>
        /// <param name="cameraInfo">Obtained camera information.</param>
        private void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // An array of parameter names that you want to acquire.
            string[] parameters = new string[] { "c.1.zoom.limit.min", "c.1.zoom.limit.max", "c.1.zoom.d", "c.1.is" };

            // An array of object types of a value that you want to acquire.
            Type[] types = new Type[] { typeof(int), typeof(int), typeof(int), typeof(string) };
            // Parameters and types are matched by index: c.1.is is read as a string, the rest as
            // int.
            CameraInformation.CameraOperator[] cameraOperators;

            // Acquires the value of the parameter specified.
            object[] values = cameraInfo.GetLastCameraInformationArray(parameters, types, out cameraOperators);

            // Digitalzoom value.
            int zoomLimitMin = int.MinValue;
            int zoomLimitMax = int.MinValue;
            int zoomDigital = int.MinValue;

            // Image Stabilizer value.
            string isType = null;

            // Entries the camera did not return come back null and leave the int.MinValue defaults
            // in place.
            for (int i = 0; i < values.Length; i++)
            {
                // Process only the values contained in the Camera Information.
                if (values[i] != null)
                {
                    switch (parameters[i])
                    {
                        case "c.1.zoom.limit.min":
                            zoomLimitMin = (int)values[i];
                            break;

                        case "c.1.zoom.limit.max":
                            zoomLimitMax = (int)values[i];
                            break;

                        case "c.1.zoom.d":
                            zoomDigital = (int)values[i];
                            break;

                        case "c.1.is":
                            isType = string.Copy((string)values[i]);
                            break;
                    }
                }
            }

            // Invoke CurrentDigitalZoomReceived delegate.
            if (zoomLimitMin != int.MinValue
                || zoomLimitMax != int.MinValue
                || zoomDigital != int.MinValue)
            {
                // Sent when at least one zoom value arrived. SetCurrentDigitalZoom keeps the
                // earlier values for the others.
                if (CurrentDigitalZoomReceived != null)
                {
                    Dispatcher.Invoke(CurrentDigitalZoomReceived, zoomLimitMin, zoomLimitMax, zoomDigital);
                }
            }

            // Invoke CurrentImageStabilizerReceived delegate.
            if (!string.IsNullOrEmpty(isType) && CurrentImageStabilizerReceived != null)
            {
                ISTypeEnum currentIsType;

                // Current type of Image stabilizing system.
                switch (isType)
                {
                    // The content of the parameter is "on1".
                    case "on1":
                        currentIsType = ISTypeEnum.On1;
                        break;
                    // The content of the parameter is "on2".
                    case "on2":
                        currentIsType = ISTypeEnum.On2;
                        break;
                    // Any value other than "on1" or "on2" is shown as off.
                    default:
                        currentIsType = ISTypeEnum.Off;
                        break;
                }

                Dispatcher.Invoke(CurrentImageStabilizerReceived, currentIsType);
            }

            // respond to the first load completion.
            if (isFirstLoading)
            {
                // Only the first load is completed here; reload and save are completed by their
                // own handlers.
                Dispatcher.Invoke(new CommunicationCompleted(FirstLoadCompleted));
            }

            // Cache of WVHttpManager instance.
            WVHttpManager manager = ((App)Application.Current).WVHttpMan;

            // Start Video stream.
            manager.StartReceiveVideoStream(new VideoStreamParameter());
        }

        #endregion

        #region handler for sending response

        /// <summary>
        /// Causes notification of the end of the acquisition of response to a client.
        /// </summary>
        /// <param name="code">A result code.</param>
        /// <param name="items">The list of name of the obtained parameter.</param>
        /// <param name="values">A list of settings of the obtained parameter a client.</param>
        private void AdminSetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            // Cache of AdminSetManager instance.
            AdminSetManager manager = ((App)Application.Current).AdminSetMan;

            // This is the reply to Set. Success triggers Save, whose result arrives in
            // AdminSaveCompleted.
            switch (code)
            {
                // Success.
                case AdminSetManager.Code.Success:
                    // Save the Admin Settings.
                    manager.Save();
                    break;

                // Nothing is done when not implemented.
                case AdminSetManager.Code.NotImplemented:
                    // NotImplemented neither saves nor reports anything.
                    break;

                // A conflict.
                case AdminSetManager.Code.ResourceLockConflict:
                    // Disconnect from the camera.
                    ((App)Application.Current).AdminSetMan = null;

                    // Display an error message and exit.
                    ((App)Application.Current).ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Warning_Conflict);
                    break;

                // InsifficientPrivilege.
                case AdminSetManager.Code.InsifficientPrivilege:
                    // Display an error message and exit.
                    ((App)Application.Current).ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Warning_InsifficientPrivilege);
                    break;

                // When an error occurs due to a communication.
                case AdminSetManager.Code.RequestInitializingFailure:
                case AdminSetManager.Code.RequestSetupFailure:
                case AdminSetManager.Code.RequestTransferFailure:
                case AdminSetManager.Code.ReceiveHeaderFailure:
                case AdminSetManager.Code.ReceiveDataFailure:
                // Any unlisted code is treated as a connection error and shuts the program down.
                default:
                    // Display an error message and exit.
                    ((App)Application.Current).ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Error_Connection);
                    break;
            }
        }

        /// <summary>
        /// Causes notification of the save completion of response to a client.
        /// </summary>
        /// <param name="code">Result code.</param>
        private void AdminSaveCompleted(AdminSetManager.Code code)
        {
            // Only Success completes the save on the page; every other code ends in
            // ShowMessageAndShutdown.
            switch (code)
            {
                // Success.
                case AdminSetManager.Code.Success:
                    // Execute transition to the camera for saving was successful.
                    Dispatcher.Invoke(new CommunicationCompleted(SaveCompleted));

                    // Save button Disable.
                    Dispatcher.Invoke(new Action(() => Control_Button_Save.IsEnabled = false));

                    // Flag changes during save complete.
                    ((App)Application.Current).IsSavedSetting = true;
                    break;

                // Operation Lock conflicts.
                case AdminSetManager.Code.ResourceLockConflict:
                    // Dispose camera Connection.
                    ((App)Application.Current).AdminSetMan = null;

                    // When an error occurs an error message is displayed and exit.
                    ((App)Application.Current).ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Warning_Conflict);
                    break;

                // InsifficientPrivilege.
                case AdminSetManager.Code.InsifficientPrivilege:
                    // When an error occurs an error message is displayed and exit.
                    ((App)Application.Current).ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Warning_InsifficientPrivilege);
                    break;

                // When an error occurs due to a communication.
                case AdminSetManager.Code.RequestInitializingFailure:
                case AdminSetManager.Code.RequestSetupFailure:
                case AdminSetManager.Code.RequestTransferFailure:
                case AdminSetManager.Code.ReceiveHeaderFailure:
                case AdminSetManager.Code.ReceiveDataFailure:
                    // When an error occurs an error message is displayed and exit.
                    ((App)Application.Current).ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Error_Connection);
                    break;

                // When other errors occured.
                default:
                    // Flag changes during save error.
                    ((App)Application.Current).IsSavedSetting = false;

                    // When an error occurs an error message is displayed and exit.
                    ((App)Application.Current).ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Error_Connection);
                    break;
            }
        }
        #endregion

        #region Communicating flag manage method

        /// <summary>
        /// This method dose setting after first load completed.
        /// </summary>
        private void FirstLoadCompleted()
        {
            // Reset status flags.
            isFirstLoading = false;

            // Enable this page.
            IsEnabled = true;

            // If is not communicated.
            if (!IsCommunicating)
            {
                // Setting page contents enabled.
                Control_StackPanel_Settings.IsEnabled = true;

                // Restore keyboard focus.
                if (Keyboard.Focus(currentKeyboardFocus) == null)
                {
                    // If the saved element can no longer take focus, focus goes to the page
                    // content instead.
                    Keyboard.Focus(Content as IInputElement);
                }
            }
        }

        /// <summary>
        /// This method dose setting after reload completed.
        /// </summary>
        private void ReloadCompleted()
        {
            // Reset status flags.
            isReloading = false;

            // If is not communicated.
            if (!IsCommunicating)
            {
                // Setting page contents enabled.
                Control_StackPanel_Settings.IsEnabled = true;

                // Restore keyboard focus.
                if (Keyboard.Focus(currentKeyboardFocus) == null)
                {
                    Keyboard.Focus(Content as IInputElement);
                }
            }
        }

        /// <summary>
        /// This method dose setting after save completed.
        /// </summary>
        private void SaveCompleted()
        {
            // Reset status flags.
            isSaving = false;

            // If is not communicated.
            if (!IsCommunicating)
            {
                // Setting page contents enabled.
                Control_StackPanel_Settings.IsEnabled = true;

                // Restore keyboard focus.
                if (Keyboard.Focus(currentKeyboardFocus) == null)
                {
                    Keyboard.Focus(Content as IInputElement);
                }
            }
        }
        #endregion

        #region Received Information managing method

        /// <summary>
        /// This method dose setting currentPresets's length after PresetNumReceived Invoked.
        /// </summary>
        /// <param name="length">PresetNum</param>
        private void SetCurrentPresetsLength(int length)
        {
            // The array is reset on every count received, and preset entries are filled later by
            // SetCurrentPreset.
            currentPresets = new PresetInfo[length];
        }

        /// <summary>
        /// This method dose setting currentHomes's length after CameraNumReceived Invoked.
        /// </summary>
        /// <param name="length">CameraNum</param>
        private void SetCurrentHomesLength(int length)
        {
            currentHomes = new HomeInfo[length];
        }

        /// <summary>
        /// This method dose setting information of index presetNum.
        /// </summary>
        /// <param name="info">EA07 Parameter data</param>
        /// <param name="presetNum">Preset count</param>
        private void SetCurrentPreset(PresetInfo info, int presetNum)
        {
            // Negative indices are ignored. Larger indices grow the array instead of throwing,
            // keeping entries already stored.
            if (presetNum < 0)
            {
                return;
            }

            // When presetNum is bigger than currentPresets.Length.
            if (currentPresets.Length < presetNum + 1)
            {
                // Expand currentPresets.Length.
                Array.Resize<PresetInfo>(ref currentPresets, presetNum + 1);
            }

            currentPresets[presetNum] = info;
        }

        /// <summary>
        /// This method dose setting information of index camNum.
        /// </summary>
        /// <param name="info">DB11 Parameter data.</param>
        /// <param name="camNum">Home count.</param>
        private void SetCurrentHome(HomeInfo info, int camNum)
        {
            // When const camNum is smaller than 0.
            if (camNum < 0)
            {
                // As with presets, a negative index is ignored and a larger one grows the array.
                return;
            }

            // When const camNum is bigger than currentHome.Length.
            if (currentHomes.Length < camNum + 1)
            {
                // Expand CurrentHome.Length.
                Array.Resize<HomeInfo>(ref currentHomes, camNum + 1);
            }

            // Save home position as elemtent objects.
            currentHomes[camNum] = info;
        }

        /// <summary>
        /// This method dose setting information of DigitalZoom setting.
        /// </summary>
        /// <param name="zoomLimitMin">digitalzoom minimum value.</param>
        /// <param name="zoomLimitMax">digitalzoom maximum value.</param>
        /// <param name="zoomDigital">digitalzoom value.</param>
        private void SetCurrentDigitalZoom(int zoomLimitMin, int zoomLimitMax, int zoomDigital)
        {
            // When null is first invokes.
            if (currentDigitalZoom == null)
            {
                // Created on first use. UpdateDigitalZoomLabels is subscribed later to the same
                // event and relies on it existing.
                currentDigitalZoom = new DigitalZoomInfo();
            }

            // If digitalzoom minimum value is received.
            if (zoomLimitMin != int.MinValue)
            {
                // int.MinValue means the value was not in this reply, so the previous one is kept.
                currentDigitalZoom.ZoomLimitMin = zoomLimitMin;
            }

            // If digitalzoom maximum value is received.
            if (zoomLimitMax != int.MinValue)
            {
                currentDigitalZoom.ZoomLimitMax = zoomLimitMax;
            }

            // If digitalzoom value is received.
            if (zoomDigital != int.MinValue)
            {
                currentDigitalZoom.ZoomDigital = zoomDigital;
            }
        }

        #endregion

        /// <summary>
        /// This method dose update ZoomOn/ZoomOff label.
        /// </summary>
        /// <param name="zoomLimitMin">digitalzoom minimum value.</param>
        /// <param name="zoomLimitMax">digitalzoom maximum value.</param>
        /// <param name="zoomDigital">digitalzoom value.</param>
        private void UpdateDigitalZoomLabels(int zoomLimitMin, int zoomLimitMax, int zoomDigital)
        {
            // This reads currentDigitalZoom rather than the arguments. SetCurrentDigitalZoom was
            // subscribed earlier, so the merged values are already in place.
            Control_Label_OnDZ.Visibility = (currentDigitalZoom.IsActive) ? Visibility.Visible : Visibility.Collapsed;
            Control_Label_OffDZ.Visibility = (currentDigitalZoom.IsActive) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// This method dose update ISOn/ISOff label.
        /// </summary>
        /// <param name="isType">Current type of Image stabilizing system.</param>
        private void UpdateISTypeLabels(ISTypeEnum isType)
        {
            // Exactly one of the three labels is visible for any ISTypeEnum value.
            Control_Label_OffIS.Visibility = (isType == ISTypeEnum.Off) ? Visibility.Visible : Visibility.Collapsed;
            Control_Label_On1IS.Visibility = (isType == ISTypeEnum.On1) ? Visibility.Visible : Visibility.Collapsed;
            Control_Label_On2IS.Visibility = (isType == ISTypeEnum.On2) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// This method sets page controls to Enabled or Disabled by ApplyButton's State.
        /// </summary>
        /// <param name="sender">Relative control.</param>
        private void EnablePageControlsByApplyButton(ApplyViewRestrictControl sender)
        {
            // IsApply's state.
            bool isEnabled = Control_UserControl_Apply.IsApply;
            
            // Each control's enables or disables. 
            Control_UserControl_TopEdge.IsEnabled = isEnabled;
            // The apply control and the save button stay enabled, so switching the restriction off
            // can still be saved.
            Control_UserControl_BottomEdge.IsEnabled = isEnabled;
            Control_UserControl_LeftEdge.IsEnabled = isEnabled;
            Control_UserControl_RightEdge.IsEnabled = isEnabled;
            Control_UserControl_TeleEdge.IsEnabled = isEnabled;
            Control_UserControl_WideEdge.IsEnabled = isEnabled;
            Control_CommonControl_Panorama.IsEnabled = isEnabled;
            Control_Button_Preview.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Updates the enable state of save button.
        /// This handler is invoked when apply control or edge controls' IsDirtyChanged event has occured.
        /// </summary>
        /// <param name="sender">Instance of the control has changed its isDirty property.</param>
        private void UpdateSaveButtonEnable(object sender)
        {
            // "dirty" because at least one of the conrols has changed value.
            bool isDirty = false;

            // Check each controls IsDirty.
            if (Control_UserControl_Apply.IsDirty)
            {
                // A dirty apply control decides the result alone; the edge controls are not
                // checked in that case.
                isDirty = true;
            }
            else
            {
                // The six edge controls are scanned, and the first dirty one ends the loop.
                EdgeControl[] edgeControls = new EdgeControl[] {
                    Control_UserControl_TopEdge, Control_UserControl_BottomEdge,
                    Control_UserControl_LeftEdge, Control_UserControl_RightEdge,
                    Control_UserControl_TeleEdge, Control_UserControl_WideEdge
                };

                for (int i = 0; i < edgeControls.Length; i++)
                {
                    if (edgeControls[i].IsDirty)
                    {
                        isDirty = true;
                        break;
                    }
                }
            }
            
            // Convert context of Control_Button_Save.IsEnabled and IsSavedSetting variables when context of isDirty has changed. 
            Control_Button_Save.IsEnabled = isDirty;
            ((App)Application.Current).IsSavedSetting = !isDirty;
        }

        /// <summary>
        /// Event hendler when the view area setting was changed.
        /// </summary>
        /// <param name="info">view area setting</param>
        private void Control_CommonControl_Panorama_Changed(VisibleAreaInfo info)
        {
            // Each Value setter clamps to that control's range, so the text may differ from what
            // the panorama reported.
            Control_UserControl_TopEdge.Value = info.Top;
            Control_UserControl_BottomEdge.Value = info.Bottom;
            Control_UserControl_LeftEdge.Value = info.Left;
            Control_UserControl_RightEdge.Value = info.Right;
            Control_UserControl_TeleEdge.Value = info.Tele;
            Control_UserControl_WideEdge.Value = info.Wide;
        }
        #endregion

        #region Control Event Handler
        // Reload button event handler.
        private void Control_Button_Load_Click(object sender, RoutedEventArgs e)
        {
            // Start reloading the settings from the camera.
            isReloading = true;

            // Setting page contents Disabled.
            Control_StackPanel_Settings.IsEnabled = false;

            // Send request to get Visible Area Settings to the camera.
            ((App)Application.Current).AdminSetMan.Get(string.Format(VISIBLE_AREA_PARAM, 0).Split(','));
        }

        // View restriction preview event handler.
        private void Control_Button_Preview_Click(object sender, RoutedEventArgs e)
        {
            // If the Button is preview Button,
            if (sender == Control_Button_Preview)
            {
                // Save ErrorMessage.
                string statusMessage = string.Empty;

                // Close current MessageBox.
                ((App)Application.Current).MsgBoxEx.HideModeless();

                // Check EdgeCtrl value correct.
                if (CheckEdgeCtrlsValue(out statusMessage) != EdgeCheckResult.Normality)
                {
                    // Display error message.
                    ViewRestrictMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, ViewRestrictMessageBox.MessageCode.Warning_Preview, statusMessage);
                    // The frame is not redrawn while any edge fails the format, range or order
                    // checks. CheckEdgeCtrlsValue may already have rewritten valid entries to
                    // whole hundredths.
                    return;
                }
            }
            
            // Create VisivleAreaInfo.
            VisibleAreaInfo visibleArea = new VisibleAreaInfo();
            // The Value getters clamp, and an empty field gives int.MinValue, which the panorama
            // receives as is.
            visibleArea.IsApply = Control_UserControl_Apply.IsApply;
            visibleArea.Top = Control_UserControl_TopEdge.Value;
            visibleArea.Bottom = Control_UserControl_BottomEdge.Value;
            visibleArea.Left = Control_UserControl_LeftEdge.Value;
            visibleArea.Right = Control_UserControl_RightEdge.Value;
            visibleArea.Tele = Control_UserControl_TeleEdge.Value;
            visibleArea.Wide = Control_UserControl_WideEdge.Value;

            // View restript preview.
            Control_CommonControl_Panorama.ChangePreviewFrame(visibleArea);
        }

        /// <summary>
        /// Save button event handler.
        /// </summary>
        /// <param name="sender">Relative control.</param>
        /// <param name="e">Parameter of this event.</param>
        private void Control_Button_Save_Click(object sender, RoutedEventArgs e)
        {
            // During save is true.
            isSaving = true;

            // Setting page contents disabled.
            Control_StackPanel_Settings.IsEnabled = false;

            // Close current MessageBox.
            ((App)Application.Current).MsgBoxEx.HideModeless();

            // Save Error Message.
            string statusMessage = string.Empty;

            // Exception process except normal.
            if (CheckEdgeCtrlsValue(out statusMessage) != EdgeCheckResult.Normality)
            {
                // View error dialog and operation complete.
                ViewRestrictMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, ViewRestrictMessageBox.MessageCode.Warning_ApplySettingsWithInvalidSettings, statusMessage);
                // SaveCompleted clears isSaving and re-enables the panel, undoing the setup at the
                // top of this handler.
                SaveCompleted();
                return;
            }

            // Visible area settings.
            VisibleAreaInfo visibleArea = new VisibleAreaInfo();
            // The values sent below follow VISIBLE_AREA_PARAM order. db20 gets "1" or "0" for
            // IsApply; db21 to db26 get top, bottom, left, right, tele and wide as hundredths
            // divided by 100, or empty when unset. For example, Top 1250 is sent as the string for
            // 12.5.
            visibleArea.IsApply = Control_UserControl_Apply.IsApply;
            visibleArea.Top = Control_UserControl_TopEdge.Value;
            visibleArea.Bottom = Control_UserControl_BottomEdge.Value;
            visibleArea.Left = Control_UserControl_LeftEdge.Value;
            visibleArea.Right = Control_UserControl_RightEdge.Value;
            visibleArea.Tele = Control_UserControl_TeleEdge.Value;
            visibleArea.Wide = Control_UserControl_WideEdge.Value;

            // Repaint pan-tilt and numerical.
            Control_CommonControl_Panorama.ChangePreviewFrame(visibleArea);

            // When presets or home position are out of range.
            if (!IsPresetAndHomeInRange(visibleArea, out statusMessage))
            {
                // Display a message and cancel unless OK is chosen.
                if (ViewRestrictMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, ViewRestrictMessageBox.MessageCode.Information_ApplySettingsWithOutsidePresetAndHome, statusMessage)
                    != MessageBoxResult.OK)
                {
                    // Operation complete.
                    SaveCompleted();
                    // Cancelling leaves the preview frame redrawn with the unsaved values. On the
                    // path that sends, isSaving stays true until AdminSaveCompleted reports
                    // success.
                    return;
                }
            }

            // Cache of AdminSetManager instance.
            AdminSetManager manager = ((App)Application.Current).AdminSetMan;

            // Save parameter.
            string[] values = new string[] {
                    visibleArea.IsApply ? "1" : "0", 
                    visibleArea.Top == int.MinValue ? string.Empty : DoubleForVBAdminTools.ConvertString(visibleArea.Top / 100d),
                    visibleArea.Bottom == int.MinValue ? string.Empty : DoubleForVBAdminTools.ConvertString(visibleArea.Bottom / 100d), 
                    visibleArea.Left == int.MinValue ? string.Empty : DoubleForVBAdminTools.ConvertString(visibleArea.Left / 100d),
                    visibleArea.Right == int.MinValue ? string.Empty : DoubleForVBAdminTools.ConvertString(visibleArea.Right / 100d), 
                    visibleArea.Tele == int.MinValue ? string.Empty : DoubleForVBAdminTools.ConvertString(visibleArea.Tele / 100d),             
                    visibleArea.Wide == int.MinValue ? string.Empty : DoubleForVBAdminTools.ConvertString(visibleArea.Wide / 100d)
                };

            // Parameter settings.
            manager.Set(string.Format(VISIBLE_AREA_PARAM, 0).Split(','), values);
        }
        #endregion

        #region Check method of EdgeCtrl

        /// <summary>
        /// checks for each of the worthlessness of visible area's edeg controler value.
        /// </summary>
        /// <param name="statusMessage">output string that storage of exception information.</param>
        /// <returns>Normality -1: Error within normal range</returns>
        private EdgeCheckResult CheckEdgeCtrlsValue(out string statusMessage)
        {
            // initialize statusmessage.
            statusMessage = string.Empty;

            // typecast with an array of the EdgeCtrl.
            EdgeControl[] edgeControls = new EdgeControl[] {
                    Control_UserControl_TopEdge, Control_UserControl_BottomEdge,
                    Control_UserControl_LeftEdge, Control_UserControl_RightEdge,
                    Control_UserControl_TeleEdge, Control_UserControl_WideEdge
                };

            // In accordance with an array of the EdgeCtrl.
            for (int index = 0; index < edgeControls.Length; index++)
            {
                // When format is regular.
                if (edgeControls[index].IsRegularFormat)
                {
                    // Drop the fraction of the value.
                    edgeControls[index].DropFraction();
                }
                // When format is failure.
                else
                {
                    // In case of exception occurred.
                    if (statusMessage.Length != 0)
                    {
                        // When statusmessage contains, add linefeed.
                        statusMessage = statusMessage + "\n";
                    }

                    // Exception handling acquiring exception text.
                    try
                    {
                        // Clarification exception text FormatErrorStatusMessage.
                        string errorMessage = (string)Application.Current.FindResource("Other_FormatErrorStatusMessage");

                        // Storage exception text.
                        statusMessage = statusMessage + string.Format(errorMessage, edgeControls[index].Label);
                    }
                    catch
                    { }
                }
            }

            // When exception occurs.
            if (!string.IsNullOrEmpty(statusMessage))
            {
                // Returns of the exception code.
                return EdgeCheckResult.FormatError;
            }

            // In accordance with an array of the EdgeCtrl.
            for (int index = 0; index < edgeControls.Length; index++)
            {
                // When range is outside.
                if (edgeControls[index].IsInsideRenge == false)
                {
                    // In case of exception occurred.
                    if (statusMessage.Length != 0)
                    {
                        // When statusmessage contains, add linefeed.
                        statusMessage = statusMessage + "\n";
                    }

                    // Exception handling acquiring exception text.
                    try
                    {
                        // Clarification exception text OverRengeStatusMessage.
                        string errorMessage = (string)Application.Current.FindResource("Other_OverRengeStatusMessage");

                        // Storage exception text.
                        statusMessage = statusMessage + string.Format(errorMessage, edgeControls[index].Label);
                    }
                    catch
                    { }
                }
            }

            // When exception occurs.
            if (!string.IsNullOrEmpty(statusMessage))
            {
                // Returns of the exception code.
                return EdgeCheckResult.OverRengeError;
            }

            // Top value acquisition.
            int topValue = Control_UserControl_TopEdge.Value;

            // Bottom value acquisition.
            int bottomValue = Control_UserControl_BottomEdge.Value;
            
            // When Top is not above Bottom.
            if (topValue != int.MinValue && bottomValue != int.MinValue && topValue <= bottomValue)
            {
                // In case of exception occurred.
                if (statusMessage.Length != 0)
                {
                    // When statusmessage contains, add linefeed.
                    statusMessage = statusMessage + "\n";
                }

                // Exception handling acquiring exception text.
                try
                {
                    // Clarification exception text TopBottomErrStatusMessage.
                    string errorMessage = (string)Application.Current.FindResource("Other_TopBottomErrStatusMessage");

                    // Storage exception text.
                    statusMessage = statusMessage + errorMessage;
                }
                catch { }
            }

            // Left value acquisition.
            int leftValue = Control_UserControl_LeftEdge.Value;
            
            // Right value acquisition.
            int rightValue = Control_UserControl_RightEdge.Value;

            // When Left is not left of Right.
            if (leftValue != int.MinValue && rightValue != int.MinValue && leftValue >= rightValue)
            {
                // In case of exception occurred.
                if (statusMessage.Length != 0)
                {
                    // When statusmessage contains, add linefeed.
                    statusMessage = statusMessage + "\n";
                }

                // Exception handling acquiring exception text.
                try
                {
                    // Clarification exception text LeftRightErrStatusMessage.
                    string errorMessage = (string)Application.Current.FindResource("Other_LeftRightErrStatusMessage");

                    // Storage exception text.
                    statusMessage = statusMessage + errorMessage;
                }
                catch { }
            }

            // Tele value acquisition.
            int teleValue = Control_UserControl_TeleEdge.Value;

            // Wide value acquisition.
            int wideValue = Control_UserControl_WideEdge.Value;
            
            // When Tele is bigger than Wide.
            if (teleValue != int.MinValue && wideValue != int.MinValue && teleValue > wideValue)
            {
                // In case of exception occurred.
                if (statusMessage.Length != 0)
                {
                    // When statusmessage contains, add linefeed.
                    statusMessage = statusMessage + "\n";
                }

                // Exception handling acquiring exception text.
                try
                {
                    // Clarification exception text TeleWideErrStatusMessage.
                    string errorMessage = (string)Application.Current.FindResource("Other_TeleWideErrStatusMessage");

                    // Storage exception text.
                    statusMessage = statusMessage + errorMessage;
                }
                catch { }
            }
                    
            // When exception occurs.
            if (!string.IsNullOrEmpty(statusMessage))
            {
                // Returns of the exception code.
                return EdgeCheckResult.ConsistencyError;
            }

            // Normal return.
            return EdgeCheckResult.Normality;
        }

        /// <summary>
        /// check the edge value which set in view restriction and ptz value of camera.
        /// </summary>
        /// <param name="info">the visible area infomation.</param>
        /// <param name="statusMessage">output string that storage of exception information.</param>
        /// <returns>true:normal and ok operation; false:something wrong.</returns>
        private bool IsPresetAndHomeInRange(VisibleAreaInfo info, out string statusMessage)
        {
            // initialize statusmessage.
            statusMessage = string.Empty;

            // When apply is false, return directlly.
            if (!info.IsApply)
            {
                // return normal, because no edge value.
                return true;
            }

            // Saved the PTZ inormation which need to compare with new value.
            List<PTZInfo> ptzForNotifyExceptionList = new List<PTZInfo>();

            // Saved the PTZ according text.
            List<string> ptzNameForNotifyExceptionList = new List<string>();

            // Compose the pteset information.
            for (int i = 0; i < currentPresets.Length; i++)
            {        
                // Check its the root camera's preset.
                if (currentPresets[i].CameraNum == 0)
                {
                    // Add into the checking.
                    ptzForNotifyExceptionList.Add(currentPresets[i]);

                    // Try to get the right string.
                    string addString = string.Empty;
                    // Only presets with CameraNum 0 are checked, matching home position 0 and the
                    // visible area for index 0 that is saved.
                    try
                    {
                        // Preset names are one-based, so index 0 shows as number 1.
                        addString = (string)Application.Current.FindResource("Other_PresetNum");
                    }
                    catch { }

                    // Saved its text.
                    ptzNameForNotifyExceptionList.Add(string.Format(addString, (i + 1).ToString()));
                }
            }

            // Add home position information into the checking.
            ptzForNotifyExceptionList.Add(currentHomes[0]);
            // The home entry is appended last, so its name lines up at the same index in the name
            // list. Positions missing pan, tilt or zoom are skipped below.
            string homeString = string.Empty;
            try
            {
                homeString = (string)Application.Current.FindResource("Other_HomeOfCamera");
            }
            catch { }

            // Add home position text into the list.
            ptzNameForNotifyExceptionList.Add(homeString);

            // Checking every position.
            for (int i = 0; i < ptzForNotifyExceptionList.Count; i++)
            {
                // dose not compare when a value is not set.
                if (ptzForNotifyExceptionList[i].Pan != int.MinValue && ptzForNotifyExceptionList[i].Tilt != int.MinValue && ptzForNotifyExceptionList[i].Zoom != int.MinValue)
                {
                    // Compare the top value.
                    if (info.Top != int.MinValue)
                    {
                        // Three eighths of the zoom value.
                        int zoomMargin = (ptzForNotifyExceptionList[i].Zoom * 3 + 7) / 8;
                        // Top must be at least tilt plus the ceiling of 3/8 of the zoom. For
                        // example, tilt 1000 with zoom 4000 gives (12000 + 7) / 8 = 1500, so any
                        // Top below 2500 is reported.
                        int topMinimum = ptzForNotifyExceptionList[i].Tilt + zoomMargin;

                        if (info.Top < topMinimum)
                        {
                            // In case of exception occurred.
                            if (statusMessage.Length != 0)
                            {
                                // When statusmessage contains, add linefeed.
                                statusMessage = statusMessage + "\n";
                            }

                            // Add basic positon informaition into the statusmessage.
                            statusMessage = statusMessage + ptzNameForNotifyExceptionList[i] + " : ";
                    
                            // Exception handling acquiring exception text.
                            try
                            {
                                // Clarification exception text TiltTopErrorStatusMessage.
                                string errorMessage = (string)Application.Current.FindResource("Other_TiltTopErrorStatusMessage");

                                // Storage exception text.
                                statusMessage = statusMessage + string.Format(errorMessage, 
                                    DoubleForVBAdminTools.ConvertString(ptzForNotifyExceptionList[i].Tilt / 100d, true),
                                    DoubleForVBAdminTools.ConvertString(ptzForNotifyExceptionList[i].Zoom / 100d, true),
                                    DoubleForVBAdminTools.ConvertString(topMinimum / 100d, true));
                            }
                            catch
                            { }
                        }
                    }

                    // Compare the bottom value.
                    if (info.Bottom != int.MinValue)
                    {
                        // Three eighths of the zoom value.
                        int zoomMargin = (ptzForNotifyExceptionList[i].Zoom * 3 + 7) / 8;
                        // Bottom may be at most tilt minus the same margin. Tilt 1000 with zoom
                        // 4000 allows Bottom up to -500.
                        int bottomMaximum = ptzForNotifyExceptionList[i].Tilt - zoomMargin;

                        if (info.Bottom > bottomMaximum)
                        {
                            // In case of exception occurred.
                            if (statusMessage.Length != 0)
                            {
                                // When statusmessage contains, add linefeed.
                                statusMessage = statusMessage + "\n";
                            }

                            // Add basic positon informaition into the statusmessage.
                            statusMessage = statusMessage + ptzNameForNotifyExceptionList[i] + " : ";
                    
                            // Exception handling acquiring exception text.
                            try
                            {

                                // Clarification exception text TiltBottomErrorStatusMessage.
                                string errorMessage = (string)Application.Current.FindResource("Other_TiltBottomErrorStatusMessage");

                                // Storage exception text.
                                statusMessage = statusMessage + string.Format(errorMessage,
                                    DoubleForVBAdminTools.ConvertString(ptzForNotifyExceptionList[i].Tilt / 100d, true),
                                    DoubleForVBAdminTools.ConvertString(ptzForNotifyExceptionList[i].Zoom / 100d, true),
                                    DoubleForVBAdminTools.ConvertString(bottomMaximum / 100d, true));
                            }
                            catch { }
                        }
                    }

                    // Compare the left value.
                    if (info.Left != int.MinValue)
                    {
                        // (view angle zoom half)/2
                        int zoomMargin = (ptzForNotifyExceptionList[i].Zoom + 1) / 2;
                        // Left may be at most pan minus the ceiling of half the zoom. Pan 1000
                        // with zoom 4001 gives 1000 - 2001 = -1001.
                        int leftMaximum = ptzForNotifyExceptionList[i].Pan - zoomMargin;

                        if (info.Left > leftMaximum)
                        {
                            // In case of exception occurred.
                            if (statusMessage.Length != 0)
                            {
                                // When statusmessage contains, add linefeed.
                                statusMessage = statusMessage + "\n";
                            }

                            // Add basic positon informaition into the statusmessage.
                            statusMessage = statusMessage + ptzNameForNotifyExceptionList[i] + " : ";
                    
                            // Exception handling acquiring exception text.
                            try
                            {

                                // Clarification exception text PanLeftErrorStatusMessage.
                                string errorMessage = (string)Application.Current.FindResource("Other_PanLeftErrorStatusMessage");

                                // Storage exception text.
                                statusMessage = statusMessage + string.Format(errorMessage,
                                    DoubleForVBAdminTools.ConvertString(ptzForNotifyExceptionList[i].Pan / 100d, true),
                                    DoubleForVBAdminTools.ConvertString(ptzForNotifyExceptionList[i].Zoom / 100d, true),
                                    DoubleForVBAdminTools.ConvertString(leftMaximum / 100d, true));
                            }
                            catch { }
                        }
                    }

                    // Compare the right value.
                    if (info.Right != int.MinValue)
                    {
                        // (view angle zoom half)/2
                        int zoomMargin = (ptzForNotifyExceptionList[i].Zoom + 1) / 2;
                        // Right must be at least pan plus that margin, which is 3001 for the same
                        // pan and zoom.
                        int rightMinimum = ptzForNotifyExceptionList[i].Pan + zoomMargin;

                        if (info.Right < rightMinimum)
                        {
                            // In case of exception occurred.
                            if (statusMessage.Length != 0)
                            {
                                // When statusmessage contains, add linefeed.
                                statusMessage = statusMessage + "\n";
                            }

                            // Add basic positon informaition into the statusmessage.
                            statusMessage = statusMessage + ptzNameForNotifyExceptionList[i] + " : ";
                    
                            // Exception handling acquiring exception text.
                            try
                            {

                                // Clarification exception text PanRightErrorStatusMessage.
                                string errorMessage = (string)Application.Current.FindResource("Other_PanRightErrorStatusMessage");

                                // Storage exception text.
                                statusMessage = statusMessage + string.Format(errorMessage,
                                    DoubleForVBAdminTools.ConvertString(ptzForNotifyExceptionList[i].Pan / 100d, true),
                                    DoubleForVBAdminTools.ConvertString(ptzForNotifyExceptionList[i].Zoom / 100d, true),
                                    DoubleForVBAdminTools.ConvertString(rightMinimum / 100d, true));
                            }
                            catch { }
                        }
                    }

        			// Check zoom tele value.
                    if (info.Tele != int.MinValue && info.Tele > ptzForNotifyExceptionList[i].Zoom)
                    {
                        // In case of exception occurred.
                        if (statusMessage.Length != 0)
                        {
                            // When statusmessage contains, add linefeed.
                            statusMessage = statusMessage + "\n";
                        }

                        // Add basic positon informaition into the statusmessage.
                        statusMessage = statusMessage + ptzNameForNotifyExceptionList[i] + " : ";
                    
                        // Exception handling acquiring exception text.
                        try
                        {
                            // Clarification exception text ZoomTeleErrorStatusMessage.
                            string errorMessage = (string)Application.Current.FindResource("Other_ZoomTeleErrorStatusMessage");

                            // Storage exception text.
                            statusMessage = statusMessage + string.Format(errorMessage,
                                DoubleForVBAdminTools.ConvertString(ptzForNotifyExceptionList[i].Zoom / 100d, true));
                        }
                        catch { }
                    }

        			// Check zoom wide value.
                    if (info.Wide != int.MinValue && info.Wide < ptzForNotifyExceptionList[i].Zoom)
                    {
                        // In case of exception occurred.
                        if (statusMessage.Length != 0)
                        {
                            // When statusmessage contains, add linefeed.
                            statusMessage = statusMessage + "\n";
                        }

                        // Add basic positon informaition into the statusmessage.
                        statusMessage = statusMessage + ptzNameForNotifyExceptionList[i] + " : ";
                    
                        // Exception handling acquiring exception text.
                        try
                        {
                            // Clarification exception text ZoomWideErrorStatusMessage.
                            string errorMessage = (string)Application.Current.FindResource("Other_ZoomWideErrorStatusMessage");

                            // Storage exception text.
                            statusMessage = statusMessage + string.Format(errorMessage,
                                DoubleForVBAdminTools.ConvertString(ptzForNotifyExceptionList[i].Zoom / 100d, true));
                        }
                        catch { }
                    }
                }
            }

            // Returns true when nothing was stored in statusMessage.
            return string.IsNullOrEmpty(statusMessage);
        }
        #endregion

        #region Control Event Handler

        /// <summary>
        /// Updates current KeyboardFocus.
        /// </summary>
        /// <param name="sender">Current event's sender.</param>
        /// <param name="e">Current event's parameter.</param>
        private void UpdateCurrentKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Save current focus control.
            if (!IsCommunicating)
            {
                // Focus moves made while the panel is disabled for communication are not recorded,
                // so the element focused before can be restored afterwards.
                currentKeyboardFocus = Keyboard.FocusedElement;
            }
        }
        #endregion
    }
}
