using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Mkv2mp4;
using Xunit;

namespace Mkv2mp4.Tests
{
    /// <summary>
    /// A folder of its own for one test, with media made by ffmpeg, and a Mkv2mp4Tool whose
    /// messages are kept. Paths handed to the library are in its Windows form: folder\name.
    /// </summary>
    internal sealed class Workspace : IDisposable
    {
        public const string Sources = "-f lavfi -i testsrc=size=160x120:rate=25 -f lavfi -i sine=frequency=440:sample_rate=48000";

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "mkv2mp4test" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Messages = new List<string>();
        public readonly Mkv2mp4Tool Tool;
        public Func<bool> Stop = () => false;

        public Workspace()
        {
            Directory.CreateDirectory(Folder);
            Tool = new Mkv2mp4Tool((line, flush) => Messages.Add(line), () => Stop());
            Tool.SetOption(new Mkv2mp4Tool.ConvertOption(true, true, true, 6, 20, "chinese"));
        }

        /// <summary>Writes a file of the workspace and gives its path in the library's form.</summary>
        public string Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(Folder, name), text);
            return Folder + "\\" + name;
        }

        /// <summary>Runs ffmpeg with the arguments, writing the named file, and gives its path in the library's form.</summary>
        public string Make(string name, string arguments)
        {
            Process ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg",
                "-nostdin -loglevel error -y " + arguments + " " + Path.Combine(Folder, name))
                { UseShellExecute = false, WorkingDirectory = Folder });
            ffmpeg.WaitForExit();
            Assert.Equal(0, ffmpeg.ExitCode);
            return Folder + "\\" + name;
        }

        public Mkv2mp4Tool.MovieInfo Read(string movie)
        {
            Mkv2mp4Tool.MovieInfo info = new Mkv2mp4Tool.MovieInfo();
            Tool.getMediaInfo(info, movie);
            return info;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
