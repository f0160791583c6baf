using System;
using System.IO;
using Xunit;

namespace Mkv2mp4.Tests
{
    public class NeroAacTests
    {
        [Fact]
        public void CheckNeroAacCopiesTheEncoderBesideEac3toAndBeSweet()
        {
            ProgramDomain.Run(CheckNeroAac);
        }

        private static void CheckNeroAac(string[] unused)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string[] copies = { Path.Combine(folder, "BeSweet", "neroAacEnc.exe"), Path.Combine(folder, "eac3to", "neroAacEnc.exe") };
            string encoder = Path.Combine(folder, "neroAacEnc.exe");
            using (Workspace work = new Workspace())
            {
                try
                {
                    Assert.False(work.Tool.checkNeroAAC());

                    File.WriteAllText(encoder, "encoder");
                    Assert.True(work.Tool.checkNeroAAC());
                    foreach (string copy in copies)
                        Assert.Equal("encoder", File.ReadAllText(copy));
                }
                finally
                {
                    File.Delete(encoder);
                    foreach (string copy in copies)
                        File.Delete(copy);
                }
            }
        }
    }
}
