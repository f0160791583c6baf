using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Mkv2mp4.Tests
{
    public class SubtitleTests
    {
        [Fact]
        public void ProcessSrtSortsRenumbersSplitsAndWritesUtf8()
        {
            using (Workspace work = new Workspace())
            {
                string source = work.Write("in.srt",
                    "7\n00:00:05,000 --> 00:00:06,000\nSecond   \n\n" +
                    "3\n00:00:01,000 --> 00:00:02,000\nThis line is longer than twenty characters\nShort\n");

                work.Tool.ProcessSRT(source, work.Folder + "\\out.srt", 6);

                byte[] written = File.ReadAllBytes(Path.Combine(work.Folder, "out.srt"));
                Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, written.Take(3));
                Assert.Equal(
                    "1\n00:00:01,000 --> 00:00:02,000\n<font size=6>This line is longer \nthan twenty characte\nrs\nShort\n\n\n" +
                    "2\n00:00:05,000 --> 00:00:06,000\n<font size=6>Second\n",
                    Encoding.UTF8.GetString(written, 3, written.Length - 3).Replace("\r\n", "\n"));
            }
        }

        [Fact]
        public void ProcessSrtReadsAChineseSubtitleWithoutBomAsGbk()
        {
            using (Workspace work = new Workspace())
            {
                Encoding gbk = Encoding.GetEncoding(936);
                File.WriteAllBytes(Path.Combine(work.Folder, "in.srt"),
                    gbk.GetBytes("1\n00:00:01,000 --> 00:00:02,000\n你好，世界\n"));
                work.Tool.SubtitleLanguage = "chinese";

                work.Tool.ProcessSRT(work.Folder + "\\in.srt", work.Folder + "\\out.srt", 0);

                Assert.Contains("\n你好，世界\n", File.ReadAllText(Path.Combine(work.Folder, "out.srt"), Encoding.UTF8));
            }
        }

        [Theory]
        [InlineData(new byte[] { 0xEF, 0xBB, 0xBF, 0x31 }, 65001)]
        [InlineData(new byte[] { 0xFE, 0xFF, 0x00, 0x31 }, 1201)]
        [InlineData(new byte[] { 0xFF, 0xFE, 0x31, 0x00 }, 1200)]
        public void GetEncodingFollowsTheByteOrderMark(byte[] head, int codePage)
        {
            using (Workspace work = new Workspace())
            {
                File.WriteAllBytes(Path.Combine(work.Folder, "in.srt"), head);
                work.Tool.SubtitleLanguage = "english";

                Assert.Equal(codePage, work.Tool.GetEncoding(work.Folder + "\\in.srt").CodePage);
            }
        }

        [Fact]
        public void GetEncodingFallsBackToTheAnsiCodePage()
        {
            using (Workspace work = new Workspace())
            {
                File.WriteAllBytes(Path.Combine(work.Folder, "in.srt"), new byte[] { 0xEF, 0x31, 0x32 });
                work.Tool.SubtitleLanguage = "english";
                Assert.Same(Encoding.Default, work.Tool.GetEncoding(work.Folder + "\\in.srt"));

                work.Tool.SubtitleLanguage = "chinese";
                Assert.Equal(936, work.Tool.GetEncoding(work.Folder + "\\in.srt").CodePage);
            }
        }
    }
}
