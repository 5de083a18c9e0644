/*
 * Checks the shared parsers and converters against literal camera values. Preset and visible-area
 * arrays become hundredths of a degree and enum modes, and a movable area is widened into the area
 * the camera can see. Degree strings are formatted and parsed with a point, and pan and tilt are
 * wrapped into one turn. Empty positions become int.MinValue, an empty gain becomes a default, and
 * a non-number throws FormatException.
 */
using System;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests
{
    /// <summary>
    /// Common: presets and visible area as the camera keeps them, and the degree strings.
    /// </summary>
    public class ToolsTests
    {
        [Fact]
        public void PresetIsParsedFromTheFullAndTheShortForm()
        {
            // The values are, in order: apply, name, ML name, camera, pan, tilt, zoom, brightness,
            // focus mode, focus value, shade, white balance, R gain and B gain.
            PresetInfo full = PresetInfo.Parse(new[] { "1", "Gate", "Tor", "0", "-12.34", "5.00", "47.50", "2", "1", "300", "3", "7", "140", "90" });

            Assert.True(full.IsApply);
            Assert.Equal("Gate", full.PresetName);
            Assert.Equal("Tor", full.PresetNameML);
            // Degrees become hundredths: -12.34 becomes -1234, 5.00 becomes 500 and 47.50 becomes
            // 4750.
            Assert.Equal(new[] { 0, -1234, 500, 4750, 2, 300, 140, 90 },
                new[] { full.CameraNum, full.Pan, full.Tilt, full.Zoom, full.Brightness, full.FocusValue, full.WhiteBalanceRGain, full.WhiteBalanceBGain });
            Assert.Equal(PTZInfo.FocusMode.Manual, full.Focus);
            Assert.Equal(PTZInfo.ShadeCorrectionMode.LV3, full.ShadeCorrection);
            // Focus 1 is Manual, shade 3 is LV3 and white balance 7 is Halogen.
            Assert.Equal(PTZInfo.WhiteBalanceMode.Halogen, full.WhiteBalance);

            // 003's form: ea03..ea06 behind three empty values, and an unset position.
            PresetInfo shortForm = PresetInfo.Parse(new[] { "", "", "", "1", "", "", "", "0" });
            Assert.False(shortForm.IsApply);
            Assert.Equal(1, shortForm.CameraNum);
            Assert.Equal(new[] { int.MinValue, int.MinValue, int.MinValue }, new[] { shortForm.Pan, shortForm.Tilt, shortForm.Zoom });
            Assert.Equal(PTZInfo.DEFAULT_GAIN_LEVEL, shortForm.WhiteBalanceRGain);
            // A non-numeric pan throws instead of becoming int.MinValue.
            Assert.Throws<FormatException>(() => PresetInfo.Parse(new[] { "", "", "", "0", "left", "", "", "0" }));
        }

        [Fact]
        public void VisibleAreaAndMovableArea()
        {
            // The values are apply, top, bottom, left, right, tele and wide, and the empty tele
            // becomes int.MinValue.
            VisibleAreaInfo area = VisibleAreaInfo.Parse(new[] { "1", "10", "-45.5", "-90", "90", "", "60" });
            Assert.True(area.IsApply);
            // Width is Right - Left, 9000 - -9000 = 18000, and Height is Top - Bottom, 1000 -
            // -4550 = 5550.
            Assert.Equal(new[] { 1000, -4550, -9000, 9000, int.MinValue, 6000, 18000, 5550 },
                new[] { area.Top, area.Bottom, area.Left, area.Right, area.Tele, area.Wide, area.Width, area.Height });

            MovableAreaInfo movable = new MovableAreaInfo { PanMin = -17000, PanMax = 17000, TiltMin = -9000, TiltMax = 0, ZoomMin = 300, ZoomMax = 6000 };
            VisibleAreaInfo sight = movable.VisibleArea;
            // The pan limits move out by 3000, half of ZoomMax 6000, to ±20000, and the tilt
            // limits move out by 2250 to 2250 and -11250; Tele and Wide are ZoomMin and ZoomMax.
            Assert.Equal(new[] { -20000, 20000, 2250, -11250, 300, 6000 }, new[] { sight.Left, sight.Right, sight.Top, sight.Bottom, sight.Tele, sight.Wide });
        }

        [Fact]
        public void DegreeStringsUseTwoDecimalsAndAPoint()
        {
            // With the second argument true the value is rounded to two decimals, while without it
            // 170.0 loses its fraction.
            Assert.Equal("12.35", DoubleForVBAdminTools.ConvertString(12.345, true));
            Assert.Equal("170", DoubleForVBAdminTools.ConvertString(170.0));

            double value = 7;
            Assert.True(DoubleForVBAdminTools.TryParse("-12.5", ref value));
            Assert.Equal(-12.5, value);
            // A comma is rejected, and the ref value keeps -12.5.
            Assert.False(DoubleForVBAdminTools.TryParse("1,5", ref value));
            Assert.Equal(-12.5, value);
            Assert.Throws<FormatException>(() => DoubleForVBAdminTools.Parse("abc"));
        }

        [Fact]
        public void PanAndTiltAreRoundedIntoOneTurn()
        {
            // Pan lands from -18000 up to but not including 18000: 19000 - 36000 = -17000, 18000
            // wraps to -18000, and -35900 + 36000 = 100.
            Assert.Equal(-17000, RoundPTValue.RoundPan(19000));
            Assert.Equal(-18000, RoundPTValue.RoundPan(18000));
            Assert.Equal(100, RoundPTValue.RoundPan(-35900));
            // For tilt the flag picks which end ±18000 maps to, true giving 18000 and false
            // -18000, and in-range values pass unchanged.
            Assert.Equal(18000, RoundPTValue.RoundTilt(-18000, true));
            Assert.Equal(-18000, RoundPTValue.RoundTilt(18000, false));
            Assert.Equal(-4500, RoundPTValue.RoundTilt(-4500, true));
        }
    }
}
