using System.Collections.Generic;
using Xunit;

namespace Mkv2mp4.Tests
{
    public class TrackSelectionTests
    {
        private static Mkv2mp4Tool.MovieInfo TwoOfEach()
        {
            Mkv2mp4Tool.MovieInfo info = new Mkv2mp4Tool.MovieInfo();
            info.audioInfoList = new List<Mkv2mp4Tool.MovieInfo.AudioInfo>
            {
                new Mkv2mp4Tool.MovieInfo.AudioInfo { audioID = "2", srcAudioExt = "ac3", language = "en" },
                new Mkv2mp4Tool.MovieInfo.AudioInfo { audioID = "3", srcAudioExt = "dts", language = "" }
            };
            info.subInfoList = new List<Mkv2mp4Tool.MovieInfo.SubtitleInfo>
            {
                new Mkv2mp4Tool.MovieInfo.SubtitleInfo { embedSubID = "4", subExt = "srt", language = "en" },
                new Mkv2mp4Tool.MovieInfo.SubtitleInfo { embedSubID = "5", subExt = "ass", language = "" }
            };
            info.ai = info.audioInfoList[0];
            info.si = info.subInfoList[0];
            return info;
        }

        [Fact]
        public void TracksArePickedByTheirDisplayText()
        {
            Mkv2mp4Tool.MovieInfo info = TwoOfEach();

            info.audioID = "3:dts";
            info.subID = "5:ass";
            Assert.Equal("3", info.audioID);
            Assert.Equal("5", info.subID);

            info.audioID = "9:aac";
            Assert.Equal("3", info.audioID);
            Assert.Equal("", info.externalSubFullPath);
        }

        [Fact]
        public void AnExternalSubtitleMustBeOfAKnownTypeAndThenReplacesTheOthers()
        {
            Mkv2mp4Tool.MovieInfo info = TwoOfEach();
            Mkv2mp4Tool.MovieInfo.SubtitleInfo external = new Mkv2mp4Tool.MovieInfo.SubtitleInfo();

            Assert.False(external.SetAsExternalSub(@"C:\movies\notes.txt"));
            Assert.True(external.SetAsExternalSub(@"C:\movies\clip.ass"));
            info.OverrideExternalSubtitle(external);

            Assert.Equal(new[] { external }, info.subtitleTracks);
            Assert.Equal("ass", info.subtitleTracks[0].ToString());
            Assert.Equal(@"C:\movies\clip.ass", info.externalSubFullPath);
        }
    }
}
