/*
 * Shows JPEG frames pushed from a receiver thread in a fixed-size Image on a black background, and
 * turns arrow and PageUp/PageDown key presses into camera moves. VideoImageCompleted copies each
 * frame and decodes it on the UI thread, unless ScreenLock or IsVisualizedImage has switched
 * display off. OnKeyDown, OnKeyUp and OnGotKeyboardFocus share pressedKey, so a held key, which
 * the keyboard repeats, sends only one move until it is released or focus returns.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// カメラの映像(JPEG)の表示と、矢印キー(PageUp/PageDown でズーム)によるカメラの操作
    /// </summary>
    public class VideoControl : UserControl
    {
        /// <summary>映像</summary>
        private readonly Image video = new Image { Name = "Control_Image_Video", Stretch = Stretch.Uniform, Width = 640, Height = 480 };

        /// <summary>映像を一時停止しているか</summary>
        private bool isLocked;

        /// <summary>押しているキー(押し続けても1回だけ動かす)</summary>
        private Key pressedKey = Key.None;

        /// <summary>カメラの制御</summary>
        public CameraControl.ControlCameraDelegate ControlCamera;

        /// <summary>カメラ情報の取得</summary>
        public CameraControl.GetLastCameraInformationArrayDelegate GetLastCameraInformationArray;

        /// <summary>受信した映像を表示するか</summary>
        public bool IsVisualizedImage { get; set; }

        /// <summary>
        /// 黒い背景に映像を表示する状態で作成する
        /// </summary>
        public VideoControl()
        {
            this.IsVisualizedImage = true;
            this.Background = Brushes.Black;
            this.Content = this.video;
        }

        /// <summary>
        /// 受信した映像を表示する(どのスレッドからも呼べる。データは呼び出しの間だけ有効)
        /// </summary>
        public void VideoImageCompleted(int serialNumber, IntPtr jpegImageData, int jpegDataSize)
        {
            // The bytes are copied out before the dispatcher call because the pointer is only
            // valid during this call; the UI-thread lambda decodes the copy.
            byte[] jpeg = new byte[jpegDataSize];
            Marshal.Copy(jpegImageData, jpeg, 0, jpegDataSize);
            // Invoke is synchronous, so the receiving thread waits until the frame has been shown
            // or dropped.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Frames that arrive while paused or hidden are dropped, not queued, so after
                // resuming the next received frame is the first one shown.
                if (this.isLocked || !this.IsVisualizedImage)
                {
                    return;
                }
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole JPEG during EndInit, so the image no longer depends on
                // the MemoryStream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(jpeg);
                image.EndInit();
                this.video.Source = image;
            }));
        }

        /// <summary>映像を一時停止・再開する</summary>
        public void ScreenLock(bool isLock)
        {
            this.isLocked = isLock;
        }

        /// <summary>映像の表示サイズを変える</summary>
        public void ScreenResize(int width, int height)
        {
            this.video.Width = width;
            this.video.Height = height;
        }

        /// <summary>矢印キー・PageUp・PageDown でカメラを動かす</summary>
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Auto-repeat KeyDown events carry the same key as pressedKey and are ignored here,
            // and keys typed into a TextBox are left to that TextBox.
            if (e.OriginalSource is TextBox || e.Key == this.pressedKey || this.ControlCamera == null)
            {
                return;
            }
            int pan = e.Key == Key.Left ? -1 : e.Key == Key.Right ? 1 : 0;
            int tilt = e.Key == Key.Up ? 1 : e.Key == Key.Down ? -1 : 0;
            // PageUp gives zoom -1 and PageDown +1; for example, Left alone gives pan -1, tilt 0,
            // zoom 0.
            int zoom = e.Key == Key.PageUp ? -1 : e.Key == Key.PageDown ? 1 : 0;
            if (pan == 0 && tilt == 0 && zoom == 0)
            {
                return;
            }
            // The key is recorded before the move is built, so even when CreateMove returns null
            // the held key is not tried again until it is released.
            this.pressedKey = e.Key;
            var param = CameraControl.CreateMove(this.GetLastCameraInformationArray, pan, tilt, zoom);
            if (param != null)
            {
                this.ControlCamera(param);
            }
        }

        /// <summary>押していたキーを離した</summary>
        public void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == this.pressedKey)
            {
                this.pressedKey = Key.None;
            }
        }

        /// <summary>フォーカスを得たら押しているキーを忘れる</summary>
        public void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A KeyUp that happened while another element had focus never reaches OnKeyUp, so the
            // remembered key is cleared here.
            this.pressedKey = Key.None;
        }
    }
}
