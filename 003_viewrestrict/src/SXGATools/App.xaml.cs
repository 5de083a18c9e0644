/*
 * Sets up and tears down a WPF application that connects to a camera host, picking its UI culture
 * from the deployment query string or the registry before any message box or page is created.
 * Startup checks that the instance can run exclusively, then either opens a message debug page,
 * shows the deployed version and quits, or creates the AdminSetManager and WVHttpManager and
 * navigates to MainPage. Power-management events, unhandled dispatcher exceptions and untrusted
 * server certificates all lead into ShowMessageAndShutdown, which shows one message and posts a
 * close to the root window. Exit stops the watcher, closes both managers' connections and ends the
 * exclusive-start control.
 */
using Selnevel.SXGATools.Common.NetWork.AdminSet;
using Selnevel.SXGATools.Common.NetWork;
using Selnevel.SXGATools.Common.NetWork.WVHttp;
using Selnevel.SXGATools.Common.Tools;
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Management;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Selnevel.SXGATools.ViewRestrict
{
    /// <summary>
    ///Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        [DllImport("user32", CharSet = CharSet.Auto, ExactSpelling = true, EntryPoint = "GetAncestor")]
        private static extern IntPtr GetAncestor(IntPtr hwnd, int flags);
        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = false, ExactSpelling = false, EntryPoint = "PostMessage")]
        private static extern bool PostMessage(IntPtr hwnd, System.Int32 msg, IntPtr wparam, IntPtr lparam);
        /// <summary>
        /// Set by the first ShowMessageAndShutdown call, so later calls show nothing and do not
        /// post a second close.
        /// </summary>
        private bool isShowMessage;
        /// <summary>
        /// Together with acceptedCertificateHash, records whether the user agreed to continue
        /// despite certificate errors; a match skips the prompt.
        /// </summary>
        private bool isSSLChecked;
        private string acceptedCertificateHash;
        /// <summary>
        /// True when the ClickOnce activation URI has a version parameter, whatever its value;
        /// startup then only shows the version.
        /// </summary>
        private bool isShowVersion = false;
        private delegate void ShowMessageAndShutdownDelegate(ViewRestrictMessageBox.MessageCode msgCode);
        public Selnevel.SXGATools.Common.NetWork.AdminSet.AdminSetManager AdminSetMan { get; set; }
        public Selnevel.SXGATools.Common.NetWork.WVHttp.WVHttpManager WVHttpMan { get; set; }
        public Selnevel.SXGATools.Common.Tools.MessageBoxEx MsgBoxEx { get; set; }
        public bool IsSavedSetting { get; set; }
        ManagementEventWatcher powerModeChangedEventWatcher;
        ExclusiveStartControl exclusiveStartControl = new ExclusiveStartControl();
        public App() : base()
        {
            // The C runtime DLL is loaded only when running on a CLR whose major version is below
            // 4.
            if (Selnevel.SXGATools.Common.Tools.CLRInfo.GetRuntimeMajorVersion() < 4)
            {
                LoadCRuntimeDLL.LoadDLL();
            }

            // Becomes true when the activation URI supplied a language, so the registry value is
            // consulted only as a fallback.
            bool flag = false;

            try
            {
                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    String query = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
                    System.Collections.Specialized.NameValueCollection nvc = System.Web.HttpUtility.ParseQueryString(query);
                    String language = nvc.Get("lang");
                    if (!String.IsNullOrEmpty(language))
                    {
                        System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(language);
                        flag = true;
                    }
                    // Read only for network deployments; otherwise isShowVersion keeps its false
                    // initial value.
                    isShowVersion = (nvc.Get("version") != null);
                }
            }
            catch
            {
                // (ClickOnce.ApplicationDeploymentオブジェクト.CurrentDeployment.ActivationUri.Query is null の場合)
                // （originalの場合）
            }

            if (!flag)
            {
                String language = LanguageModeOnRegistry.GetLanguageData();
                if (!String.IsNullOrEmpty(language))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(language);
                }
            }

            // Created after the culture is set, so any resource lookups it makes use that culture.
            this.MsgBoxEx = new Selnevel.SXGATools.Common.Tools.MessageBoxEx();

            WqlEventQuery query1 = new WqlEventQuery("Win32_PowerManagementEvent");
            powerModeChangedEventWatcher = new ManagementEventWatcher(query1);
            // WMI raises EventArrived on a thread other than the UI thread, which is why the
            // handler's shutdown path may need to marshal to the dispatcher.
            powerModeChangedEventWatcher.EventArrived += new EventArrivedEventHandler(SystemEvents_PowerModeChanged);
            powerModeChangedEventWatcher.Start();

            // Raises the per-host limit on simultaneous connections for ServicePoints created
            // afterwards.
            System.Net.ServicePointManager.DefaultConnectionLimit = 16;
            // Process-wide, so every HTTPS request made through ServicePointManager-based classes
            // is checked by OnRemoteCertificateValidationCallback.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = this.OnRemoteCertificateValidationCallback;

            // Starts out true; Application_Exit warns only if other code has set it to false.
            this.IsSavedSetting = true;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // With no host name the prompt state starts as accepted, but because
            // acceptedCertificateHash is still null the first certificate with errors is still
            // prompted.
            isSSLChecked = String.IsNullOrEmpty(XbapFTHelper.GetHostName());

            try
            {
                // If the resource is missing the exception is swallowed and the caption keeps
                // whatever value MessageBoxEx had.
                this.MsgBoxEx.Caption = (string)this.FindResource("Other_ApplicationName");
            }
            catch
            {
            }

            // When Start returns false the conflict warning is shown and nothing else is
            // initialised, so both managers stay null.
            if (exclusiveStartControl.Start())
            {
                ConnectionData connectionData = new ConnectionData();
                if (connectionData.CamType == ConnectionData.CameraType.CameraDebug)
                {
                    if (this.MainWindow != null)
                    {
                        String[] debugMessageComboBoxItems = null;
                        String[] debugMessageLabelItems = null;
                        ViewRestrictMessageBox.GetMessageList(out debugMessageComboBoxItems, out debugMessageLabelItems);
                        Selnevel.SXGATools.Common.Control.MessageDebugPage mdp =
                            new Selnevel.SXGATools.Common.Control.MessageDebugPage(this.MsgBoxEx, debugMessageComboBoxItems, debugMessageLabelItems);
                        mdp.ShowMessage += new Selnevel.SXGATools.Common.Control.MessageDebugPage.ShowMessageDelegate(ViewRestrictMessageBox.ShowMessage);
                        ((NavigationWindow)(this.MainWindow)).NavigationService.Navigate(mdp);
                    }
                }
                else
                {
                    // バージョン確認ページを表示する
                    if (isShowVersion)
                    {
                        Version version = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion;
                        this.MsgBoxEx.Show(
                            version.Major.ToString() + "." +
                            version.Minor.ToString() + "." +
                            version.Build.ToString() + "." +
                            version.Revision.ToString(),
                            MessageBoxButton.OK,
                            MessageBoxImage.None);
                        this.ApplicationShutdown();
                        return;
                    }

                    // Without a host name no managers are created, so CloseCameraServer later has
                    // nothing to close.
                    if (String.IsNullOrEmpty(connectionData.HostName))
                    {
                        this.ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Warning_CouldNotConnect);
                        return;
                    }
                    this.AdminSetMan = new AdminSetManager(connectionData);
                    this.WVHttpMan = new WVHttpManager(connectionData);
                    if (this.MainWindow != null)
                    {
                        MainPage mainPage = new MainPage();
                        string windowTitle = this.MsgBoxEx.Caption;                       
                        // E.g. caption "Viewer" and host "cam1" give "Viewer - cam1".
                        windowTitle += " - " + connectionData.HostNameForWindowTitle;
                        mainPage.WindowTitle = windowTitle;

                        ((NavigationWindow)(this.MainWindow)).NavigationService.Navigate(mainPage);
                    }
                    else
                    {
                        this.ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Error_Other, "MainWindow is null.");
                    }
                }
            }
            else
            {
                this.ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Warning_ConflictInSamePC);
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Stopped first so no power event can start another close or shutdown while resources
            // are being released.
            this.powerModeChangedEventWatcher.Stop();
            this.CloseCameraServer();
            if (!this.IsSavedSetting)
            {
                ViewRestrictMessageBox.ShowMessage(this.MsgBoxEx, ViewRestrictMessageBox.MessageCode.Warning_CloseWithoutSaving, null);
            }
            // Pairs with the Start call in Application_Startup, including when that call returned
            // false.
            this.exclusiveStartControl.End();
        }

        private void SystemEvents_PowerModeChanged(object sender, EventArrivedEventArgs e)
        {
            // Event type 4 closes the camera connections but leaves the application running; type
            // 7 prompts for a restart and shuts down; all other types are ignored.
            switch (Convert.ToInt32(e.NewEvent.Properties["EventType"].Value))
            {
                case 4:
                    {
                        this.CloseCameraServer();
                    }
                    break;
                case 7:
                    {
                        this.ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Warning_UrgedRestart);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Both managers may be null if startup ended early; this can run twice, once for a power
        /// event and again on exit.
        /// </summary>
        private void CloseCameraServer()
        {
            if (this.AdminSetMan != null)
            {
                this.AdminSetMan.Close(true);
            }
            if (this.WVHttpMan != null)
            {
                this.WVHttpMan.StopGetCameraInformationStream();
                this.WVHttpMan.StopReceiveVideoStream();
                this.WVHttpMan.CloseCameraServer();
            }
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Picks a message by exception type; only the fallback case passes the full exception
            // text as error information.
            if (e.Exception is System.Net.WebException)
            {
                this.ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Error_Connection);
            }
            else if (e.Exception is OutOfMemoryException)
            {
                this.ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Error_OutOfMemory);
            }
            else
            {
                this.ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode.Error_Other, e.Exception.ToString());
            }
            // Marking the exception handled stops WPF's default termination, leaving shutdown to
            // the close posted by ShowMessageAndShutdown.
            e.Handled = true;
        }

        public void ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode msgCode)
        {
            this.ShowMessageAndShutdown(msgCode, null);
        }
        public void ShowMessageAndShutdown(ViewRestrictMessageBox.MessageCode msgCode, String errorInfo)
        {
            // Re-enters on the dispatcher thread only from a live, different, background thread;
            // Invoke blocks the caller until the message box is closed.
            if ((this.Dispatcher.Thread.IsAlive) &&
                (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread) &&
                (System.Threading.Thread.CurrentThread.IsBackground))
            {
                this.Dispatcher.Invoke(new Action(() => this.ShowMessageAndShutdown(msgCode, errorInfo)));
            }
            else
            {
                if (!this.isShowMessage)
                {
                    this.isShowMessage = true;
                    if (this.MainWindow != null)
                    {
                        // Disabling the window stops further input while the modal message is open
                        // and the posted close is pending.
                        this.MainWindow.IsEnabled = false;
                    }
                    if (errorInfo == null)
                    {
                        ViewRestrictMessageBox.ShowMessage(this.MsgBoxEx, msgCode, null);
                    }
                    else
                    {
                        ViewRestrictMessageBox.ShowMessageWithErrorInfo(this.MsgBoxEx, msgCode, errorInfo);
                    }
                    // Hides any other message boxes MsgBoxEx is tracking before the close is
                    // posted.
                    this.MsgBoxEx.HideAll();
                    this.ApplicationShutdown();
                }
            }
        }

        /// <summary>
        /// Posts rather than sends, so the close is handled after the current handler returns; if
        /// MainWindow is null nothing is posted and the application keeps running.
        /// </summary>
        public void ApplicationShutdown()
        {
            if (this.MainWindow != null)
            {
                System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(this.MainWindow);
                // Works from the root ancestor of the main window's handle so the message reaches
                // the top-level window hosting the navigation window.
                IntPtr hrootwnd = GetAncestor(wih.Handle, 2);
                PostMessage(hrootwnd, 0x0010, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private bool OnRemoteCertificateValidationCallback(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            // Certificates with policy errors are compared by hash string, ignoring case, against
            // the one the user last accepted.
            string certificateHash = (certificate != null) ? certificate.GetCertHashString() : null;
            if (this.isSSLChecked && certificateHash != null)
            {
                if (String.Equals(this.acceptedCertificateHash, certificateHash, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            {
                // Reached for every certificate with errors that does not match the accepted hash,
                // including when certificate is null.
                App currentApp = (App)Application.Current;
                System.Windows.MessageBoxResult mbr = ViewRestrictMessageBox.ShowMessage(currentApp.MsgBoxEx, ViewRestrictMessageBox.MessageCode.Error_ConnectionDestinationNotSafe, null);
                if (mbr == MessageBoxResult.Yes)
                {
                    // Accepting stores this hash, so later callbacks for the same certificate
                    // return true without prompting.
                    this.isSSLChecked = true;
                    this.acceptedCertificateHash = certificateHash;
                }
                else
                {
                    // Declining clears the accepted state, so the next certificate with errors
                    // prompts again even if it matches the stored hash.
                    this.isSSLChecked = false;
                }

                return this.isSSLChecked;
            }
        }
    }
}
