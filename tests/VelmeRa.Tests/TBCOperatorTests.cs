/*
 * Checks how TBCOperator derives playback positions from back-control frames, both through its
 * static calls and through an instance built on the list.
 */
using System.Collections.Generic;
using VelmeRa.Contents.Decode;
using VelmeRaCodec.VelmeRa.Contents.Data;
using Xunit;

namespace VelmeRa.Tests
{
    public class TBCOperatorTests
    {
        private static BackControlDataFrame Frame(int rec, BCE_TYPE ev, int play)
        {
            return new BackControlDataFrame { RecordTime = rec, Event = (byte)ev, PlayTime = play };
        }

        [Theory]
        [InlineData(BCE_TYPE.VC_PLAY, 3500, 6500)]
        [InlineData(BCE_TYPE.VC_PLAY, 1000, 5000)]
        [InlineData(BCE_TYPE.VC_PAUSE, 3500, 5000)]
        [InlineData(BCE_TYPE.VC_STOP, 3500, 0)]
        [InlineData(BCE_TYPE.SC_BOTH, 3500, -1)]
        public void FinalPositionFollowsLastEvent(BCE_TYPE last, int rectime, int expected)
        {
            // At rectime 3500, a VC_PLAY frame at 2000 with play time 5000 gives 5000 + 1500 =
            // 6500. Pause holds 5000, stop gives 0 and SC_BOTH gives -1. At rectime 1000 the same
            // list is still expected to yield 5000.
            var list = new List<BackControlDataFrame> { Frame(0, BCE_TYPE.VC_PLAY, 0), Frame(2000, last, 5000) };

            Assert.Equal(expected, TBCOperator.GetFilalPosition(list, rectime));
        }

        [Theory]
        [InlineData(BCE_TYPE.VC_PLAY, 6500)]
        [InlineData(BCE_TYPE.VC_PAUSE, 5000)]
        public void SeekKeepsEarlierPlayState(BCE_TYPE before, int expected)
        {
            // The SC_LEFT frame is expected to leave the play state unchanged, so the seek
            // advances after VC_PLAY but holds after VC_PAUSE.
            var list = new List<BackControlDataFrame> { Frame(0, before, 0), Frame(1000, BCE_TYPE.SC_LEFT, 0), Frame(2000, BCE_TYPE.VC_SEEK, 5000) };

            Assert.Equal(expected, new TBCOperator(list).GetFilalPosition(3500));
        }

        [Fact]
        public void PrePositionIsLastFrameBeforeRecording()
        {
            // Both frames at RecordTime 0 come before recording, and the later one's 200 wins; an
            // empty list gives 0.
            var list = new List<BackControlDataFrame> { Frame(0, BCE_TYPE.VC_SEEK, 100), Frame(0, BCE_TYPE.VC_PAUSE, 200), Frame(10, BCE_TYPE.VC_PLAY, 900) };

            Assert.Equal(200, TBCOperator.GetPrePosition(list));
            Assert.Equal(0, TBCOperator.GetPrePosition(new List<BackControlDataFrame>()));
        }
    }
}
