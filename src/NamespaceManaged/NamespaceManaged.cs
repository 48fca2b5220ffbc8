/*
 * Plain public data classes that carry recording settings, device, stream and licence details
 * between other parts of the program. Most constructors set every field to zero, false, an empty
 * string or a chosen enum member, so a new object can be read at once. sMYSAMPLEFORMATEX and Date
 * have no constructor and keep the language defaults, and sMediaInfo leaves its nested objects
 * null. Only sIcyInfo has a method beyond its constructor. All fields are public and mutable, so
 * every holder of a shared instance sees every change.
 */
using System;
using System.Security.Cryptography;

namespace NamespaceManaged
{
    #region structures

    public class sMYSAMPLEFORMAT
    {
        public int nChannels;
        public int nSamplesPerSec;
        public int nBitPerSample;
        public int nBitPerSecond;

        public sMYSAMPLEFORMAT()
        {
            nChannels = 0;
            nSamplesPerSec = 0;
            nBitPerSample = 0;
            nBitPerSecond = 0;
        }
    }

    /// <summary>
    /// With no constructor, format stays null until a caller assigns a sMYSAMPLEFORMAT, and enc
    /// holds the enum's zero value.
    /// </summary>
    public class sMYSAMPLEFORMATEX
    {
        public sMYSAMPLEFORMAT format;
        public eMYENCODER enc;
    }
 
    public class sEndpointInfo
    {
        public string sID;
        public string sName;
        public bool bLoopback;

        public sEndpointInfo(string sID, string sName, bool bLoopback) { this.sID = sID; this.sName = sName; this.bLoopback = bLoopback; }
        /// <summary>
        /// sName is left null here, while the parameterless constructor sets it to an empty string,
        /// so readers of sName may meet either value.
        /// </summary>
        public sEndpointInfo(string sID, bool bLoopback) { this.sID = sID; this.bLoopback = bLoopback; }
        public sEndpointInfo() { sID = ""; sName = ""; bLoopback = false; }
    }

    public class sTriggerInfo
    {
        public int nRecordings;
        public int nPlayings;
        public int nGhostUsings;
        public int nShiftUsings;
        public VIS_STYLE vis;
        public REC_TARGET target;
        public string strFilenameTemplate;
        public string strWidth_Height;

        /// <summary>
        /// vis and target are not assigned, so a new object holds each enum's zero value for them.
        /// </summary>
        public sTriggerInfo()
        {
            nRecordings = 0;   // no recording
            nPlayings = 0;  // no playing
            nGhostUsings = 0;  // no ghost use
            nShiftUsings = 0;   // no shift use

            // no auto file naming
            strFilenameTemplate = "";
            strWidth_Height = "";
        }
    };

    public class sRecInfo
    {
        public string strTitle;
        public eMYENCODER enc;
        public int nIndex;
        public bool bUseAutoFileNaming;
        public string strAutoFileNaming;
        public string strSaveFolder;
        public eRecCaller caller;            // caller 
        public eCommandWhenStop cmd;             // command when stop
        public int nTimerID;

        public sRecInfo()
        {
            // show save file dialog
            strTitle = "";

            // encoder info
            enc = eMYENCODER.ENCODER_MP3;

            nIndex = 0;

            // file info
            bUseAutoFileNaming = false;
            strAutoFileNaming = "";
            strSaveFolder = "";

            // recording info
            caller = eRecCaller.RC_USER;
            cmd = eCommandWhenStop.CWS_NOTHING;

            nTimerID = 0;
        }
    };

    public class sTimerinfo
    {
        public bool bOn;
        public bool bRepeat;
        public int nHour;
        public int nMinute;
        public int nSecond;
        public int nYear;
        public int nMonth;
        public int nDate;
        public int nYearEnd;
        public int nMonthEnd;
        public int nDateEnd;
        public int nID;
        /// <summary>
        /// Unsigned, so a duration can never be negative, and subtracting past zero wraps around to
        /// a very large value.
        /// </summary>
        public UInt32 dwDuration;
        public string strTargetUrl;
        public string strComment;
        public string strDetail;
        public eSchedulerTarget nTarget;        // PC or Device??
        /// <summary>
        /// The seven weekday flags all start false, so a new timer has no day of the week selected.
        /// </summary>
        public bool bMon;
        public bool bTue;
        public bool bWed;
        public bool bThu;
        public bool bFri;
        public bool bSat;
        public bool bSun;
        public int nBeforeCommand;  // 0 do nothing, 1 shut down system, 2 to sleep until the next scheduling,...

        // encoding option
        public int nCodecIndex;
        public int nQualityIndex;
        public string strFileNamingRule;
        public int nFileNamingIndex;

        // file option
        public bool bCreateFolder;
        public int nCommand;
        public bool bIng;
        public string strPath;

        // General Option
        public bool bAllowDelayStart;

        /// <summary>
        /// Every date and time part starts at 0, which is not a valid calendar month or day, so a
        /// default timer carries no usable start or end date until a caller sets one.
        /// </summary>
        public sTimerinfo()
        {
            bOn = false;
            bRepeat = false;
            nHour = 0;
            nMinute = 0;
            nSecond = 0;
            nYear = 0;
            nMonth = 0;
            nDate = 0;
            nYearEnd = 0;
            nMonthEnd = 0;
            nDateEnd = 0;
            nID = 0;
            dwDuration = 0;
            strTargetUrl = "";
            strComment = "";
            strDetail = "";
            nTarget = eSchedulerTarget.ST_PC;
            bMon = false;
            bTue = false;
            bWed = false;
            bThu = false;
            bFri = false;
            bSat = false;
            bSun = false;
            // Unlike every other numeric field in this constructor, this one starts at 1 rather
            // than 0.
            nBeforeCommand = 1;
            nCodecIndex = 0;
            nQualityIndex = 0;
            strFileNamingRule = "";
            nFileNamingIndex = 0;
            bCreateFolder = false;
            nCommand = 0;
            bIng = false;
            strPath = "";
            bAllowDelayStart = false;
        }
    };

    public class sIcyInfo
    {
        public string strNotice1;	// The server can send arbitrary strings in this field to indicate warnings or promotional notices.
        public string strNotice2;	// same with notice1
        public string strName;		// Name of the station.
        public string strGenre;		// Genre of stream that is currently streaming.
        public string strUrl;		// A URL provided by the server.
        public string strPub;		// Indicates whether the station is contained in the server's public directory 
        /// <summary>
        /// Kept as text like the other header values, so a caller needing a byte count must parse
        /// it, and the empty default is not a number.
        /// </summary>
        public string strMetaint;	// Indicates the interval, in bytes, between each metadata.
        public string strBr;		// Bitrate of the stream.

        public sIcyInfo() {
            // Sharing Reset makes a new object and a reset object hold exactly the same state.
            Reset();
        }

        /// <summary>
        /// Sets every header string back to empty, so one instance can be reused for the next
        /// stream without keeping old values.
        /// </summary>
        public void Reset() {
            strNotice1 = ""; strNotice2 = "";
            strName = ""; strGenre = ""; strUrl = ""; strPub = "";
            strMetaint = ""; strBr = "";
        }
    }
    public class sVideoInfo
    {
        public MediaSubType_Video vSubType;
        public float fFrameRate;
        public uint nAverageBitrate;
        public uint nWidth;
        public uint nHeight;

        public sVideoInfo()
        {
            vSubType = MediaSubType_Video.VideoFormat_Unknown;
            fFrameRate = 0;
            nAverageBitrate = 0;
            nWidth = 0;
            nHeight = 0;
        }
    }

    public class sAudioInfo
    {
        public MediaSubType_Audio aSubType;
        public uint nBitsPerSample;
        public uint nChannels;
        public uint nAverageBytesPerSec;
        public uint nSamplesPerSec;

        public sAudioInfo()
        {
            aSubType = MediaSubType_Audio.AudioFormat_Unknown;
            nBitsPerSample = 0;
            nChannels = 0;
            nAverageBytesPerSec = 0;
            nSamplesPerSec = 0;
        }
    }

    public class sMediaInfo
    {
        public float duration;    // seconds or 0 for live stream
        public uint nStreamIndex;
        public MediaType type;
        public string subtype;
        public sVideoInfo videoinfo;
        public sAudioInfo audioinfo;

        /// <summary>
        /// nStreamIndex starts at uint.MaxValue rather than 0, so a default object does not look
        /// like stream 0; subtype, videoinfo and audioinfo stay null until filled.
        /// </summary>
        public sMediaInfo()
        {
            duration = 0;
            nStreamIndex = uint.MaxValue;
            type = MediaType.MT_UNKNOWN;
        }
    }

    /// <summary>
    /// Fields start at zero; bMonth and bDay are bytes holding 0 to 255 and wYear holds 0 to 65535,
    /// and no calendar range check is made here.
    /// </summary>
    public class Date
    {
        public ushort wYear;
        public byte bMonth;
        public byte bDay;
        
    }


    public class SerialNumberData
    {
        public int nState;
        public string strUserName;
        public string strEMail;
        public Date dtExpire;
        public Date dtMaxBuild;
        public int bRunningTime;
        /// <summary>
        /// As a byte it can count at most 255, and this class does not tie it to the real length of
        /// strUserData.
        /// </summary>
        public byte nUserDataLength;
        public string strUserData;

        public SerialNumberData() {
            string h = "";
            strUserName = h; strEMail = h; strUserData = h;
            // Both Date objects are created here, so their fields can be set or read without a
            // null check, while nState, bRunningTime and nUserDataLength stay zero.
            dtExpire = new Date(); dtMaxBuild = new Date();
        }
    };
    #endregion
}
