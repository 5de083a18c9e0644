/*
 * Collects small helpers used while the tool starts: the runtime version, loading a native C
 * runtime, a single-instance guard, and reading and writing per-user settings under one registry
 * key. ExclusiveStartControl pairs Start with End around the running tool. The registry readers
 * all go through RegistryControlForVBAdminTools and fall back to a default when a value is absent
 * or of another kind. The remaining helpers size the main navigation window, load a BAML resource
 * from the UI culture's satellite assembly and set the text rendering mode.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Baml2006;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Win32;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// 実行中の共通言語ランタイムの情報
    /// </summary>
    public static class CLRInfo
    {
        /// <summary>ランタイムのメジャーバージョン</summary>
        public static int GetRuntimeMajorVersion()
        {
            // Environment.Version describes the running runtime, e.g. major version 4 on .NET
            // Framework 4.x.
            return Environment.Version.Major;
        }
    }

    /// <summary>
    /// CLR 4 未満で、ツールが使う C ランタイムを読み込む
    /// </summary>
    public static class LoadCRuntimeDLL
    {
        /// <summary>DLL を読み込む</summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string fileName);

        /// <summary>C ランタイムを読み込む</summary>
        public static void LoadDLL()
        {
            // The returned handle is not kept or freed, so a loaded library stays loaded for the
            // life of the process.
            LoadLibrary("msvcr100.dll");
        }
    }

    /// <summary>
    /// 同じPCでツールを1つだけ起動させる
    /// </summary>
    public class ExclusiveStartControl
    {
        /// <summary>起動中を表す名前付きミューテックス</summary>
        private Mutex mutex;

        /// <summary>
        /// 起動を開始する
        /// </summary>
        /// <returns>このPCで他に起動していなければ真</returns>
        public bool Start()
        {
            bool createdNew;
            // The entry assembly is null when managed code is called from an unmanaged host, so
            // the executing assembly's name is the fallback.
            Assembly entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            // The Global\ prefix makes the name visible across all sessions on the PC; ownership
            // is requested, but it is granted only when createdNew is true.
            this.mutex = new Mutex(true, "Global\\Selnevel.AdminTools." + entry.GetName().Name, out createdNew);
            if (!createdNew)
            {
                // Another instance holds the mutex, so this handle is dropped and End does
                // nothing.
                this.mutex.Dispose();
                this.mutex = null;
            }
            return createdNew;
        }

        /// <summary>
        /// 起動を終了する(Start で確保していれば解放する)
        /// </summary>
        public void End()
        {
            if (this.mutex != null)
            {
                // ReleaseMutex must run on the thread that called Start, because a mutex is owned
                // by a thread.
                this.mutex.ReleaseMutex();
                this.mutex.Dispose();
                this.mutex = null;
            }
        }
    }

    /// <summary>
    /// ツールの設定を保存するレジストリ(HKEY_CURRENT_USER\Software\Selnevel\VBAdminTools)
    /// </summary>
    public static class RegistryControlForVBAdminTools
    {
        /// <summary>設定のキー</summary>
        public const string KEY = @"Software\Selnevel\VBAdminTools";

        /// <summary>値を読む(ない場合は null)</summary>
        public static object ReadRegistryValue(string valueName)
        {
            // OpenSubKey opens read-only and returns null while the key does not exist, so every
            // value reads as null then.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY))
            {
                return key == null ? null : key.GetValue(valueName);
            }
        }

        /// <summary>値を書く</summary>
        public static void WriteRegistryValue(string valueName, object value)
        {
            // CreateSubKey opens the key and creates it on the first write.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY))
            {
                key.SetValue(valueName, value);
            }
        }
    }

    /// <summary>
    /// レジストリに保存した表示言語(値 "Language")
    /// </summary>
    public static class LanguageModeOnRegistry
    {
        /// <summary>カルチャ名(ない場合は空)</summary>
        public static string GetLanguageData()
        {
            // A value of any kind other than a string also yields an empty string.
            return RegistryControlForVBAdminTools.ReadRegistryValue("Language") as string ?? string.Empty;
        }
    }

    /// <summary>
    /// レジストリに保存した起動モード(値 "LaunchMode": Normal, Version, Debug)
    /// </summary>
    public static class LaunchModeOnRegistry
    {
        /// <summary>起動モード</summary>
        public enum LaunchMode
        {
            Normal,
            Version,
            Debug
        }

        /// <summary>起動モード(ない場合は Normal)</summary>
        public static LaunchMode GetLaunchMode()
        {
            LaunchMode mode;
            // Convert.ToString turns a missing value into an empty string, which fails to parse;
            // parsing ignores case, so "debug" gives Debug.
            return Enum.TryParse(Convert.ToString(RegistryControlForVBAdminTools.ReadRegistryValue("LaunchMode")), true, out mode) ? mode : LaunchMode.Normal;
        }
    }

    /// <summary>
    /// レジストリに保存した映像の表示サイズ(値 "DisplayImageWidth", "DisplayImageHeight")
    /// </summary>
    public static class DisplayStatusForVBAdminToolsOnRegistry
    {
        /// <summary>表示サイズ(ない場合は 640x480)</summary>
        public static Size GetDisplayImageSize()
        {
            object width = RegistryControlForVBAdminTools.ReadRegistryValue("DisplayImageWidth");
            object height = RegistryControlForVBAdminTools.ReadRegistryValue("DisplayImageHeight");
            // Both values must be DWORDs, which are read back as int; if either one is missing or
            // of another type, the 640x480 default is used for both.
            return width is int && height is int ? new Size((int)width, (int)height) : new Size(640, 480);
        }

        /// <summary>表示サイズを保存する</summary>
        public static void SetDisplayImageSize(Size size)
        {
            // Sizes are truncated to whole pixels, so 800.6 is stored as 800.
            RegistryControlForVBAdminTools.WriteRegistryValue("DisplayImageWidth", (int)size.Width);
            RegistryControlForVBAdminTools.WriteRegistryValue("DisplayImageHeight", (int)size.Height);
        }
    }

    /// <summary>
    /// 表示言語
    /// </summary>
    public static class ViewLanguage
    {
        /// <summary>英語</summary>
        public const string EN = "en";

        /// <summary>中国語</summary>
        public const string ZH = "zh";

        /// <summary>中国語(簡体)</summary>
        public const string ZH_HANS = "zh-Hans";

        /// <summary>
        /// ツールが文字列を持つ言語(2文字の言語名)か
        /// </summary>
        public static bool IsGlobalModelTwoLetter(string twoLetterName)
        {
            // The comparison is exact and case-sensitive, so "EN" or "zh-Hans" returns false.
            return twoLetterName == EN || twoLetterName == ZH;
        }
    }

    /// <summary>
    /// ツールのウィンドウの設定
    /// </summary>
    public static class WindowLayout
    {
        /// <summary>
        /// メインウィンドウ(NavigationWindow)の大きさを決め、ナビゲーションのUIを隠す
        /// </summary>
        public static void SetWindowOption()
        {
            // Nothing changes when the main window is not a NavigationWindow.
            NavigationWindow window = Application.Current == null ? null : Application.Current.MainWindow as NavigationWindow;
            if (window != null)
            {
                window.ShowsNavigationUI = false;
                window.Width = 1024;
                window.Height = 768;
            }
        }
    }

    /// <summary>
    /// 表示言語のサテライトアセンブリからリソースを読み込む
    /// </summary>
    public static class ResourceLoader
    {
        /// <summary>
        /// "実行フォルダ\カルチャ名\assemblyFileName" の BAML を読み込む
        /// </summary>
        /// <returns>読み込んだオブジェクト(サテライトアセンブリかBAMLがなければ null)</returns>
        public static object LoadResource(string assemblyFileName, string bamlName)
        {
            string culture = Thread.CurrentThread.CurrentUICulture.Name;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, culture, assemblyFileName);
            // The invariant culture has an empty name, and a missing satellite file means there is
            // no localized resource; both cases return null.
            if (culture.Length == 0 || !File.Exists(path))
            {
                return null;
            }
            Assembly assembly = Assembly.LoadFrom(path);
            // WPF stores compiled BAML in a resource whose name ends in ".g." followed by the
            // culture name, so this suffix picks the one for the current culture.
            string resources = assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(".g." + culture + ".resources"));
            if (resources == null)
            {
                return null;
            }
            using (ResourceReader reader = new ResourceReader(assembly.GetManifestResourceStream(resources)))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    // The comparison ignores case, so bamlName need not match the stored key's
                    // casing.
                    if (string.Equals((string)entry.Key, bamlName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Baml2006Reader turns the binary stream into XAML nodes and
                        // XamlReader.Load builds the object tree from them; only the first
                        // matching entry is loaded.
                        return XamlReader.Load(new Baml2006Reader((Stream)entry.Value));
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// 文字の描画方式の設定
    /// </summary>
    public static class TextFormattingModeSetup
    {
        /// <summary>要素の文字を表示用(Display)の方式で描画する</summary>
        public static void SetTextFormattingMode(DependencyObject element)
        {
            // Display mode aligns glyphs to the pixel grid, and because the property is inherited
            // it also applies to the element's descendants.
            TextOptions.SetTextFormattingMode(element, TextFormattingMode.Display);
        }
    }
}
