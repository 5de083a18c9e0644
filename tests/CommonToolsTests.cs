/*
 * Tests ExclusiveStartControl, which lets only one instance start at a time, and the receive image
 * size that each video series gives.
 */
using System.Windows;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests
{
    /// <summary>
    /// Common's start helpers that run without WPF.
    /// </summary>
    public class CommonToolsTests
    {
        [Fact]
        public void ExclusiveStartRefusesASecondInstanceUntilTheFirstEnds()
        {
            ExclusiveStartControl first = new ExclusiveStartControl();
            ExclusiveStartControl second = new ExclusiveStartControl();
            Assert.True(first.Start());
            Assert.False(second.Start());
            // Both instances are ended before the retry, so the second start comes after the first
            // instance's End.
            second.End();
            first.End();
            Assert.True(second.Start());
            second.End();
        }

        [Fact]
        public void ReceiveSizeFollowsTheSeries()
        {
            Assert.Equal(new Size(640, 480), ImageSizeForVBAdminTools.GetRecvImageSize(new Size(640, 480), ImageSizeForVBAdminTools.VideoSeriesType.NquadSeries));
            // For the same 640x480 request, VGA gives 640x360, while NquadSeries keeps 640x480.
            Assert.Equal(new Size(640, 360), ImageSizeForVBAdminTools.GetRecvImageSize(new Size(640, 480), ImageSizeForVBAdminTools.VideoSeriesType.VGA));
        }
    }
}
