/*
 * Round-trips settings through a CameraServer and reads them back with the tools' own parsers. One
 * test registers a panorama JPEG over HTTP, downloads it again and compares the header, then
 * checks that the camera information stream reports the same view and size. The other test writes
 * a preset and a tour over an admin session, saves them and parses what Get returns. Results
 * arrive on queues in call order, so each Next pairs with the call just before it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using Selnevel.AdminTool.Panorama;
using Selnevel.AdminTool.Preset;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests
{
    /// <summary>
    /// What the tools save on the camera, through the stand-in and their own classes.
    /// </summary>
    public class ToolSaveTests : StandInTest
    {
        [Fact]
        public void RegisteredPanoramaIsServedBackWithItsViewAreaAndSize()
        {
            BlockingCollection<object> results = new BlockingCollection<object>();
            BlockingCollection<CameraInformation> infos = new BlockingCollection<CameraInformation>();
            WVHttpManager http = this.OpenCameraServer(results);
            http.SetPanoramaImageCompleted += () => results.Add("registered");
            http.GetPanoramaImageCompleted += results.Add;
            http.CameraInformationCompleted += infos.Add;
            // The information stream is started and its first message is taken here, so the later
            // Next(infos) reads a following message.
            http.StartGetCameraInformation(null, CameraInformation.CameraInformationType.VIDEO_PANO, 30);
            Next(infos);

            // A 14-byte JPEG: SOI, a 6-byte APP0, SOS followed by two bytes, and EOI.
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xDA, 0x01, 0x02, 0xFF, 0xD9 };
            // The image is 480x135, and the view is 40000 by 11250 starting at pan -20000 and tilt
            // 2250.
            WVPanoramaImage taken = new WVPanoramaImage { View_left = -20000, View_top = 2250, View_width = 40000, View_height = 11250, Image_width = 480, Image_height = 135 };
            Assert.True(taken.setJPEGData(jpeg));
            http.SetPanoramaImage(taken.PanoramaImage);
            Assert.Equal("registered", Next(results));
            http.GetPanoramaImage(new PanoramaImageParameter());
            WVPanoramaImage served = new WVPanoramaImage();
            // GetPanoramaImageCompleted puts the downloaded bytes into the shared object queue,
            // which is why the result is cast.
            Assert.True(served.setPanoramaJPEGData((byte[])Next(results)));
            Assert.Equal(new object[] { taken.View_left, taken.View_top, taken.View_width, taken.View_height, taken.Image_width, taken.Image_height },
                new object[] { served.View_left, served.View_top, served.View_width, served.View_height, served.Image_width, served.Image_height });

            // The other tools read the registered panorama's view and size from the camera information.
            CameraInformation.CameraOperator[] operators;
            // Rect takes left, top, width and height, so the view item carries the same four
            // numbers given to the image, and the image item reads width x height.
            object[] values = Next(infos).GetLastCameraInformationArray(new[] { "c.1.panorama.1.view", "c.1.panorama.1.image" }, new[] { typeof(Rect), typeof(string) }, out operators);
            Assert.Equal(new Rect(-20000, 2250, 40000, 11250), values[0]);
            Assert.Equal("480x135", values[1]);
            http.StopGetCameraInformationStream();
        }

        [Fact]
        public void PresetAndTourAreSavedAndParsedBack()
        {
            BlockingCollection<object[]> results = new BlockingCollection<object[]>();
            AdminSetManager admin = this.OpenAdmin(results);
            // Fourteen items, in the order PresetInfo.Parse reads the fourteen values below.
            string[] presetItems = "ea00-2,ea01-2,ea02-2,ea03-2,ea04-2,ea05-2,ea06-2,ea07-2,ea09-2,ea10-2,ea12-2,ea13-2,ea14-2,ea15-2".Split(',');
            // As MainPage.SavePresetSetting writes a preset: positions in degrees with two decimals.
            string[] presetValues = { "1", "Gate", "", "0", DoubleForVBAdminTools.ConvertString(-4550 / 100d, true), DoubleForVBAdminTools.ConvertString(-1000 / 100d, true),
                                      DoubleForVBAdminTools.ConvertString(3000 / 100d, true), "2", "1", "120", "3", "1", "140", "90" };
            // As MainPage.SavePresetTourSetting writes the tour: preset:speed byte:pause.
            PresetTourMember member = new PresetTourMember { PresetNumber = 3, PanTiltSpeed = 2, ZoomSpeed = 1, PauseTime = 45 };
            // The middle field packs the real pan/tilt speed into the high four bits and the real
            // zoom speed, 7 for ZoomSpeed 1, into the low four; the second entry stores a byte of
            // 55 and a pause of 130 as they are.
            string tour = member.PresetNumber + ":" + (byte)((member.RealPanTiltSpeed << 4) + member.RealZoomSpeed) + ":" + member.PauseTime + ",5:55:130";

            admin.Set(presetItems, presetValues);
            // The Set results are taken only to keep the queue in step with the calls.
            Next(results);
            admin.Set(new[] { "ec10", "ec11" }, new[] { "2", tour });
            Next(results);
            admin.Save();
            Assert.Equal(AdminSetManager.Code.SUCCESS, Next(results)[0]);

            admin.Get(presetItems);
            // Index 2 of a Get result is the values array, and the two-decimal degrees come back
            // as hundredths, so -45.50 becomes -4550.
            PresetInfo preset = PresetInfo.Parse((string[])Next(results)[2]);
            Assert.Equal(new[] { -4550, -1000, 3000, 2, 120, 140, 90 }, new[] { preset.Pan, preset.Tilt, preset.Zoom, preset.Brightness, preset.FocusValue, preset.WhiteBalanceRGain, preset.WhiteBalanceBGain });
            Assert.Equal("Gate", preset.PresetName);
            // Shade value 3 maps to LV3.
            Assert.Equal(PTZInfo.ShadeCorrectionMode.LV3, preset.ShadeCorrection);

            admin.Get(new[] { "ec10", "ec11" });
            PresetTourInfo read = PresetTourInfo.Parse((string[])Next(results)[2]);
            Assert.Equal(2, read.AutoPresetTour);
            PresetTourMember first = read.PresetTourSchedule.First();
            // ZoomSpeed 1 was packed as real speed 7 and reads back as both.
            Assert.Equal(new[] { 3, 2, 1, 7, 45 }, new[] { first.PresetNumber, first.PanTiltSpeed, first.ZoomSpeed, first.RealZoomSpeed, first.PauseTime });
            Assert.False(first.IsRound);
            // A value the camera holds out of range comes back clamped and flagged.
            Assert.True(read.PresetTourSchedule[1].IsRound);
            Assert.Equal(120, read.PresetTourSchedule[1].PauseTime);
        }
    }
}
