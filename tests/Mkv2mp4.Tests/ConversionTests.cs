using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Mkv2mp4.Tests
{
    /// <summary>
    /// Whole conversions through the tool stand-ins, each in an application domain like a program's.
    /// </summary>
    public class ConversionTests
    {
        private const string Cues = "1\n00:00:00,500 --> 00:00:01,000\nHello\n\n2\n00:00:01,200 --> 00:00:01,800\nWorld\n";
        private const string H264 = " -pix_fmt yuv420p -c:v libx264 -profile:v high -level 4.1";

        /// <summary>A two-second movie with the given video and audio codecs, and a subtitle track when a codec is given.</summary>
        private static string Movie(Workspace work, string name, string codecs, string subtitleCodec = "")
        {
            work.Write("cues.srt", Cues);
            string subtitle = subtitleCodec == "" ? "" : " -i cues.srt -map 0 -map 1 -map 2 -c:s " + subtitleCodec;
            return work.Make(name, Workspace.Sources + subtitle + " -t 2 " + codecs);
        }

        private static string Convert(Workspace work, string movie, string output)
        {
            work.Tool.DestinationFolder = work.Folder + "/out";
            Assert.Equal(0, work.Tool.convert(work.Read(movie)));
            return work.Folder + "/out\\" + output;
        }

        /// <summary>The media handler types of the tracks of a file that the stand-in wrote with a text track (QuickTime boxes).</summary>
        private static List<string> Handlers(string mp4)
        {
            string data = Encoding.GetEncoding("iso-8859-1").GetString(File.ReadAllBytes(mp4));
            return Regex.Matches(data, "hdlr.{4}mhlr(.{4})", RegexOptions.Singleline).Cast<Match>()
                .Select(m => m.Groups[1].Value).ToList();
        }

        private static void AssertIpadMp4(Workspace work, string mp4)
        {
            Mkv2mp4Tool.MovieInfo converted = work.Read(mp4);
            Assert.Equal("2", converted.ai.srcAudioChannel);
            Assert.Contains("AAC", converted.allMediainfo);
            Assert.Equal(new[] { "vide", "soun", "sbtl" }, Handlers(mp4));
            Assert.False(Directory.Exists(Path.Combine(work.Folder, "out", "tmp")));
            Assert.Equal("", work.Tool.ErrorMessage);
        }

        [Fact]
        public void AnMkvWithH264Ac3AndSrtBecomesAnIpadMp4()
        {
            ProgramDomain.Run(MkvToMp4);
        }

        private static void MkvToMp4(string[] unused)
        {
            using (Workspace work = new Workspace())
            {
                string movie = Movie(work, "clip.mkv", H264 + " -c:a ac3 -ac 6", "srt");

                string mp4 = Convert(work, movie, "clip.mp4");

                AssertIpadMp4(work, mp4);
                Assert.Equal("h264", work.Read(mp4).vi.movieExt);
            }
        }

        [Fact]
        public void InDebugModeTheTempFilesStayWithTheLevelSetTo31()
        {
            ProgramDomain.Run(DebugMode);
        }

        private static void DebugMode(string[] unused)
        {
            using (Workspace work = new Workspace())
            {
                string movie = Movie(work, "clip.mkv", H264 + " -c:a ac3 -ac 6", "srt");
                work.Tool.debugMode = 1;

                Convert(work, movie, "clip.mp4");

                byte[] video = File.ReadAllBytes(Path.Combine(work.Folder, "out", "tmp", "$$mk2mp4.h264"));
                byte[] sps = { 0x00, 0x00, 0x00, 0x01, 0x67, 0x64, 0x00 };
                int at = Enumerable.Range(0, video.Length - sps.Length).First(i => video.Skip(i).Take(sps.Length).SequenceEqual(sps));
                Assert.Equal(31, video[at + sps.Length]);
                Assert.True(File.Exists(Path.Combine(work.Folder, "out", "tmp", "$$mk2mp4.ttxt")));
            }
        }

        [Theory]
        [InlineData(" -c:a dca -strict -2 -ac 2", "srt", "", "eac3to\\eac3to.exe \"")]
        [InlineData(" -c:a libmp3lame", "srt", "", "BeSweet\\BeSweet.exe -core(")]
        [InlineData(" -c:a ac3", "ass", "", "### Converting subtitle ")]
        [InlineData(" -c:a ac3", "", "clip.srt", "### Processing subtitle ")]
        public void OtherAudioAndSubtitlesBecomeAnIpadMp4(string audio, string subtitleCodec, string external, string step)
        {
            ProgramDomain.Run(OtherKinds, audio, subtitleCodec, external, step);
        }

        private static void OtherKinds(string[] kinds)
        {
            using (Workspace work = new Workspace())
            {
                string movie = Movie(work, "clip.mkv", H264 + kinds[0], kinds[1]);
                if (kinds[2] != "") work.Write(kinds[2], Cues);

                string mp4 = Convert(work, movie, "clip.mp4");

                Assert.Contains(work.Messages, message => message.Contains(kinds[3]));
                AssertIpadMp4(work, mp4);
            }
        }

        [Fact]
        public void AnAviWithXvidAndMp3BecomesAnMp4()
        {
            ProgramDomain.Run(AviToMp4);
        }

        private static void AviToMp4(string[] unused)
        {
            using (Workspace work = new Workspace())
            {
                string movie = Movie(work, "clip.avi", " -c:v mpeg4 -vtag XVID -c:a libmp3lame");

                string mp4 = Convert(work, movie, "clip.mp4");

                Assert.Contains(work.Messages, message => message.Contains("-aviraw video"));
                Mkv2mp4Tool.MovieInfo converted = work.Read(mp4);
                Assert.Contains("MPEG-4 Visual", converted.allMediainfo);
                Assert.Equal("2", converted.ai.srcAudioChannel);
                Assert.Equal("", work.Tool.ErrorMessage);
            }
        }

        [Fact]
        public void AnMp4GetsTheExternalSubtitleAdded()
        {
            ProgramDomain.Run(Mp4SoftSubtitle);
        }

        private static void Mp4SoftSubtitle(string[] unused)
        {
            using (Workspace work = new Workspace())
            {
                string movie = Movie(work, "clip.mp4", H264 + " -c:a aac");
                work.Write("clip.srt", Cues);

                string mp4 = Convert(work, movie, "clip[chinese].mp4");

                Assert.Equal(new[] { "vide", "soun", "sbtl" }, Handlers(mp4));
                Assert.Equal("", work.Tool.ErrorMessage);
            }
        }

        [Fact]
        public void AnEmptyDestinationFolderIsRefused()
        {
            ProgramDomain.Run(NoDestination);
        }

        private static void NoDestination(string[] unused)
        {
            using (Workspace work = new Workspace())
            {
                Mkv2mp4Tool.MovieInfo info = work.Read(Movie(work, "clip.mkv", H264 + " -c:a ac3"));

                Assert.Equal(0, work.Tool.convert(info));
                Assert.StartsWith("Not enough disk space in  (", work.Messages.Last());
                Assert.False(Directory.Exists(Path.Combine(work.Folder, "tmp")));
            }
        }

        [Fact]
        public void AnMkvWithVorbisAudioIsRefused()
        {
            ProgramDomain.Run(Vorbis);
        }

        private static void Vorbis(string[] unused)
        {
            using (Workspace work = new Workspace())
            {
                string movie = Movie(work, "clip.mkv", H264 + " -c:a libvorbis");

                string mp4 = Convert(work, movie, "clip.mp4");

                Assert.Contains("Only h264/divx/xvid video and DTS/AC3/MP3/AAC audio are supported!", work.Messages.Last());
                Assert.False(File.Exists(mp4));
            }
        }

        [Fact]
        public void AStopBeforeTheRepackWritesNoMp4()
        {
            ProgramDomain.Run(StopBeforeRepack);
        }

        private static void StopBeforeRepack(string[] unused)
        {
            using (Workspace work = new Workspace())
            {
                string movie = Movie(work, "clip.mkv", H264 + " -c:a ac3");
                work.Stop = () => work.Messages.Contains("******* Repack stream to mp4 *******");

                string mp4 = Convert(work, movie, "clip.mp4");

                Assert.DoesNotContain(work.Messages, message => message.Contains("MP4Box.exe -add"));
                Assert.False(File.Exists(mp4));
                Assert.Contains(Mkv2mp4Tool.getLocalString("mp4fail") + mp4, work.Tool.ErrorMessage);
            }
        }
    }
}
