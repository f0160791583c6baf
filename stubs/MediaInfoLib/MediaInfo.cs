// Stand-in for the MediaInfo .NET wrapper (MediaInfoDLL.cs), which no registry serves.
// It hands every call on to Debian's MediaInfo library (libmediainfo0v5, libmediainfo.so.0)
// through its UTF-8 MediaInfoA_* entry points; every value comes from that library.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MediaInfoLib
{
    /// <summary>The numbers are the library's own stream kinds.</summary>
    public enum StreamKind
    {
        Video = 1,
        Audio = 2,
        Text = 3
    }

    public class MediaInfo
    {
        private const string Library = "libmediainfo.so.0";
        private const int InfoText = 1;
        private const int InfoName = 0;

        [DllImport(Library)]
        private static extern IntPtr MediaInfoA_New();
        [DllImport(Library)]
        private static extern UIntPtr MediaInfoA_Open(IntPtr handle, byte[] fileName);
        [DllImport(Library)]
        private static extern void MediaInfoA_Close(IntPtr handle);
        [DllImport(Library)]
        private static extern IntPtr MediaInfoA_Get(IntPtr handle, UIntPtr streamKind, UIntPtr streamNumber,
                                                    byte[] parameter, UIntPtr infoKind, UIntPtr searchKind);
        [DllImport(Library)]
        private static extern IntPtr MediaInfoA_Option(IntPtr handle, byte[] option, byte[] value);
        [DllImport(Library)]
        private static extern IntPtr MediaInfoA_Inform(IntPtr handle, UIntPtr reserved);

        private readonly IntPtr handle;

        public MediaInfo()
        {
            handle = MediaInfoA_New();
        }

        /// <summary>The library is handed Windows paths, so '\' becomes '/'.</summary>
        public int Open(string fileName)
        {
            return (int)MediaInfoA_Open(handle, Utf8(fileName.Replace('\\', '/'))).ToUInt32();
        }

        public void Close()
        {
            MediaInfoA_Close(handle);
        }

        public string Get(StreamKind streamKind, int streamNumber, string parameter)
        {
            return FromUtf8(MediaInfoA_Get(handle, (UIntPtr)(uint)streamKind, (UIntPtr)(uint)streamNumber,
                                           Utf8(parameter), (UIntPtr)InfoText, (UIntPtr)InfoName));
        }

        public string Option(string option, string value)
        {
            return FromUtf8(MediaInfoA_Option(handle, Utf8(option), Utf8(value)));
        }

        public string Inform()
        {
            return FromUtf8(MediaInfoA_Inform(handle, UIntPtr.Zero));
        }

        private static byte[] Utf8(string text)
        {
            return Encoding.UTF8.GetBytes(text + "\0");
        }

        private static string FromUtf8(IntPtr text)
        {
            if (text == IntPtr.Zero) return "";
            int length = 0;
            while (Marshal.ReadByte(text, length) != 0) length++;
            byte[] bytes = new byte[length];
            Marshal.Copy(text, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
