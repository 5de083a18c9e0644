/*
 * Holds a panorama JPEG whose view and image metadata sit in an APP0 segment right after the
 * start-of-image marker. setJPEGData takes a plain JPEG and writes a new SOI and a 24-byte APP0
 * segment carrying the properties in big-endian order. It then copies the source from its third
 * byte, stepping over APP0 data met before the start of scan. setPanoramaJPEGData goes the other
 * way: it keeps a copy of data already in this layout and reads the properties back from fixed
 * offsets. BitmapImage decodes the stored bytes for display.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.IO;
using System.Windows.Threading;
using System.Windows.Interop;

namespace Selnevel.AdminTool.Panorama
{
    /// <summary>
    /// The properties must be set before setJPEGData, which writes them; setPanoramaJPEGData
    /// overwrites them from the data.
    /// </summary>
    public class WVPanoramaImage
    {
        // パノラマ情報バイトサイズ
        private const byte panoramaInfoSize = 24;           // パノラマ情報：本サイズ24byte

        /// <summary>
        /// Subtracted from the 24-byte segment size to give the length field value 22. Also the
        /// count of leading source bytes left out, and the marker size added when stepping over an
        /// APP0 segment.
        /// </summary>
        private const byte panoramaInfoHeaderSize = 2;      // パノラマ情報：ヘッダサイズ


        // パノラマ画像
        private byte[] panoramaImage;

        /// <summary>
        /// パノラマ情報：左
        /// </summary>
        public short View_left { get; set; }

        /// <summary>
        /// パノラマ情報：上
        /// </summary>
        public short View_top { get; set; }

        /// <summary>
        /// パノラマ情報：幅
        /// </summary>
        public ushort View_width { get; set; }

        /// <summary>
        /// パノラマ情報：高さ
        /// </summary>
        public ushort View_height { get; set; }

        /// <summary>
        /// 画像情報：画像横サイズ
        /// </summary>
        public ushort Image_width { get; set; }

        /// <summary>
        /// 画像情報：画像縦サイズ
        /// </summary>
        public ushort Image_height { get; set; }

        /// <summary>
        /// 画像情報：画像品質
        /// </summary>
        public byte Image_quality { get; set; }

        /// <summary>
        /// 画像情報：カメラID
        /// </summary>
        public byte Camera_id { get; set; }

        /// <summary>
        /// 画像情報：撮影日時
        /// </summary>
        public DateTime Take_datetime { get; set; }


        /// <summary>
        /// パノラマ用JPGデータの取得
        /// </summary>
        public byte[] PanoramaImage
        {
            get { return panoramaImage; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WVPanoramaImage()
        {
            panoramaImage = null;
            // With these defaults SetCenterLine puts the crossing at 9000/11500 of the height and
            // 17000/34000 of the width.
            View_left = -17000;
            View_top = 9000;
            View_width = 34000;
            View_height = 11500;
            Image_width = 480;
            Image_height = 165;
            Image_quality = 100;
            Camera_id = 1;
            Take_datetime = new DateTime();
        }

        /// <summary>
        /// クローンの生成
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone is shallow, so the clone shares the panoramaImage array. Both
            // setters replace that array instead of changing it.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// JPEGデータを設定する
        /// </summary>
        /// <param name="srcImage">JPEGデータ</param>
        /// <returns>true:成功　false:失敗</returns>
        public bool setJPEGData(byte[] srcImage)
        {
            // null clears the stored image and counts as success.
            if (srcImage == null)
            {
                panoramaImage = null;
                return true;
            }

            // Room for the 2-byte SOI plus the 24-byte segment written here, and up to Length - 2
            // copied source bytes, since copying starts at index 2.
            byte[] dstImage = new byte[panoramaInfoSize + srcImage.Length];
            int dstImageId = 0;

            // パノラマ情報の設定
            dstImage[dstImageId++] = 0xff;
            dstImage[dstImageId++] = 0xd8;
            dstImage[dstImageId++] = 0xff;
            dstImage[dstImageId++] = 0xe0;
            dstImage[dstImageId++] = 0;
            dstImage[dstImageId++] = panoramaInfoSize - panoramaInfoHeaderSize;// ペ－ロードサイズ

            // View_left
            dstImage[dstImageId++] = (byte)(((View_left & 0xFF00) >> 8) & 0xff);
            dstImage[dstImageId++] = (byte)(View_left & 0xff);

            // View_top
            dstImage[dstImageId++] = (byte)(((View_top & 0xFF00) >> 8) & 0xff);
            dstImage[dstImageId++] = (byte)(View_top & 0xff);

            // View_width
            dstImage[dstImageId++] = (byte)(((View_width & 0xFF00) >> 8) & 0xff);
            dstImage[dstImageId++] = (byte)(View_width & 0xff);

            // View_height
            dstImage[dstImageId++] = (byte)(((View_height & 0xFF00) >> 8) & 0xff);
            dstImage[dstImageId++] = (byte)(View_height & 0xff);

            // Image_width
            dstImage[dstImageId++] = (byte)(((Image_width & 0xFF00) >> 8) & 0xff);
            dstImage[dstImageId++] = (byte)(Image_width & 0xff);

            // Image_height
            dstImage[dstImageId++] = (byte)(((Image_height & 0xFF00) >> 8) & 0xff);
            dstImage[dstImageId++] = (byte)(Image_height & 0xff);

            // Image_quality
            dstImage[dstImageId++] = Image_quality;

            // Camera_id
            dstImage[dstImageId++] = Camera_id;

            // 予備領域
            dstImage[dstImageId++] = 0;
            dstImage[dstImageId++] = 0;


            // Take_datetime
            int TakeDateTimeValue = (int)Take_datetime.Subtract(new DateTime(1970, 1, 1).ToLocalTime()).TotalSeconds;
            dstImage[dstImageId++] = (byte)(((TakeDateTimeValue & 0xFF000000) >> 24) & 0xff);
            dstImage[dstImageId++] = (byte)(((TakeDateTimeValue & 0xFF0000) >> 16) & 0xff);
            dstImage[dstImageId++] = (byte)(((TakeDateTimeValue & 0xFF00) >> 8) & 0xff);
            dstImage[dstImageId++] = (byte)(TakeDateTimeValue & 0xff);

            int i = 0;
            bool startFlag = false;

            // Copying starts at index 2, leaving out the source's first two bytes because a new
            // SOI was written above.
            for (i = panoramaInfoHeaderSize; i < srcImage.Length; i++)
            {
                // 先頭コードか判断
                if (0xFF == srcImage[i] && i + 1 < srcImage.Length && 0xda == srcImage[i + 1])
                {
                    // 開始フラグ設定
                    startFlag = true;
                }

                // APP1を無視する（先頭コード以降は無視しない）
                if (false == startFlag && 0xFF == srcImage[i] && i + 1 < srcImage.Length && 0xE0 == srcImage[i + 1])
                {
                    // 配列オーバー
                    if (srcImage.Length <= i + 3)
                    {
                        return false;
                    }

                    i += ((srcImage[i + 2] << 8) | srcImage[i + 3]) + panoramaInfoHeaderSize;
                }

                // 配列オーバー
                if (srcImage.Length <= i)
                {
                    return false;
                }

                dstImage[dstImageId++] = srcImage[i];
            }

            // Trims the buffer to the bytes written, which is fewer when APP0 data was skipped.
            panoramaImage = new byte[dstImageId];
            Buffer.BlockCopy(dstImage, 0, panoramaImage, 0, dstImageId);

            return true;
        }

        /// <summary>
        /// パノラマ用JPEGデータを設定する
        /// </summary>
        /// <param name="srcImage">パノラマ用JPEGデータ</param>
        /// <returns>true:成功　false:失敗</returns>
        public bool setPanoramaJPEGData(byte[] srcImage)
        {
            // Data of 24 bytes or fewer is rejected and nothing is changed.
            if (srcImage.Length <= panoramaInfoSize)
            {
                return false;
            }

            // The whole input, header included, is kept, so PanoramaImage returns it byte for
            // byte.
            panoramaImage = new byte[srcImage.Length];
            Buffer.BlockCopy(srcImage, 0, panoramaImage, 0, srcImage.Length);

            // Fields start at offset 6, after SOI, APP0 marker and length (2 bytes each), and
            // follow the order setJPEGData writes, ending at offset 25.
            int idx = panoramaInfoHeaderSize + 4;

            // View_left
            View_left = (short)((srcImage[idx++] << 8) + srcImage[idx++]);

            // View_top
            View_top = (short)((srcImage[idx++] << 8) + srcImage[idx++]);

            // View_width
            View_width = (ushort)((srcImage[idx++] << 8) + srcImage[idx++]);

            // View_height
            View_height = (ushort)((srcImage[idx++] << 8) + srcImage[idx++]);

            // Image_width
            Image_width = (ushort)((srcImage[idx++] << 8) + srcImage[idx++]);

            // Image_height
            Image_height = (ushort)((srcImage[idx++] << 8) + srcImage[idx++]);

            // Image_quality
            Image_quality = panoramaImage[idx++];

            // Camera_id
            Camera_id = panoramaImage[idx++];

            // 予備領域
            idx += 2;

            // Take_datetime
            int second;
            // Big-endian seconds; a first byte of 0x80 or more makes the int negative, giving a
            // time before 1970.
            second = (srcImage[idx++] << 24)
                   + (srcImage[idx++] << 16)
                   + (srcImage[idx++] << 8)
                   + srcImage[idx++];
            Take_datetime = new DateTime(1970, 1, 1).AddSeconds(second).ToLocalTime();

            return true;
        }

        /// <summary>
        /// BitmapImage クラスのインスタンスを生成する
        /// </summary>
        /// <returns>BitmapImage クラスのインスタンス。エラー発生時にはnull</returns>
        /// <remarks>JPEGデータを設定していなければ、null</remarks>
        public BitmapImage BitmapImage()
        {
            // 非設定時はnull
            if (panoramaImage == null)
            {
                return null;
            }

            BitmapImage bitmapImage = new BitmapImage();
            // An exception thrown between BeginInit and EndInit is caught and reported as null;
            // the stream reads panoramaImage directly.
            try
            {
                bitmapImage.BeginInit();

                bitmapImage.StreamSource = new MemoryStream(panoramaImage);

                bitmapImage.EndInit();
            }
            catch
            {
                return null;
            }
            return bitmapImage;
        }
    }
}
