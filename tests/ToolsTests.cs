using System;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests
{
    /// <summary>
    /// Common: presets, home position and visible area as the camera keeps them, and the degree strings.
    /// </summary>
    public class ToolsTests
    {
        [Fact]
        public void PresetIsParsedFromTheFullAndTheShortForm()
        {
            PresetInfo full = PresetInfo.Parse(new[] { "1", "Gate", "Tor", "0", "-12.34", "5.00", "47.50", "2", "1", "300", "3", "7", "140", "90" });

            Assert.True(full.IsApply);
            Assert.Equal("Gate", full.PresetName);
            Assert.Equal("Tor", full.PresetNameML);
            Assert.Equal(new[] { 0, -1234, 500, 4750, 2, 300, 140, 90 },
                new[] { full.CameraNum, full.Pan, full.Tilt, full.Zoom, full.Brightness, full.FocusValue, full.WhiteBalanceRGain, full.WhiteBalanceBGain });
            Assert.Equal(PTZInfo.FocusMode.Manual, full.Focus);
            Assert.Equal(PTZInfo.ShadeCorrectionMode.LV3, full.ShadeCorrection);
            Assert.Equal(PTZInfo.WhiteBalanceMode.Halogen, full.WhiteBalance);

            // 003's form: ea03..ea06 behind three empty values, and an unset position.
            PresetInfo shortForm = PresetInfo.Parse(new[] { "", "", "", "1", "", "", "", "0" });
            Assert.False(shortForm.IsApply);
            Assert.Equal(1, shortForm.CameraNum);
            Assert.Equal(new[] { int.MinValue, int.MinValue, int.MinValue }, new[] { shortForm.Pan, shortForm.Tilt, shortForm.Zoom });
            Assert.Equal(PTZInfo.DEFAULT_GAIN_LEVEL, shortForm.WhiteBalanceRGain);
            Assert.Throws<FormatException>(() => PresetInfo.Parse(new[] { "", "", "", "0", "left", "", "", "0" }));
        }

        [Fact]
        public void HomePositionAndCopy()
        {
            HomeInfo home = HomeInfo.Parse(new[] { "10.5", "-3", "60", "2", "2", "0", "0", "1", "100", "120" });
            Assert.Equal(new[] { 1050, -300, 6000, 2 }, new[] { home.Pan, home.Tilt, home.Zoom, home.Brightness });
            Assert.Equal(PTZInfo.FocusMode.Infinity, home.Focus);
            Assert.Equal(PTZInfo.WhiteBalanceMode.Manual, home.WhiteBalance);
            Assert.Equal(1050, HomeInfo.Parse(new[] { "10.5", "-3", "60", "0" }).Pan);

            PTZInfo copy = new PTZInfo();
            copy.Copy(home);
            Assert.Equal(new[] { home.Pan, home.Tilt, home.Zoom, home.WhiteBalanceRGain, home.WhiteBalanceBGain },
                new[] { copy.Pan, copy.Tilt, copy.Zoom, copy.WhiteBalanceRGain, copy.WhiteBalanceBGain });
            copy.Copy(null);
            Assert.Equal(int.MinValue, copy.Pan);
        }

        [Fact]
        public void VisibleAreaAndMovableArea()
        {
            VisibleAreaInfo area = VisibleAreaInfo.Parse(new[] { "1", "10", "-45.5", "-90", "90", "", "60" });
            Assert.True(area.IsApply);
            Assert.Equal(new[] { 1000, -4550, -9000, 9000, int.MinValue, 6000, 18000, 5550 },
                new[] { area.Top, area.Bottom, area.Left, area.Right, area.Tele, area.Wide, area.Width, area.Height });

            MovableAreaInfo movable = new MovableAreaInfo();
            Assert.True(movable.IsEmpty);
            movable.PanMin = -17000;
            Assert.False(movable.IsEmpty || movable.IsFill);
            movable.PanMax = 17000; movable.TiltMin = -9000; movable.TiltMax = 0; movable.ZoomMin = 300; movable.ZoomMax = 6000;
            Assert.True(movable.IsFill);
            VisibleAreaInfo sight = movable.VisibleArea;
            Assert.Equal(new[] { -20000, 20000, 2250, -11250, 300, 6000 }, new[] { sight.Left, sight.Right, sight.Top, sight.Bottom, sight.Tele, sight.Wide });
        }

        [Fact]
        public void DegreeStringsUseTwoDecimalsAndAPoint()
        {
            Assert.Equal("-0.50", DoubleForVBAdminTools.ConvertString(-0.5, true));
            Assert.Equal("12.35", DoubleForVBAdminTools.ConvertString(12.345, true));
            Assert.Equal("170", DoubleForVBAdminTools.ConvertString(170.0));
            Assert.Equal("-0.5", DoubleForVBAdminTools.ConvertString(-0.5));
            Assert.Equal(-50, int.Parse(DoubleForVBAdminTools.ConvertString(-0.5, true).Replace(".", string.Empty)));

            double value = 7;
            Assert.True(DoubleForVBAdminTools.TryParse("-12.5", ref value));
            Assert.Equal(-12.5, value);
            Assert.False(DoubleForVBAdminTools.TryParse("", ref value));
            Assert.False(DoubleForVBAdminTools.TryParse("1,5", ref value));
            Assert.Equal(-12.5, value);
            Assert.Throws<FormatException>(() => DoubleForVBAdminTools.Parse("abc"));
        }

        [Fact]
        public void PanAndTiltAreRoundedIntoOneTurn()
        {
            Assert.Equal(-17000, RoundPTValue.RoundPan(19000));
            Assert.Equal(-18000, RoundPTValue.RoundPan(18000));
            Assert.Equal(100, RoundPTValue.RoundPan(-35900));
            Assert.Equal(18000, RoundPTValue.RoundTilt(-18000, true));
            Assert.Equal(-18000, RoundPTValue.RoundTilt(18000, false));
            Assert.Equal(-4500, RoundPTValue.RoundTilt(-4500, true));
        }
    }
}
