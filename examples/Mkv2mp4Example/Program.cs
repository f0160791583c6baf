using System;
using Mkv2mp4;

namespace Mkv2mp4Example
{
    /// <summary>
    /// Usage: Mkv2mp4Example.exe movie destinationFolder
    /// Prints the movie's tracks, then converts it into the destination folder.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: Mkv2mp4Example.exe movie destinationFolder");
                return 1;
            }
            Mkv2mp4Tool tool = new Mkv2mp4Tool((line, flush) => Console.WriteLine(line), () => false);
            Mkv2mp4Tool.MovieInfo info = new Mkv2mp4Tool.MovieInfo();
            tool.getMediaInfo(info, args[0]);

            Console.WriteLine("Video: " + info.vi);
            foreach (Mkv2mp4Tool.MovieInfo.AudioInfo audio in info.audioTracks)
                Console.WriteLine("Audio: " + audio);
            foreach (Mkv2mp4Tool.MovieInfo.SubtitleInfo subtitle in info.subtitleTracks)
                Console.WriteLine("Subtitle: " + subtitle);

            tool.DestinationFolder = args[1];
            tool.convert(info);
            Console.WriteLine(tool.ErrorMessage);
            return 0;
        }
    }
}
