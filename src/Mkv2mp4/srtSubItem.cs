using System;
using System.Globalization;

namespace Mkv2mp4
{
    /// <summary>
    /// One SRT cue: its start and end time and its text.
    /// </summary>
    public class srtSubItem
    {
        public subtitleTime beginTime;
        public subtitleTime endTime;
        public string sentence;

        /// <summary>
        /// Orders cues by start time, for List.Sort.
        /// </summary>
        public static int CompareTime(srtSubItem x, srtSubItem y)
        {
            return x.beginTime.CompareTo(y.beginTime);
        }
    }

    /// <summary>
    /// A cue time in the SRT form "hh:mm:ss,mmm".
    /// </summary>
    public class subtitleTime : IComparable<subtitleTime>
    {
        private const string srtFormat = @"hh\:mm\:ss\,fff";
        private TimeSpan time;

        public subtitleTime(string srtTime)
        {
            time = TimeSpan.ParseExact(srtTime, srtFormat, CultureInfo.InvariantCulture);
        }

        public int CompareTo(subtitleTime other)
        {
            return time.CompareTo(other.time);
        }

        public override string ToString()
        {
            return time.ToString(srtFormat, CultureInfo.InvariantCulture);
        }
    }
}
