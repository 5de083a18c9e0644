/*
 * Parses the tour settings as the camera stores them in two values: the auto-tour setting and a
 * comma-separated list of preset:speed byte:pause entries. Each speed byte packs the pan/tilt
 * speed into its high four bits and the zoom speed into its low four. Values out of range are
 * clamped, and most of those clamps set IsRound, though a pause floored to 5 and a ZoomSpeed set
 * directly are not flagged. Malformed input either yields an unset member or throws, depending on
 * how it fails.
 */
using System;
using Selnevel.AdminTool.Preset;
using Xunit;

namespace Selnevel.Tests
{
    /// <summary>
    /// 002: the preset tour as the camera keeps it (ec10, ec11).
    /// </summary>
    public class PresetTourTests
    {
        [Fact]
        public void TourIsParsedAndItsMembersClamped()
        {
            // 23 is 0x17, which gives pan/tilt 1 and zoom 7; likewise 35 is 0x23, 55 is 0x37 and 2
            // is 0x02, and the space before 3:35:15 is accepted.
            PresetTourInfo info = PresetTourInfo.Parse(new[] { "1", "1:23:10, 3:35:15,5:55:7,9:2:130" });

            Assert.Equal(1, info.AutoPresetTour);
            Assert.Equal(4, info.PresetTourSchedule.Length);
            PresetTourMember first = info.PresetTourSchedule[0];
            // A real zoom speed of 7 reads as ZoomSpeed 1, while the 3 in the second entry reads
            // as 0.
            Assert.Equal(new[] { 1, 1, 7, 1, 10 }, new[] { first.PresetNumber, first.RealPanTiltSpeed, first.RealZoomSpeed, first.ZoomSpeed, first.PauseTime });
            Assert.False(first.IsRound);
            PresetTourMember second = info.PresetTourSchedule[1];
            Assert.Equal(new[] { 3, 2, 3, 0, 15 }, new[] { second.PresetNumber, second.RealPanTiltSpeed, second.RealZoomSpeed, second.ZoomSpeed, second.PauseTime });
            // Pan/tilt speed 3 is past Fast; a pause of 7 is floored to 5 without being flagged.
            PresetTourMember third = info.PresetTourSchedule[2];
            Assert.Equal(new[] { 2, 7, 5 }, new[] { third.RealPanTiltSpeed, third.RealZoomSpeed, third.PauseTime });
            Assert.True(third.IsRound);
            // Zoom speed 2 is below Slow, a pause of 130 past the longest.
            PresetTourMember fourth = info.PresetTourSchedule[3];
            // Pan/tilt 0 is kept, zoom 2 rises to 3 and the pause falls to 120, with IsRound set.
            Assert.Equal(new[] { 0, 3, 120 }, new[] { fourth.RealPanTiltSpeed, fourth.RealZoomSpeed, fourth.PauseTime });
            Assert.True(fourth.IsRound);
        }

        [Fact]
        public void EmptyOrMalformedTourValues()
        {
            // A null array gives an info with no schedule instead of an exception.
            Assert.Null(PresetTourInfo.Parse(null).PresetTourSchedule);
            // With the list missing, AutoPresetTour stays 0 even though the first value is 1.
            Assert.Equal(0, PresetTourInfo.Parse(new[] { "1" }).AutoPresetTour);
            PresetTourInfo noMembers = PresetTourInfo.Parse(new[] { "2", "" });
            Assert.Equal(2, noMembers.AutoPresetTour);
            Assert.Null(noMembers.PresetTourSchedule);
            // An entry without three parts keeps its slot as an unset member.
            PresetTourMember unset = PresetTourInfo.Parse(new[] { "0", "1:2" }).PresetTourSchedule[0];
            Assert.Equal(-1, unset.PresetNumber);
            // An unset member reports preset -1 and real zoom speed 3.
            Assert.Equal(3, unset.RealZoomSpeed);
            Assert.Throws<FormatException>(() => PresetTourInfo.Parse(new[] { "x", "" }));
            // 300 does not fit the speed byte, so parsing throws instead of clamping.
            Assert.Throws<OverflowException>(() => PresetTourInfo.Parse(new[] { "0", "1:300:5" }));
        }

        [Fact]
        public void ZoomSpeedIsClampedWithoutBeingFlagged()
        {
            PresetTourMember member = new PresetTourMember { ZoomSpeed = 5 };
            // Setting ZoomSpeed to 5 stores 1 with real speed 7, and IsRound stays false.
            Assert.Equal(new[] { 1, 7 }, new[] { member.ZoomSpeed, member.RealZoomSpeed });
            Assert.False(member.IsRound);
        }
    }
}
