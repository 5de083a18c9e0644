namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>静止画(1枚)の取得の指定(現在のセッションの映像サイズで取得する)</summary>
    public class VideoImageParameter
    {
    }

    /// <summary>カメラのパノラマ画像の取得の指定</summary>
    public class PanoramaImageParameter
    {
    }

    /// <summary>映像ストリームの受信の指定(現在のセッションの映像サイズで受信する)</summary>
    public class VideoStreamParameter
    {
    }

    /// <summary>映像の種類</summary>
    public class VideoType
    {
        /// <summary>幅(画素)</summary>
        public int Width { get; set; }

        /// <summary>高さ(画素)</summary>
        public int Height { get; set; }
    }

    /// <summary>セッションの変更の指定</summary>
    public class ControlSessionParameter
    {
        /// <summary>映像の種類</summary>
        public VideoType VidType { get; set; }
    }

    /// <summary>セッションの情報(カメラが決めた映像の種類)</summary>
    public class SessionInformation
    {
        /// <summary>映像の種類</summary>
        public VideoType VidType { get; set; }
    }
}
