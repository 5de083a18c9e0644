/*
 * Exercises the panorama pipeline with hand-built data and no camera. A capture schedule is built
 * from fixed pan, tilt and zoom limits, and one solid-colour frame is merged into the first block
 * of a zeroed panorama buffer. A 16x16 gradient is then sampled between pixels, small rows are
 * resized, and a tiny JPEG is wrapped into the panorama format and read back. CreateSchedule is
 * shared by the schedule test and the merge test, so both rely on the same 3200x855 panorama it
 * yields. The JPEG tests check exact byte offsets, so they depend on the panorama header taking 26
 * bytes.
 */
using System;
using Selnevel.AdminTool.Panorama;
using Xunit;

namespace Selnevel.Tests
{
    /// <summary>
    /// 001: the schedule, the merge of a frame into the panorama, the resize and the camera's panorama JPEG.
    /// </summary>
    public class PanoramaTests
    {
        private static WVPanoSchedule CreateSchedule()
        {
            // Pan runs from -17000 to 17000 and tilt from -9000 to 0, spans of 34000 and 9000, and
            // Wide 6000 is the zoom every block is asserted to use.
            WVPanoPTZHLimit limit = new WVPanoPTZHLimit { Left = -17000, Right = 17000, Up = 0, Down = -9000, Wide = 6000, Tele = 300 };
            WVPanoSchedule schedule = new WVPanoSchedule { TakeImageWidth = 480 };
            Assert.True(schedule.CreateSchedule(limit, 50, 50, true, false));
            return schedule;
        }

        [Fact]
        public void ScheduleCoversTheCameraLimitsInSerpentineOrder()
        {
            WVPanoSchedule schedule = CreateSchedule();

            int count = schedule.GetDataCnt();
            // There is one schedule entry per grid cell, so the count is columns times rows and
            // every id from 0 to count - 1 names a block.
            Assert.Equal(schedule.GetTakeCountWidth() * schedule.GetTakeCountHeight(), count);
            Assert.True(schedule.GetTakeCountWidth() > 1 && schedule.GetTakeCountHeight() > 1);
            // The panorama spans the sight area (limits widened by half the wide angle) at 480 px per wide angle.
            Assert.Equal((int)(480.0 / 6000 * 40000 + 0.5), schedule.Twidth);
            // 6000 * 9 / 32 is integer arithmetic and gives 1687, so the height is 0.08 * (1687 +
            // 9000) = 854.96, which +0.5 and truncation turn into 855; the width above is 0.08 *
            // 40000 = 3200.
            Assert.Equal((int)(480.0 / 6000 * (6000 * 9 / 32 + 9000) + 0.5), schedule.Theight);
            for (int id = 0; id < count; id++)
            {
                WVPanoScheduleData block = schedule.GetScheduleDataFromID(id);
                Assert.InRange(block.Pan, -17000, 17000);
                Assert.InRange(block.Tilt, -9000, 0);
                Assert.Equal(6000, block.Zoom);
            }
            // The second row runs right to left.
            int width = schedule.GetTakeCountWidth();
            Assert.True(schedule.GetScheduleDataFromID(0).Pan < schedule.GetScheduleDataFromID(width - 1).Pan);
            Assert.True(schedule.GetScheduleDataFromID(width).Pan > schedule.GetScheduleDataFromID(2 * width - 1).Pan);
            // An id equal to the count is one past the last block and yields null rather than an
            // exception.
            Assert.Null(schedule.GetScheduleDataFromID(count));
        }

        [Fact]
        public void FrameIsMergedIntoItsBlockOfThePanorama()
        {
            WVPanoSchedule schedule = CreateSchedule();
            // This is a zeroed 32-bit buffer of 3200 x 855 pixels, so any pixel the merge does not
            // write stays 0.
            byte[] panorama = new byte[schedule.Twidth * schedule.Theight * 4];
            WV32PIX panoramaPix = new WV32PIX((uint)schedule.Twidth, (uint)schedule.Theight, panorama, 4);
            // The frame is 480x270, the schedule's TakeImageWidth with a 16:9 height.
            byte[] frame = new byte[480 * 270 * 4];
            for (int i = 0; i < frame.Length; i += 4)
            {
                // Only the first three bytes of each pixel are set, and the fourth stays 0.
                frame[i] = 200; frame[i + 1] = 100; frame[i + 2] = 50;
            }
            WVPanoScheduleData block = schedule.GetScheduleDataFromID(0);

            // Pan and tilt are passed as offsets from the block's centre, Pos and Margin place the
            // frame in the panorama, and true reports that the merge was done.
            Assert.True(schedule.OmniImg.MargeOmniImage(block.Pan - block.Centerpan, block.Tilt - block.Centertilt, 480, 270,
                block.Pos, block.Margin, panoramaPix, new WV32PIX(480, 270, frame, 4)));

            // This is the centre of the block's Pos rectangle, away from its edges.
            int x = (block.Pos.Left + block.Pos.Right) / 2, y = (block.Pos.Top + block.Pos.Bottom) / 2;
            int inside = (y * schedule.Twidth + x) * 4;
            // The range lets each channel come out up to 2 below the frame's value after
            // resampling, never above it.
            Assert.InRange(panorama[inside], 198, 200);
            Assert.InRange(panorama[inside + 1], 98, 100);
            Assert.InRange(panorama[inside + 2], 48, 50);
            // The bottom-right pixel, the last one in the buffer, is expected to lie outside block
            // 0 and so remain untouched.
            int outside = ((schedule.Theight - 1) * schedule.Twidth + schedule.Twidth - 1) * 4;
            Assert.Equal(0, panorama[outside]);
        }

        [Fact]
        public void BicubicSampleFollowsAVerticalGradient()
        {
            byte[] data = new byte[16 * 16 * 4];
            for (int y = 0; y < 16; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    // Byte 0 rises by 10 per row and byte 1 by 10 per column, so exact linear
                    // interpolation at 8.25 would give 82.5 in both.
                    data[(y * 16 + x) * 4] = (byte)(y * 10);
                    data[(y * 16 + x) * 4 + 1] = (byte)(x * 10);
                }
            }
            WV32PIX pix = new WV32PIX(16, 16, data, 4);
            byte[] p = new byte[4];

            // Rows weigh as columns do: the same sample across and down the same gradient.
            Assert.True(pix.GetHoseiPix32(8.25, 8.25, p));
            // 82.5 lies within 81..84; at 8.75 the linear value 87.5 lies within 85..89.
            Assert.InRange(p[0], 81, 84);
            Assert.Equal(p[1], p[0]);
            Assert.True(pix.GetHoseiPix32(8.75, 8.75, p));
            Assert.InRange(p[0], 85, 89);
            Assert.Equal(p[1], p[0]);
            // Near the edge the nearest pixel is taken.
            Assert.True(pix.GetHoseiPix32(0.5, 15.5, p));
            // 150 is row 15 times 10, so the second argument is the row, and 15.5 falls back to
            // pixel 15.
            Assert.Equal(150, p[0]);
        }

        /// <summary>
        /// In the first case the values 0..70 shrink to four, each the mean of a pair: (0+10)/2 =
        /// 5, (20+30)/2 = 25, then 45 and 65. In the second, four values grow to eight, each one
        /// repeated twice.
        /// </summary>
        [Theory]
        [InlineData(8, 4, 4, new[] { 5, 25, 45, 65 })]
        [InlineData(4, 8, 4, new[] { 0, 0, 10, 10, 20, 20, 30, 30 })]
        // Three bytes a pixel: no fourth byte is written into the next pixel or past the end.
        [InlineData(8, 4, 3, new[] { 5, 25, 45, 65 })]
        public void ResizeAveragesWhenShrinkingAndRepeatsWhenEnlarging(int srcWidth, int dstWidth, int depth, int[] expected)
        {
            byte[] src = new byte[srcWidth * 2 * depth];
            for (int y = 0; y < 2; y++)
            {
                for (int x = 0; x < srcWidth; x++)
                {
                    // Only the first byte of each pixel carries x * 10, and the two source rows
                    // are equal, so averaging or repeating rows cannot change it.
                    src[(y * srcWidth + x) * depth] = (byte)(x * 10);
                }
            }
            // The height scales by the width ratio: 2 * 4 / 8 = 1 when shrinking and 2 * 8 / 4 = 4
            // when enlarging.
            int dstHeight = 2 * dstWidth / srcWidth;
            byte[] dst = new byte[dstWidth * dstHeight * depth];
            CWVSizeConverter converter = new CWVSizeConverter();
            converter.setSrcData(src, srcWidth, 2, depth);
            converter.setDstData(dst, dstWidth, dstHeight);

            converter.changeSize();

            for (int x = 0; x < dstWidth; x++)
            {
                // Only the last destination row is checked, and only the first byte of each pixel.
                Assert.Equal(expected[x], converter.GetDestImage()[((dstHeight - 1) * dstWidth + x) * depth]);
            }
        }

        [Fact]
        public void PanoramaJpegKeepsItsViewAreaAndDropsTheFramesApp0()
        {
            // The input is 20 bytes: SOI, a 6-byte APP0 whose length field of 4 counts itself, a
            // 5-byte FF DB segment, SOS, and four more bytes that include another FF E0.
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xDB, 0x00, 0x03, 0x01, 0xFF, 0xDA, 0xFF, 0xE0, 0x12, 0xFF, 0xD9 };
            WVPanoramaImage image = new WVPanoramaImage { View_left = -18500, View_top = 4500, View_width = 37000, View_height = 14000, Image_width = 1280, Image_height = 484 };
            Assert.True(image.setJPEGData(jpeg));

            WVPanoramaImage read = new WVPanoramaImage();
            Assert.True(read.setPanoramaJPEGData(image.PanoramaImage));

            // The values are compared boxed, so each property must also have the asserted type,
            // short for left and top and ushort for the rest; 37000 fits only a ushort.
            Assert.Equal(new object[] { (short)-18500, (short)4500, (ushort)37000, (ushort)14000, (ushort)1280, (ushort)484 },
                new object[] { read.View_left, read.View_top, read.View_width, read.View_height, read.Image_width, read.Image_height });
            // SOI, the panorama APP0 (26 bytes with SOI), then the body without the frame's own APP0; after SOS nothing is dropped.
            Assert.Equal(26 + 12, image.PanoramaImage.Length);
            // 20 bytes minus 2 for SOI and 6 for the APP0 leaves a 12-byte body, and offset 26 is
            // its first byte.
            Assert.Equal(new byte[] { 0xFF, 0xDB }, new[] { image.PanoramaImage[26], image.PanoramaImage[27] });
            // Offsets 33 to 37 are the five bytes after SOS, and the FF E0 among them is copied
            // unchanged.
            Assert.Equal(new byte[] { 0xFF, 0xE0, 0x12, 0xFF, 0xD9 }, new[] { image.PanoramaImage[33], image.PanoramaImage[34], image.PanoramaImage[35], image.PanoramaImage[36], image.PanoramaImage[37] });
        }

        [Fact]
        public void PanoramaJpegRejectsTruncatedData()
        {
            // 24 zero bytes are fewer than the 26 a panorama header takes, and they carry no SOI.
            Assert.False(new WVPanoramaImage().setPanoramaJPEGData(new byte[24]));
            // An APP0 whose length runs past the end.
            Assert.False(new WVPanoramaImage().setJPEGData(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x40, 0x00 }));
        }
    }
}
