using System.Linq;
using Xunit;

namespace Mkv2mp4.Tests
{
    public class MediaInfoTests
    {
        [Fact]
        public void GetMediaInfoReadsTheTracksOfAMovieAndItsExternalSubtitle()
        {
            using (Workspace work = new Workspace())
            {
                work.Write("cues.srt", "1\n00:00:00,500 --> 00:00:01,000\nHello\n");
                string movie = work.Make("clip.mkv", Workspace.Sources + " -i cues.srt -map 0 -map 1 -map 2 -t 2"
                    + " -pix_fmt yuv420p -c:v libx264 -profile:v high -level 4.1 -c:a ac3 -ac 6 -c:s srt");
                string external = work.Write("clip.srt", "1\n00:00:00,500 --> 00:00:01,000\nHi\n");

                Mkv2mp4Tool.MovieInfo info = work.Read(movie);

                Assert.Equal("1", info.vi.videoID);
                Assert.Equal("h264", info.vi.movieExt);
                Assert.Equal("25.000", info.vi.moviefps);
                Assert.Equal(4.1f, info.vi.videoProfile);
                Assert.Equal(new[] { "2:ac3" }, info.audioTracks.Select(a => a.ToString()));
                Assert.Equal("6", info.ai.srcAudioChannel);
                Assert.Equal(new[] { "srt", "3:srt" }, info.subtitleTracks.Select(s => s.ToString()));
                Assert.Equal(external, info.externalSubFullPath);
                Assert.Contains("AVC", info.allMediainfo);
            }
        }
    }
}
