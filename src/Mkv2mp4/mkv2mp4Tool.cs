using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace Mkv2mp4
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Wraps the external tools that turn MKV, AVI and MP4 input into an MP4 file. Each convert
    /// call works in a "tmp" folder under the destination and leaves only the final MP4 there.
    /// </summary>
    public class Mkv2mp4Tool
    {/// <summary>
        /// the lib is use do windows system short path problem(unicode could not work in mp4box and other some commands)
        /// </summary>
        /// <param name="path">a long path</param>
        /// <param name="shortPath">return a short path equal to it</param>
        /// <param name="shortPathLength">the length of shortpath</param>
        /// <returns>if success get,return value is greater than zero</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName([MarshalAs(UnmanagedType.LPTStr)] string path
           , [MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath, int shortPathLength);

        public string DestinationFolder
        {
            get;
            set;
        }

        public bool bForIpad
        {
            get;
            set;
        }

        public string SubtitleLanguage
        {
            set
            {
                option.subLang = value;
            }
            get { return option.subLang; }
        }

        public int debugMode
        {
            get;
            set;
        }

        public string systemLang
        {
            get;
            set;
        }

        public static ConvertOption convertOptionDefault
        {
            get { return defaultOption; }
        }

        /// <summary>
        /// SubtitleLanguage must be one of these keys. The MP4Box command builders index this
        /// dictionary directly, so any other value throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> subtitleDict = new Dictionary<string, string>{
            {"chinese","zho"},
            {"english","eng"}
        };


        #region converter
        /// <summary>
        /// The constructor hands this same instance to every tool object. Changing its fields
        /// through convertOptionDefault or an un-replaced option also changes the defaults.
        /// </summary>
        private static ConvertOption defaultOption = new ConvertOption(true, true,true, 6,20,"chinese");
        public class ConvertOption
        {
            public bool audioRemapTo2channel;
            public bool mp4FixSubtype;
            public bool hackProfilelevelto31;
            public bool bTryUseSystemTemp;
            public int subtitleResize;
            public int maxSubLength;
            public string subLang;
            /// <summary>
            /// bTryUseSystemTemp is not a parameter and always starts false. It must be set on the
            /// field afterwards.
            /// </summary>
            public ConvertOption(bool _audioRemapTo2channel,bool _mp4FixSubtype,bool _hackProfilelevelto31 
                ,int _subtitleResize,
                int _maxSubLength,string _subLang)
            {
                audioRemapTo2channel = _audioRemapTo2channel;
                subtitleResize = _subtitleResize;
                mp4FixSubtype = _mp4FixSubtype;
                hackProfilelevelto31 = _hackProfilelevelto31;
                maxSubLength = _maxSubLength;
                subLang = _subLang;
                bTryUseSystemTemp = false;
            }
        }

        public string ErrorMessage
        {
            get { return ErrorInfo; }
        }

        private string Mkvextract_Fullpath;
        private string eac3to_Fullpath;
        private string mp4box_Fullpath;
        private string BeSweet_Fullpath;
        private string neroAAC_Name;
        private ExecuteCommand.ExecuteCommandHelper runcommand;
        private ExecuteCommand.ExecuteCommandHelper.dPrintMessage PrintMessage;

        private string ErrorInfo;
        private string SystemTempFolder;

        private enum ConvertMode
        {
            mkv2mp4 = 0,
            mp4softsub
        }

        private ConvertOption option;

        public class MovieInfo
        {
            public class AudioInfo
            {
                public string audioID;
                public string srcAudioExt;
                public string audioSampleRate;
                public string srcAudioChannel;
                public string language;

                public override string ToString()
                {
                    return audioID + ":"
                    + srcAudioExt
                    + (language == "" ? "" : "(" + language + ")");
                }
            }

            public class VideoInfo
            {
                public string movieExt;
                public string moviefps;
                public float  videoProfile;
                public string videoID;
                public string movieCodec;
                public string formatProfile;
                public override string ToString()
                {
                    return videoID + ":" + movieCodec + (formatProfile == "" ? "" : "(" + formatProfile + ")");
                }
            }

            public class SubtitleInfo
            {
                public string embedSubID;
                public string subExt;
                public string subFullName;
                public string language;

                public bool SetAsExternalSub(string subtileFullName)
                {
                    subExt =  getExtension(subtileFullName);
                    if (subTypes.Contains(subExt) == false)
                        return false;

                    embedSubID = "";
                    language = "";

                    subFullName = subtileFullName;
                    return true;
                }

                public override string ToString()
                {
                    return (embedSubID != "" ? embedSubID + ":" : "")
                    + (subExt == "" ? "" : subExt)
                    + (language == "" ? "" : "(" + language + ")");
                }
            }

            public List<AudioInfo> audioInfoList;
            public List<SubtitleInfo> subInfoList;

            public VideoInfo   vi;
            public AudioInfo   ai;
            public SubtitleInfo si;

            public string mediaName;
            public string allMediainfo;

            public MovieInfo()
            {
                volumeAdjust = "-0db";
            }


            public List<AudioInfo> audioTracks
            {
                get
                {
                    return audioInfoList;
                }
            }

            public List<SubtitleInfo> subtitleTracks
            {
                get
                {
                    return subInfoList;
                }
            }

            public string  audioID
            {
                get
                {
                    return ai.audioID;
                }
                set
                {
                    // Matches the full display string (id:ext(lang)), not the bare id. A value
                    // that matches nothing leaves the current track selected.
                    foreach (AudioInfo _ai in audioInfoList)
                    {
                        if (_ai.ToString() == value)
                        {
                            ai = _ai;
                            break;
                        }
                    }
                }
            }

            public string  subID
            {
                get
                {
                    return si.embedSubID;
                }
                set
                {
                    foreach (SubtitleInfo _si in subInfoList)
                    {
                        // Only the first three characters are compared, so "2:srt(eng)" and
                        // "2:ass" both select a track whose display text starts with "2:s". The id
                        // part only separates tracks while ids stay short.
                        if (String.CompareOrdinal(_si.ToString(), 0, value, 0, 3) == 0)
                        {
                            si = _si;
                            break;
                        }
                    }
                }
            }

            public string externalSubFullPath
            {
                get
                {
                    // An external subtitle is recognised by an empty embedSubID. Embedded tracks,
                    // or no selection at all, give "".
                    return si != null && si.embedSubID == ""?
                    si.subFullName : "";
                }
            }

            public void OverrideExternalSubtitle(SubtitleInfo info)
            {
                subInfoList.Clear();
                subInfoList.Add(info);
                si = info;
            }

            private string _volumeAdjust;
            public string volumeAdjust
            {
                get
                {
                    return _volumeAdjust;
                }
                set
                {
                    _volumeAdjust = value;
                }
            }
            
        }

        #endregion
        private string appDirectory;

        private MediaInfoLib.MediaInfo MI;

        #region interface function
        
        /// <summary>
        /// Tool locations are fixed relative to the application folder. The subfolders must ship
        /// next to the executable.
        /// </summary>
        public Mkv2mp4Tool(ExecuteCommand.ExecuteCommandHelper.dPrintMessage _PrintMessage,
                            ExecuteCommand.ExecuteCommandHelper.dbNeedInterrupt _bNeedInterrupt)
        {
            appDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            Mkvextract_Fullpath     = appDirectory + @"mkvtoolnix\mkvextract.exe";
            eac3to_Fullpath         = appDirectory + @"eac3to\eac3to.exe";
            mp4box_Fullpath         = appDirectory + @"MP4box\MP4Box.exe";
            BeSweet_Fullpath        = appDirectory + @"BeSweet\BeSweet.exe";
            neroAAC_Name            = "neroAacEnc.exe";

            runcommand = new ExecuteCommand.ExecuteCommandHelper(_PrintMessage,_bNeedInterrupt);
            PrintMessage = _PrintMessage;

            debugMode = 0;
            DestinationFolder = "";

            MI = new MediaInfoLib.MediaInfo();
            option = defaultOption;

            InitError();

            string sName;
            // Environment variable names are matched case-insensitively. SystemTempFolder stays
            // null when no TEMP variable exists.
            foreach (System.Collections.DictionaryEntry de in Environment.GetEnvironmentVariables())
            {
                sName = de.Key.ToString();
                if (sName.ToLower() == "temp")
                {
                    SystemTempFolder = de.Value.ToString();
                    break;
                }
            }
        }

        private void InitError()
        {
            ErrorInfo = "";

        }
        
        /// <summary>
        /// The separator line is written only before the first error after InitError, so ErrorInfo
        /// holds one header per conversion.
        /// </summary>
        private void outputError(string error)
        {
            if (ErrorInfo == "")
            {
                ErrorInfo += "***********************" + Environment.NewLine;
            }
            ErrorInfo += error + Environment.NewLine;
            PrintMessage(error, true);
        }

        public void SetOption(ConvertOption option)
        {
            this.option = option;
        }

        private void MoveFile(string srcName, string destName)
        {
            try
            {
                // The destination is deleted first because FileInfo.MoveTo does not overwrite. A
                // missing source is skipped without error, so callers must check the result
                // themselves.
                FileInfo destInfo = new FileInfo(destName);
                if (destInfo.Exists)
                    destInfo.Delete();

                FileInfo srcInfo = new FileInfo(srcName);
                if (srcInfo.Exists)
                    srcInfo.MoveTo(destName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void DeleteFile(string name)
        {
            try
            {
                FileInfo info = new FileInfo(name);
                if (info.Exists)
                    info.Delete();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void CreateDirectory(string dir)
        {
            try
            {
                if (Directory.Exists(dir) == false)
                    Directory.CreateDirectory(dir);
                
                //check access right
                FileStream fs = new FileStream(dir + "\\__test.tmp", FileMode.Create);
                fs.Close();
                DeleteFile(dir + "\\__test.tmp");
            }
            catch (Exception ex)
            {
                outputError(getLocalString("FailToCreateTempFolder") + dir);
                throw ex;
            }
        }

        private long AvailableDiskSpace(string path)
        {
            // Keeps only the drive part, for example "D:\movies" becomes "D:". Any failure returns
            // 0, which makes the disk-space check in convert refuse to run.
            if (path.Length >= 2) path = path.Substring(0, 2);
            try
            {
                DriveInfo d = new DriveInfo(path);
                return d.AvailableFreeSpace;
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
            return 0;
        }

        #endregion

        #region file info util
        private bool FileExist(string fullPath)
        {

            FileInfo info = new FileInfo(fullPath);

            return info.Exists;

        }

        private long FileSize(string fullPath)
        {
            try
            {
                FileInfo info = new FileInfo(fullPath);

                return info.Length;
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
            return 0;
        }

        public bool DirectoryExist(string fullPath)
        {
            try
            {
                DirectoryInfo info = new DirectoryInfo(fullPath);
                if (info.Exists)
                    return true;
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
            return false;
        }

        private static string[] subTypes ={"srt","ssa","ass"};
        private static string[] audioTypes ={"dts","ac3","mp3","aac","pcm","wav"};
        private static string[] videoTypes ={"h264","cmp"};
        private static string[] subLangs = {"", ".en", ".eng", ".chs", ".cht",".gb"};
        private static string[] movieTypes ={"mkv", "avi", "mp4", "m4v"};
        private static string embedString = "_embed";
        private static string MP4EXT = ".mp4";


        /// return short pathname
        public string getSafePath(string longPath)
        {
            if (longPath == "")
                return "";

            // GetShortPathName only works on paths that exist, so a missing path is created as an
            // empty file. This side effect also applies to paths meant as output names.
            if (FileExist(longPath) == false && DirectoryExist(longPath) == false)
            {
                //create the empty file if not exist,otherwise GetShortPathName fail
                FileStream fs = new FileStream(longPath, FileMode.Create);
                fs.Close();
            }

            StringBuilder longBuilder = new StringBuilder(2560);
            GetShortPathName(longPath, longBuilder, longBuilder.Capacity);
            return longBuilder.ToString();
        }

        public Encoding GetEncoding(string fullName)
        {
            FileStream file = new FileStream(fullName, FileMode.Open, FileAccess.Read);

            Encoding result;

            BinaryReader reader = new BinaryReader(file, System.Text.Encoding.Default);

            Byte[] headNumberBit = reader.ReadBytes(3);

            reader.Close();

            // The first-byte gate lets through only the BOM lead bytes 0xEF, 0xFE and 0xFF.
            // Anything else falls back to the ANSI code page.
            if (headNumberBit[0] >= 0xEF)
            {
                if (headNumberBit[0] == 0xEF && headNumberBit[1] == 0xBB && headNumberBit[2] == 0xBF)
                {
                    result = Encoding.UTF8;
                }
                else if (headNumberBit[0] == 0xFE && headNumberBit[1] == 0xFF)
                {
                    result = Encoding.BigEndianUnicode;
                }
                else if (headNumberBit[0] == 0xFF && headNumberBit[1] == 0xFE)
                {
                    result = Encoding.Unicode;
                }
                else
                {
                    result = Encoding.Default;
                }
            }
            else
            {
                result = Encoding.Default;
            }

            file.Close();

            // Files without a BOM that are marked as Chinese are read with the zh-CN ANSI code
            // page even when the system code page is different.
            if (SubtitleLanguage == "chinese" && systemLang!="zh-CN" && result == Encoding.Default) 
            {
                System.Globalization.CultureInfo cinfo = new System.Globalization.CultureInfo("zh-CN");
                result = (Encoding.GetEncoding(cinfo.TextInfo.ANSICodePage));
            }

            return result;
        }


        private bool isValidAudio(string audioExt)
        {
            foreach (string type in audioTypes)
            {
                if (type == audioExt)
                {
                    return true;
                }
            }
            return false;
        }

        private bool isValidVideo(string videoExt)
        {
            foreach (string type in videoTypes)
            {
                if (type == videoExt)
                {
                    return true;
                }
            }
            return false;
        }

        public static string getPathAndName(string FullPathName)
        {
            int lastIndex = FullPathName.LastIndexOf('.');
            // All four path helpers return "" when the separator is missing or sits at index 0.
            if (lastIndex > 0)
                return FullPathName.Substring(0, lastIndex);
            else
                return "";
        }

        public static string getNamebyFullPath(string FullPathName)
        {
            int lastIndex = FullPathName.LastIndexOf('\\');
            if (lastIndex > 0)
                return FullPathName.Substring(lastIndex + 1);
            else
                return "";
        }
        
        public static string getPath(string FullPathName)
        {
            int lastIndex = FullPathName.LastIndexOf('\\');
            if (lastIndex > 0)
                return FullPathName.Substring(0, lastIndex);
            else
                return "";
        }

        public static string getExtension(string FullPathName)
        {
            int lastIndex = FullPathName.LastIndexOf('.');
            if (lastIndex > 0)
                return FullPathName.Substring(lastIndex + 1);
            else
                return "";
        }

        private void clearTempFiles(string srcVideoStream
                    ,string srcAudioStream
                    ,string destAudioStream
                    ,string subName)
        {
            // debugMode 1 keeps the intermediate files for inspection.
            if (debugMode == 1) return;

            DeleteFile(srcVideoStream);
            DeleteFile(srcAudioStream);
            DeleteFile(destAudioStream);
            // subName is the base name without extension. Every subtitle variant ProcessSubtitle
            // may create (plain, "_embed", .ttxt and the tool log) is listed here.
            DeleteFile(subName + ".ttxt");
            DeleteFile(subName + " - Log.txt");
            foreach (string ext in subTypes)
            {
                string srtName = subName + '.' + ext;

                DeleteFile(srtName);

                srtName = subName + embedString + '.' + ext;

                DeleteFile(srtName);
            }
        }

        #endregion

        #region internal converter tools
        /// <summary>
        /// Based on the eac3to documentation,
        /// if you want pack DTS audio stream into ES file via eac3to,
        /// you have to copy or rename "neroAacEnc.exe"  to eac3to directory  
        /// for eac3to functionality extending
        /// </summary>
        /// <returns></returns>
        public bool checkNeroAAC()
        {
            string newbeSweetPath = appDirectory + "BeSweet\\" + neroAAC_Name;
            string neweac3toPath = appDirectory + "eac3to\\" + neroAAC_Name;

            string binaryPath = appDirectory + neroAAC_Name;
            FileInfo fi = new FileInfo(binaryPath);

            // eac3to and BeSweet look for the encoder in their own folder, so the copy from the
            // application folder is placed in both. Existing copies are never overwritten.
            if (fi.Exists)
            {
                FileInfo  fibeSweet = new FileInfo(newbeSweetPath);
                if (fibeSweet.Exists == false)
                {
                    fi.CopyTo(newbeSweetPath);
                }
                FileInfo fieac3to = new FileInfo(neweac3toPath);
                if (fieac3to.Exists == false)
                {
                    fi.CopyTo(neweac3toPath);
                }
                return true;
            }
            else
                return false;
        }

        private string getAudioExt(string codecId, string codecIdHint)
        {
            foreach (string type in audioTypes)
            {
                // The codec strings are checked before the lookup table, so a codec id containing
                // "aac" or "dts" wins over its numeric mapping. The table result can be a type
                // that isValidAudio still rejects, such as mp2.
                if (codecId.IndexOf(type) >= 0)
                {
                    return type;
                }
                else if (codecIdHint.IndexOf(type) >= 0)
                {
                    return type;
                }
            }
            string value;
            MediaTypeAudio.TryGetValue(codecId, out value);
            if (value == null) value = "";
            return value;
        }

        private string getVideoExt(string codecId)
        {
            switch (codecId)
            {
                case "v_mpeg4/iso/avc":
                case "h264":
                case "avc1":
                    return "h264";
                case "divx":
                case "xvid":
                    return "cmp";
            }
            return "";

        }

        public static string getLocalString(string str)
        {
            return mkv2mp4.Properties.Resources.ResourceManager.GetString(str); 
        }

        private string getSubtitleExt(string subCodecId, string format)
        {
            if (subCodecId == "") return "";
            string value;
            // The codec id is tried first and the format name is only the fallback. Either way an
            // unknown type gives "".
            if (!MediaTypeSubtitle.TryGetValue(subCodecId, out value))
            {
                MediaTypeSubtitle.TryGetValue(format, out value);
            }
            if (value == null) value = "";

            return value;
        }

        public int convert(MovieInfo info)
        {
            try
            {
                // Requires free space of 2.5 times the source size on the destination drive. For
                // example, a 1 GiB file needs 2560 MB. An empty DestinationFolder gives drive ""
                // and thus 0 free bytes.
                if (AvailableDiskSpace(DestinationFolder) < FileSize(info.mediaName) * 2.5)
                {
                    long needSpaceMByte = (long)(FileSize(info.mediaName) * 2.5) / 1024 / 1024;

                    PrintMessage("Not enough disk space in " + DestinationFolder + " (" + needSpaceMByte.ToString() + "M needed)", true);
                    return 0;
                }

                return convertToMP4(info);
            }
            catch (Exception ex)
            {
                PrintMessage(ex.ToString(), true);
                return 0;
            }
        }

        public int convertToMP4(MovieInfo info)
        {
            string fileMediaName = info.mediaName;
            int lastindex = fileMediaName.LastIndexOf("\\");
            int lastdotindex = fileMediaName.LastIndexOf(".");

            InitError();
            // Requires both a folder separator and an extension after it. Bare file names are
            // rejected without a message.
            if (lastindex <= 0 || lastdotindex <= 0 || lastdotindex <= lastindex - 1)
            {
                return 0;
            }
            if (info.vi == null || info.ai == null)
            {
                PrintMessage("!!! Can't find video/audio track in " + fileMediaName,true);
                return 0;
            }

            string srcPath  = fileMediaName.Substring(0, lastindex + 1);
            string fileName = fileMediaName.Substring(lastindex + 1, lastdotindex - lastindex - 1);
            string ext = fileMediaName.Substring(lastdotindex + 1).ToLower();
            string destExt = ".aac";

            if (movieTypes.Contains(ext) == false) return 0;

            string destFolder = DestinationFolder;

            if (destFolder == "")
            {
                destFolder = srcPath;
            }

            if (destFolder[destFolder.Length - 1] != '\\')
                destFolder = destFolder + '\\';

            //don't add '.' to temp path
            string tmpBaseName = "$$mk2mp4";

            string tempPath = destFolder + "tmp\\";
            CreateDirectory(tempPath);

            string srcVideoStream = tempPath + tmpBaseName + "." + info.vi.movieExt;
            string srcAudioStream = tempPath + tmpBaseName + "." + info.ai.srcAudioExt;
            string destAudioStream = tempPath + tmpBaseName + destExt;
            string destName = destFolder + fileName + MP4EXT;
            string subName = tempPath + tmpBaseName + ".ttxt";

            // Leftovers from a previous run are removed first. Otherwise the later existence
            // checks could pick up stale output.
            clearTempFiles(srcVideoStream, srcAudioStream, destAudioStream, tempPath + tmpBaseName);



            bool bSuccess = true;
            if (info.si != null)
            {
                PrintMessage("******* Processing subtitle *******", true);
                ProcessSubtitle(fileMediaName, info.si.embedSubID, info.si.subExt, info.si.subFullName, ref subName);
                // A subtitle failure is recorded but the video is still packed without subtitles.
                // bSuccess then blocks the subtitle-type patch.
                if (FileExist(subName) == false)
                {
                    bSuccess = false;
                    outputError(getLocalString("SubFail") + getNamebyFullPath(fileMediaName));
                    subName = "";
                }
            }
            else subName = "";

            // MP4/M4V input keeps its own tracks and only gets a subtitle added. Everything else
            // is demuxed and repacked.
            switch (ext == "mp4" || ext == "m4v" ? ConvertMode.mp4softsub : ConvertMode.mkv2mp4)
            {
                case ConvertMode.mkv2mp4:
                {
                    if (isValidVideo(info.vi.movieExt) == false ||
                        isValidAudio(info.ai.srcAudioExt) == false)
                    {
                        PrintMessage("***ERROR in " + fileMediaName, true);
                        PrintMessage("***video:\"" + info.vi.movieExt + "\" audio:\"" + info.ai.srcAudioExt
                        + "\""
                        + ",Only h264/divx/xvid video and DTS/AC3/MP3/AAC audio are supported!", true);
                        return 0;
                    }

                    PrintMessage("******* Extract movie file to H264 and DTS/AC3/MP3 *******", true);
                    ExtraceTracks(fileMediaName, info.vi.videoID, info.ai.audioID,
                                        srcVideoStream, srcAudioStream);

                    // videoProfile is the level parsed from the "@l" suffix in getMediaInfo. 0
                    // (unknown) never triggers the patch.
                    if (option.hackProfilelevelto31 && info.vi.videoProfile > 3.1)
                    {
                        bool success = hackProfileLevel(srcVideoStream, "31");
                        PrintMessage("******* " + (success ? "Successfully" : "Faild to") + " hack h264 video stream to Profile level 3.1 (for iPad)*******", true);
                    }

                    PrintMessage("******* Convert AC3/DTS/MP3 to AAC *******", true);
                    // With audioRemapTo2channel the target is always stereo, whatever the source
                    // channel count.
                    CovertToAAC(srcAudioStream, info.ai.srcAudioChannel, destAudioStream, info.ai.audioSampleRate, info.volumeAdjust, option.audioRemapTo2channel ? "2" : info.ai.srcAudioChannel);

                    // The system temp folder is used only if it has more free space than the
                    // source file size.
                    bool bUseSystemTemp = option.bTryUseSystemTemp ? (AvailableDiskSpace(SystemTempFolder) > FileSize(info.mediaName)) : false;

                    PrintMessage("******* Repack stream to mp4 *******", true);
                    if (PackToMp4(srcVideoStream, info.vi.moviefps, destAudioStream, subName,
                                    destName, bUseSystemTemp) == 0)
                    {
                        bSuccess = false;
                    }
                    break;
                }
                case ConvertMode.mp4softsub:
                {
                    // The output name carries the language, for example "movie[chinese].mp4", so
                    // it cannot collide with the source file in the same folder.
                    destName = destFolder + fileName + '[' + SubtitleLanguage + ']' + MP4EXT;
                    MergeSubToMp4(fileMediaName, info.vi.videoID, info.ai.audioID, info.vi.moviefps, subName, destName);
                    
                    break;
                
                }
                default:
                    break;
            }
            // The patch runs only when a subtitle track exists, because it rewrites the first
            // "text" marker found in the file.
            if (bSuccess && option.mp4FixSubtype && info.si != null  && info.si.subExt != "")
            {
                bool success = iPadFriendlyMp4(destName);
                
                if (success == false)
                    outputError(getLocalString("SubTypeFail") + getNamebyFullPath(info.mediaName));
                else
                    PrintMessage("******* Successfully fixed subtitle type for iPad*******",true);
            }

            if (debugMode == 0)
            {
                clearTempFiles(srcVideoStream, srcAudioStream, destAudioStream, tempPath + tmpBaseName);

                // Directory.Delete without recursion needs the folder to be empty. Any file not
                // covered by clearTempFiles makes it throw.
                Directory.Delete(tempPath);
            }
            
            return 0;
        }

        private void ProcessSubtitle(string movieFullName, 
                                    string embedSubID, 
                                    string subExtension, 
                                    string subFullName,
                                    ref string destSub)
        {
            // On an empty extension destSub is left unchanged, and convertToMP4 then finds no file
            // and reports the failure.
            if (subExtension == "") return;
            string srcPathName = getPathAndName(movieFullName);

            string destPathName = getPathAndName(destSub);

            string  srcSub = subFullName;
            string  subExt = "."+subExtension;

            string commandAndParam;

            // An embedded track is extracted only when no external file was chosen.
            if (srcSub == "" && embedSubID != "")
            {
                PrintMessage("   ### Extracting subtitle from mkv", true);

                srcSub = destPathName + embedString + subExt;

                commandAndParam = String.Format("tracks \"{0}\" {1}:\"{2}\""
                    , movieFullName
                    , embedSubID
                    , srcSub);

                runcommand.RunCommand(Mkvextract_Fullpath,
                                    commandAndParam);
            }

            string destSubName = "";
            if (subExt != "")
            {
                // ASS/SSA is first reduced to SRT so that all subtitles pass through ProcessSRT,
                // which does the resizing and line splitting.
                if (subExt == ".ass" || subExt == ".ssa")
                {
                    subExt = ".srt";
                    destSubName = destPathName + embedString + subExt;
                    PrintMessage("   ### Converting subtitle " + srcSub + " to srt",true);
                    ass2srt(srcSub, destSubName);
                    srcSub = destSubName; 
                }

                // ProcessSRT writes to the base name with ".srt". sub2ttxt then converts that
                // file, not the extracted one.
                destSubName = destPathName + subExt; ;

                if (subExt == ".srt")
                {
                    PrintMessage("   ### Processing subtitle "+srcSub,true);
                    ProcessSRT(srcSub, destSubName, option.subtitleResize);
                }

                PrintMessage("   ### Converting subtitle to TTXT: " + destSub,true);
                sub2ttxt(destSubName, destSub);
            }
            else
            {
                destSub = "";
            }
        }

        private int ExtraceTracks(string srcMovie
                                    , string videoID
                                    , string audioID
                                    , string destVideo
                                    , string destAudio)
        {
            int lastindex = srcMovie.LastIndexOf('.');
            string fileExt = srcMovie.Substring(lastindex + 1).ToLower();
            string commandAndParam;
            if (fileExt == "mkv")
            {
                // Arguments {3} and {4} are track ids and {1} and {2} the output files, as
                // "id:file" pairs for mkvextract.
                commandAndParam = String.Format("tracks \"{0}\" {3}:\"{1}\" {4}:\"{2}\""
                    , srcMovie
                    , destVideo
                    , destAudio
                    ,videoID
                    ,audioID);

                runcommand.RunCommand(Mkvextract_Fullpath,
                                    commandAndParam);

            }
            else if (fileExt == "avi")
            {
                string destDir = getPath(destVideo);

                string destBaseVideoName = getNamebyFullPath(destVideo);

                string destBaseAudioName = getNamebyFullPath(destAudio);

                // MP4Box runs inside the destination folder with a bare output name. It adds
                // "_video" or "_audio" before the extension itself, which the renames below undo.
                string param = String.Format("-aviraw video \"{0}\" -out \"{1}\""
                                ,getSafePath(srcMovie)
                                ,destBaseVideoName);
                //extract h264/divx
                runcommand.RunCommand(mp4box_Fullpath,
                    destDir,
                    param);
                
                param = String.Format("-aviraw audio \"{0}\" -out \"{1}\"",getSafePath(srcMovie),destBaseAudioName);

                runcommand.RunCommand(mp4box_Fullpath, 
                        destDir,
                        param);
 
                string audioExt = destAudio.Substring(destAudio.LastIndexOf('.'));
                string videoExt = destVideo.Substring(destVideo.LastIndexOf('.'));

                // Both suffixed names are built from the video base name, because MP4Box was given
                // the same base name for both outputs.
                string audioName = destVideo.Substring(0, destVideo.LastIndexOf('.'));
                string srcAudio = audioName + "_audio" + audioExt;
                string srcVideo = audioName + "_video" + videoExt;

                MoveFile(srcAudio, destAudio);

                MoveFile(srcVideo, destVideo);
            }

            return 1;
        }

        private int CovertToAAC(string srcAudio
                        , string srcAudioChannel
                        , string destAudio
                        , string samplerate
                        ,string volumeAdjust
                        , string destAudioChannel)
        {
            string srcAudioExt = srcAudio.Substring(srcAudio.LastIndexOf('.'));
            // AAC is passed through only when no channel change is needed. Otherwise it goes
            // through BeSweet like other formats.
            if (srcAudioExt == ".aac" && srcAudioChannel == destAudioChannel)
            {
                return 1;
            }
            else if (srcAudioExt == ".dts")
            {
                string down = "";
                down = destAudioChannel == "2" ? "-down2" : "";
                // -down2 for stereo. More than six target channels are limited to 5.1. Exactly
                // six, or other counts, get no downmix flag.
                if (int.Parse(destAudioChannel) > 6) down = "-down6";
                string destAACExt = srcAudio.Substring(0, srcAudio.LastIndexOf('.')) + ".aac";

                //eac3to cant't output aac es,I have to patch Eac3to with neroAacEnc.exe
                string commandAndParam = String.Format("\"{0}\" \"{1}\" {2} {3}"
                        , srcAudio
                        , destAACExt
                        , down
                        , volumeAdjust == "-0db" ? "" : volumeAdjust);

                runcommand.RunCommand(eac3to_Fullpath, commandAndParam);

                // eac3to with the Nero encoder appends ".m4a" to the requested name, so the real
                // output is "x.aac.m4a".
                MoveFile(destAACExt + ".m4a", destAudio);

                return 1;
            }
            else
            {
                string srcAudioName = srcAudio.Substring(0, srcAudio.LastIndexOf('.')) + ".mp4";

                string param;

                // Only an exact "6" keeps 5.1. Every other channel count is forced to stereo, and
                // volumeAdjust applies only on this stereo path.
                if (destAudioChannel == "6")
                {
                    param = String.Format("-azid( -c normal  --maximize ) -bsn( -6chnew ) -ssrc( --rate {0} )", samplerate);
                }
                else
                {

                    destAudioChannel = "2";
                    param = String.Format("-azid( -s surround2 -c normal -L {0} --maximize ) -bsn( -2ch ) -ssrc( --rate {1} )", volumeAdjust, samplerate);
                }

                string commandAndParam = String.Format("-core( -input \"{0}\" -output \"{1}\" {2}) ",
                                 srcAudio, srcAudioName, param);

                runcommand.RunCommand(BeSweet_Fullpath, commandAndParam);

                MoveFile(srcAudioName, destAudio);

                return 1;
            }
        }


        private string ComposeMp4boxParam(string srcVideo
                                    , string moviefps
                                    , string srcAudio
                                    , string srcSubtitle
                                    , string tempPath
                                    , string destName
                                    , bool bSafeName
                                    , bool bSystemTemp)
        {
            string srcExt = getExtension(srcVideo);

            // For DivX/Xvid streams, MP4Box is told which track of the raw input to take. H.264
            // input needs no selector.
            string videoFlag = srcExt == "cmp" ? "#video" : "";
            string audioFlag = srcExt == "cmp" ? "#1" : "";

            // With safe names, only file names are passed and the working directory is the temp
            // folder. This keeps non-ASCII folder names off the command line.
            if (bSafeName)
            {
                //mp4box will complete path automaticlly,Dont add srcPath here
                srcVideo = getNamebyFullPath(srcVideo);
                srcAudio = getNamebyFullPath(srcAudio);
                srcSubtitle = getNamebyFullPath(srcSubtitle);

                destName = getNamebyFullPath(destName);

                tempPath = getSafePath(tempPath);
            }

            string param1 = String.Format("-add \"{0}{1}:fps={2}\"", srcVideo,videoFlag, moviefps);

            string param2 = String.Format(" -add \"{0}{1}\"", srcAudio, audioFlag);

            string param3 = srcSubtitle == "" ? "" :
                    String.Format(" -add \"{0}:lang={1}\"", srcSubtitle, subtitleDict[SubtitleLanguage]);

            string param4 = " -itags tool=\"mkvavi2mp4 [http://sourceforge.net/projects/mkvavi2mp4]\"";
            // Without -tmp, MP4Box uses its default temporary location, which is the system temp
            // folder.
            string param5 = bSystemTemp ? "" : 
					String.Format(" -tmp \"{0}\"", tempPath);

            string param6 = String.Format(" -new \"{0}\"", destName);

            return param1+param2+param3+param4+param5+param6;

        }

        private int PackToMp4(string srcVideo
                    , string moviefps
                    , string srcAudio
                    , string srcSubtitle
                    , string destMp4
                    , bool bUseSystemTemp)
        {
            string tempPath = getPath(srcVideo);

            // Packs to "<temp base>_Packed.mp4" in the temp folder and moves it afterwards. The
            // existence check below is the only success signal from MP4Box.
            string destName = getPathAndName(srcVideo)+"_Packed.mp4";

            string commandAndParam = 
                ComposeMp4boxParam(
                    srcVideo, 
                    moviefps, 
                    srcAudio,
                    srcSubtitle,
                    tempPath,
                    destName,
                    true,
                    bUseSystemTemp);

            runcommand.RunCommand(mp4box_Fullpath,
                                  getSafePath(tempPath), 
                                  commandAndParam);

                        
            if (FileExist(destName))
            {
                MoveFile(destName, destMp4);
            }
            else
            {
                outputError(getLocalString("mp4fail") + destMp4);
                return 0;
            }

            return 1;

        }

        // Search a file for a stream of bytes.
        // Return value: int
        //    offset of the match = found
        //    -1                  = not found
        private int binarySearch(string filename,
                                      byte[] bytesToSearch,int ByteNumbers)
        {
            bool   bFound = false;

            if (System.IO.File.Exists(filename))
            {
                    	// Open a file stream for reading.
		            FileStream stream = new FileStream(filename,System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    int searchLength = bytesToSearch.Length;
                    // A BinaryReader allows us to *read* bytes from a file stream.
                    BinaryReader reader = new BinaryReader(stream);
                    int count = 0;
                    Byte fileByte;
                    int searchbyteIndex = 0;

		            try 
		            {

			            while (ByteNumbers > 0 && count < ByteNumbers){


                            fileByte = reader.ReadByte();

                            // For each byte read from the file, we compare it against our
                            // byte stream from the input.
                            if (fileByte == bytesToSearch[searchbyteIndex])
                            {
                                // If a match is found we check the length of our search
                                // bytes.  If we are to index - 1 (our length) then we have
                                // an entire match, ok!
                                // Otherwise we keep match on the bytes until we find a
                                // mismatch, then we reset our search.
                                if (searchbyteIndex >= searchLength - 1)
                                {
                                    bFound = true;
                                    // count is the index of the last matching byte, so subtracting
                                    // length-1 gives the start offset. For a 4-byte pattern ending
                                    // at byte 10, the result is 7.
                                    count -= (searchLength - 1);

                                    break;
                                }
                                else
                                {
                                    searchbyteIndex++;
                                }
                            }
                            else
                            {
                                // Start over on a mismatch.
                                searchbyteIndex = 0;

                            }
                            
                            count ++;
                        }

			        }

			        catch (System.IO.EndOfStreamException ex )
			        {
				        Console.WriteLine(ex.ToString());
			        }
			        finally 
			        {
    					reader.Close();
	    				stream.Close();
		    		}                    

                    if (bFound)
                        return count;
                }
            return -1;
        }

        /// <summary>
        /// Overwrites in place from the match start. The file keeps its length as long as
        /// bytesToWrite ends before the end of the file.
        /// </summary>
        private bool binaryReplace(string filename,
                                      byte[] bytesToSearch, byte[] bytesToWrite,int ByteNumbers)
        {
            int count = binarySearch(filename, bytesToSearch, ByteNumbers);
            if (count < 0) return false;
            FileStream writeStream = new FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Write);

            BinaryWriter binWriter = new BinaryWriter(writeStream);
            binWriter.Seek(count, System.IO.SeekOrigin.Begin);
            binWriter.Write(bytesToWrite);

            binWriter.Close();
            writeStream.Close();
            

            return true;
        }

        private bool iPadFriendlyMp4(string mp4name)
        {
            byte[] textbyte = new byte[] { (byte)'t', (byte)'e', (byte)'x', (byte)'t' };
            byte[] sbtlbyte = new byte[] { (byte)'s', (byte)'b', (byte)'t', (byte)'l' };


            // The replacement has the same length as the search bytes, so no box sizes or offsets
            // shift. Only the first match in the first 4 MiB is changed.
            return binaryReplace(mp4name, textbyte, sbtlbyte, 4 * 1024 * 1024);
        }
#endregion
#region util

        public int ProcessSRT(string srcSrtName, string destSrtName,int fontSize)
        {
            // fontSize 0 or below adds no font tag.
            string sizeformat = fontSize > 0 ? string.Format("<font size={0}>", fontSize) : "";

            Encoding fileEncoding = GetEncoding(srcSrtName);

            StreamReader sr = new StreamReader(srcSrtName,fileEncoding);
            // The output is always UTF-8 whatever the input encoding, so later tools get one fixed
            // encoding.
            StreamWriter sw = new StreamWriter(destSrtName, false, System.Text.Encoding.UTF8);  

 
            List<srtSubItem> subItems = new List<srtSubItem>();
            srtSubItem sub = new srtSubItem();
            bool bHaveHeader;
            string pattern = @"([0-9][0-9]:[0-9][0-9]:[0-9][0-9],[0-9][0-9][0-9]) --> ([0-9][0-9]:[0-9][0-9]:[0-9][0-9],[0-9][0-9][0-9])";
            Regex r = new Regex(pattern,RegexOptions.IgnoreCase);

            bHaveHeader = false;
            while (sr.Peek() >= 0)
            {
                string line = sr.ReadLine();
                
                // Reading alternates between two states. While waiting for a timing line
                // everything else, including index numbers, is skipped. After a timing line, text
                // lines are collected.
                if (bHaveHeader == false)
                {
                    Match mc = r.Match(line);
                    if (mc.Success && mc.Groups.Count == 3)
                    {
                        string beginTimeStr = mc.Groups[1].Captures[0].ToString();
                        string endTimeStr = mc.Groups[2].Captures[0].ToString();

                        sub.beginTime = new subtitleTime(beginTimeStr);
                        sub.endTime = new subtitleTime(endTimeStr);
                        sub.sentence = "";

                        bHaveHeader = true;
                        subItems.Add(sub);
                    }
                }
                else
                {
                    int outint;
                    // A blank line or a bare number ends the current cue. The added item keeps its
                    // text because only the local reference is replaced.
                    if (line == "" || Int32.TryParse(line,out outint)) 
                    {
                        //empty subtitle or only index
                        sub = new srtSubItem();

                        bHaveHeader = false;
                        continue;
                    }

                    int lastindex = line.Length-1;
                    while (lastindex >= 0 && 
                        line[lastindex] == ' ')
                    {
                        lastindex--;
                    }

                    line = line.Substring(0, lastindex + 1);


                    //only enlong sub
                    do
                    {
                        // Long lines are cut into chunks of maxSubLength characters, each on its
                        // own line. For example, with 45 characters and a limit of 20 the chunks
                        // are 20, 20 and 5. A limit of 0 or below turns splitting off.
                        int length = (option.maxSubLength > 0 && line.Length > option.maxSubLength) 
                            ? option.maxSubLength : line.Length;
                        sub.sentence = sub.sentence + line.Substring(0,length) + System.Environment.NewLine;
                        
                        line = line.Substring(length);
                    }while(line.Length > 0);
                }
            }

            // Cues are sorted by start time and renumbered from 1, so out-of-order or gapped
            // source numbering is normalised.
            subItems.Sort(srtSubItem.CompareTime);

            int index = 1;
            srtSubItem lastsub = new srtSubItem();
            foreach (srtSubItem item in subItems)
            {
                // WriteLine(NewLine) writes two line breaks, one of them ending the previous cue's
                // text.
                if (index > 1)
                    sw.WriteLine(System.Environment.NewLine);
                sw.WriteLine(index);
                sw.WriteLine(item.beginTime.ToString() + " --> " + item.endTime.ToString());
                sw.Write(sizeformat);
                sw.Write(item.sentence);

                index++;
                lastsub = item;
            }

            sr.Close();
            sw.Close();

            return 1;
        }

        public int sub2ttxt(string subName, string ttxtName)
        {
            string commandAndParam = String.Format("-ttxt \"{0}\" -out \"{1}\"", subName,ttxtName);
            runcommand.RunCommand(mp4box_Fullpath, commandAndParam);
            return 1;
        }

        /// <summary>
        /// original function is no use,it is conveted from dos to im Text mode,the converted file
        /// will split one ass sub to several srt line unit.
        /// so here just interpret part line in the ass
        /// </summary>
        /// <param name="assName"></param>
        /// <param name="srtName"></param>
        /// <returns></returns>
        private bool ass2srt(string assName, string srtName)
        {
            StreamReader sr = new StreamReader(assName, System.Text.Encoding.Default);
            StreamWriter sw = new StreamWriter(srtName, false, System.Text.Encoding.UTF8); 

            bool haveSubtitle;
            int lineIndex = 1;
            //Format: Marked, Start, End, Style, Name, MarginL, MarginR, MarginV, Effect, Text
            string timePattern = @"(\d{1}:\d{2}:\d{2}.\d{2}),(\d{1}:\d{2}:\d{2}.\d{2})";
            string columnPattern = @",";
            string tagPattern = @"{.*?}";
            string changlinePattern = @"\\n";
            string changehaPattern = @"\\h";

            System.Text.RegularExpressions.Regex r1 = new Regex(timePattern,RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.Regex r2 = new Regex(columnPattern, RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.Regex r3 = new Regex(tagPattern, RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.Regex r4 = new Regex(changlinePattern, RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.Regex r5 = new Regex(changehaPattern, RegexOptions.IgnoreCase);

            string strBeginTime="";
            string strEndTime="";
            string strText = "";
            while (sr.Peek() >= 0)
            {
                haveSubtitle = false;
                string line = sr.ReadLine();
                

                if (line.StartsWith("Dialogue:", StringComparison.OrdinalIgnoreCase))
                {
                    haveSubtitle = true;
                    Match mc = r1.Match(line);
                    if (mc.Success && mc.Groups.Count == 3)
                    {
                        strBeginTime = mc.Groups[1].Captures[0].ToString();
                        strEndTime = mc.Groups[2].Captures[0].ToString();
                        strBeginTime = '0'+strBeginTime.Replace('.',',')+'0';
                        strEndTime = '0'+strEndTime.Replace('.',',')+'0';
                    }
                    else
                        haveSubtitle = false;

                    MatchCollection mc2 = r2.Matches(line);
                    // Exactly nine commas are needed. The text starts after the ninth comma, so
                    // any comma inside the dialogue text is counted too.
                    if (mc2.Count == 9)
                    {
                        int textindex = mc2[8].Groups[0].Captures[0].Index;
                        strText = line.Substring(textindex + 1);
                        // Override tags in braces are stripped. \n or \N (case is ignored) becomes
                        // a real line break, and \h becomes a space.
                        strText = r3.Replace(strText, "");
                        strText = r4.Replace(strText, System.Environment.NewLine);
                        strText = r5.Replace(strText, " ");

                        // Dialogue lines that are empty once tags are removed are dropped, so no
                        // blank cues are written.
                        if (strText == "")
                            haveSubtitle = false;
                    }
                    else
                        haveSubtitle = false;
                }
                if (haveSubtitle)
                {
                    if (lineIndex > 1)
                        sw.WriteLine(System.Environment.NewLine);
                    sw.WriteLine(lineIndex);
                    sw.WriteLine(strBeginTime + " --> " + strEndTime);
                    sw.WriteLine(strText);
                    lineIndex++;
                }
                   
            }

            sr.Close();
            sw.Close();

            return true;
        }
#endregion

#region mp4 specific,soft subtitle 
        public int MergeSubToMp4(string mp4Name, string videoID, string audioID,  string fps, string subName, string mp4NameOut)
        {
            if(subName == "") return 0;

            // Arguments {5} and {6} select the video and audio track ids inside the source MP4, so
            // only those two tracks are copied next to the new subtitle.
            string param = "-add \"{0}#{5}:fps={1}\" -add \"{0}#{6}\" -add \"{2}:Lang={3}\" -new \"{4}\"";

            string commandAndParam = String.Format(param,mp4Name,fps,subName,subtitleDict[SubtitleLanguage],mp4NameOut,videoID,audioID);

            runcommand.RunCommand(mp4box_Fullpath,commandAndParam);

            return 1;
        }
#endregion
   
        /// <summary>
        /// Change H264 video stream profile level to 3.1, this function is for iPad.
        /// this fix ipad can't recognize x264 profile level higher than 3.1
        /// </summary>
        /// <param name="h264File"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        private bool hackProfileLevel(string h264File, string level)
        {
            byte[] patternHigh   = new byte[] { 0x00, 0x00, 0x00, 0x01, 0x67, 0x64, 0x00};
            byte[] patternMedium = new byte[] { 0x00, 0x00, 0x00, 0x01, 0x67, 0x4d, 0x40};
            byte[] patternBase   = new byte[] { 0x00, 0x00, 0x00, 0x01, 0x67, 0x42, 0xe0};

            byte[][] patterns = new byte[][]{patternHigh, patternMedium, patternBase};
            // One byte longer than the pattern. The byte right after the matched pattern is
            // overwritten with the level value, for example Byte.Parse("31") = 31.
            byte[] patternValue = new byte[patternHigh.Length + 1];

            foreach (byte[] pattern in patterns)
            {
                pattern.CopyTo(patternValue, 0);
                patternValue[pattern.Length] = Byte.Parse(level);
  
                // Patterns are tried in order and the first one found in the first 4 MiB is
                // patched. Only one occurrence is changed.
                if (binaryReplace(h264File, pattern, patternValue, 4*1024*1024)) return true;
            }
            return false;
        }

        public bool checkNewVersion(string WebURL, out Version curVer, out Version Ver)
        {

            System.Net.WebClient wc = new System.Net.WebClient();
            bool success = false;
            Ver = new Version();

            try
            {
                System.IO.Stream s = wc.OpenRead(WebURL);

                System.IO.StreamReader sr = new System.IO.StreamReader(s);

                while (sr.Peek() >= 0)
                {
                    string line = sr.ReadLine();
                    // Each version part is a single digit, and the dots match any character. The
                    // first matching line on the page is used.
                    Match mc = Regex.Match(line, @"mkvavi2mp4 (\d).(\d).(\d)", RegexOptions.IgnoreCase);

                    if (mc.Success && mc.Groups.Count == 4)
                    {
                        int major = int.Parse(mc.Groups[1].Captures[0].ToString());
                        int minor = int.Parse(mc.Groups[2].Captures[0].ToString());
                        int build = int.Parse(mc.Groups[3].Captures[0].ToString());

                        Ver = new Version(major, minor, build, 0);

                        success = true;
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                PrintMessage(ex.ToString(), true);
                success = false;
            }

            curVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // On failure Ver stays 0.0, which is never greater than the current version, so no
            // new-version message appears.
            if (Ver > curVer)
            {
                PrintMessage("$$$$$$ New Version:" + Ver.ToString() + " Detected",true);
            }

            return success;
        }
        #region medaiInfo util

        /// <summary>
        /// extract mediainfo to get video/audio/subtitle info
        /// </summary>
        /// <param name="info"></param>
        /// <param name="mediaName"></param>
        public void getMediaInfo(MovieInfo info, string mediaName)
        {
            info.mediaName = mediaName;

            getAllMediaInfo(mediaName, out info.allMediainfo);

            MI.Open(mediaName);
            MovieInfo.VideoInfo vi = new MovieInfo.VideoInfo();
            List<MovieInfo.AudioInfo> ail = new List<MovieInfo.AudioInfo>();
            List<MovieInfo.SubtitleInfo> sil = new List<MovieInfo.SubtitleInfo>();

            vi.videoID        = MI.Get(MediaInfoLib.StreamKind.Video, 0, "ID");
            vi.movieCodec     = MI.Get(MediaInfoLib.StreamKind.Video, 0, "CodecID").ToLower();
            vi.moviefps       = MI.Get(MediaInfoLib.StreamKind.Video, 0, "FrameRate");
            vi.movieExt       = getVideoExt(vi.movieCodec);
            vi.formatProfile = MI.Get(MediaInfoLib.StreamKind.Video, 0, "Format_Profile").ToLower();
            vi.videoProfile = 0.0f;
            int level = vi.formatProfile.IndexOf("@l");
            if (level >= 0)
            {
                vi.videoProfile = float.Parse(vi.formatProfile.Substring(level + 2));
            }

            MovieInfo.AudioInfo ai;
            // Probes the first ten stream slots and skips empty ones. Streams beyond ten are
            // ignored.
            for(int i=0;i<10;i++)
            {
                string str = MI.Get(MediaInfoLib.StreamKind.Audio, i, "ID");
                string str2 = MI.Get(MediaInfoLib.StreamKind.Audio, i, "CodecID");
                if (str == "" && str2 == "") continue;
                ai = new MovieInfo.AudioInfo();
                ai.audioID           = str;
                ail.Add(ai);
            }
            
            for (int i = 0; i < ail.Count; i++)
            {
                string srcAudioCodec = MI.Get(MediaInfoLib.StreamKind.Audio, i, "CodecID").ToLower();
                string srcAudioCodecHint = MI.Get(MediaInfoLib.StreamKind.Audio, i, "CodecID/Hint").ToLower();
				ail[i].srcAudioExt = getAudioExt(srcAudioCodec, srcAudioCodecHint);
                ail[i].audioSampleRate = MI.Get(MediaInfoLib.StreamKind.Audio, i, "SamplingRate");
                ail[i].srcAudioChannel = MI.Get(MediaInfoLib.StreamKind.Audio, i, "Channel(s)");
                ail[i].language = MI.Get(MediaInfoLib.StreamKind.Audio, i, "Language");
            }

            MovieInfo.SubtitleInfo si;
            for (int i = 0; i < 10; i++)
            {
                string str = MI.Get(MediaInfoLib.StreamKind.Text, i, "ID");
               
                if (str == "") continue;
                si = new MovieInfo.SubtitleInfo();
                si.embedSubID = str;
                si.subFullName = "";
                sil.Add(si);
            }

            for (int i = 0; i < sil.Count; i++)
            {
                sil[i].subExt = getSubtitleExt(MI.Get(MediaInfoLib.StreamKind.Text, i, "CodecID").ToLower(),
                                MI.Get(MediaInfoLib.StreamKind.Text, i, "Format").ToLower());
                sil[i].language = MI.Get(MediaInfoLib.StreamKind.Text, i, "Language").ToLower();
            }

            MI.Close();

            string movieNameBase = getPathAndName(mediaName);

            string type = "";
            string sName = "";

            // The inner break only stops the language loop. Later types in subTypes therefore
            // replace earlier finds, and of several external files the last match in srt, ssa, ass
            // order is kept.
            foreach(string _type in subTypes)
            {
                foreach (string _lang in subLangs)
                {
                    string fullName = movieNameBase + _lang + '.' + _type;

                    if (File.Exists(fullName))
                    {
                        type = _type;
                        sName = fullName;

                        break;
                    }
                }
            }

            if (type != "")
            {
                MovieInfo.SubtitleInfo defSi = new MovieInfo.SubtitleInfo();
                defSi.embedSubID = "";
                defSi.subExt = type;
                defSi.subFullName = sName;
                defSi.language = "";
                // An external subtitle is inserted first so that it becomes the default choice
                // ahead of embedded tracks.
                sil.Insert(0, defSi);
            }

            info.vi = vi;

            info.audioInfoList = ail;
            if(ail.Count>0)
                info.ai = info.audioInfoList[0];

            info.subInfoList = sil;
            if(sil.Count>0)
                info.si = info.subInfoList[0];
        }

        private void getAllMediaInfo(string mediaName, out string ToDisplay)
        {
            // An empty return means the loaded MediaInfo DLL does not accept this version string.
            ToDisplay = MI.Option("Info_Version", "0.7.0.0;MediaInfoDLL_Example_CS;0.7.0.0");
            if (ToDisplay.Length == 0)
            {
                ToDisplay = "MediaInfo.Dll: this version of the DLL is not compatible";
            }
            else
            {
                ToDisplay += "\r\n\r\n";
                MI.Open(mediaName);
                MI.Option("Complete", "1");

                string retVal = MI.Inform();
                ToDisplay += retVal;

                MI.Close();
            }
        }

        Dictionary<string, string> MediaTypeAudio = new Dictionary<string, string> 
        {{"1","pcm"},
        {"3","pcm"},
        {"40","aac"},
        {"50","mp2"},
        {"45","pcm"},
        {"55","mp3"},
        {"ff","aac"},
        {"0001","pcm"},
        {"0003","pcm"},
        {"2000","ac3"},
        {"2001","dts"},
        {"77a1","tta"},
        {"5756","wav"},
        {"f1ac","f1ac"}};
        Dictionary<string, string> MediaTypeSubtitle = new Dictionary<string,string>
        {{ "s_text/ascii", "srt" }
        , { "s_text/utf8", "srt" }
        , { "s_text/ssa", "ssa" }
        , { "s_text/ass", "ass" }
        , { "s_text", "srt" }
        , { "ssa", "ssa" }
        , { "ass", "ass" }
        , { "srt", "srt" }};

        #endregion
    }
}
