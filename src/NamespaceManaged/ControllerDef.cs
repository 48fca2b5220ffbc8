/*
 * Defines the integer codes that the controller and its callers share: callback and command codes,
 * the recording source, visualisation styles, taskbar window messages and media subtypes. Each is
 * a plain enum whose values are set explicitly or by declaration order, so inserting or moving a
 * member renumbers every implicitly numbered member after it.
 */
using System;

namespace NamespaceManaged
{
    //////////////////////////////////////////////////////////////////////////////////
    //CONTROLLER NOTE
    public enum CONTROLLER_CALLBACK
    { 
        /// <summary>
        /// Callback codes run from 0 to 14 with no gaps, so a new code would take 15.
        /// </summary>
        CBCMD_VOLPEAK = 0,
        CBCMD_STATECHANGED = 1,
        CBCMD_RECTIME = 2,
        CBCMD_DATAFILL=3,
        CBCMD_PLAYTIME=4,
        CBCMD_PLAYSTATECHANGED=5,
        CMCMD_PLAYERRNOTIFY=6,
        CBCMD_RADIOSTATECHANGED=7,
        CBCMD_RADIOERROR=8,
        CBCMD_RADIOICYNOTIFY=9,
        CBCMD_RADIOMETA=10,
        CBCMD_RADIOBUFFERING = 11,
        CBCMD_SCHEDULERALARM = 12,
        CBCMD_SHUTDOWN = 13,
        CBCMD_FAILENDPOINT = 14,
    };
    //////////////////////////////////////////////////////////////////////////////////
    //CONTROLLER COMMAND
    public enum CONTROLLER_COMMAND
    { 
        /// <summary>
        /// Commands run from 0 to 25 with no gaps. Recording, playback and radio controls come
        /// first, and the getter and setter queries follow them.
        /// </summary>
        CMD_REC = 0,
        CMD_PAUSE = 1,
        CMD_RECPAUSE = 2,
        CMD_STOP = 3,
        CMD_RECSTOP = 4,
        CMD_SHIFT = 5,
        CMD_PLAY = 6,
        CMD_PLAYPAUSE = 7,
        CMD_PLAYSTOP = 8,
        CMD_PLAYSEEK = 9,
        CMD_RADIO_PLAY = 10,
        CMD_RADIO_PAUSE = 11,
        CMD_RADIO_STOP = 12,
        CMD_GET_SYSSOUNDOFF = 13,
        CMD_SET_SYSSOUNDOFF = 14,
        CMD_SET_ENDPOINT = 15,
        CMD_GET_ENDPOINTLIST = 16,
        CMD_GET_ENDPOINTINFO = 17,
        CMD_GET_LASTFILEPATH = 18,
        CMD_GET_PLAYTIME = 19,
        CMD_GET_CURRENTCODEC=20,
        CMD_GET_CURRENTENCODER=21,
        CMD_GET_CURRENTENCODERSTRING=22,
        CMD_GET_ENCODERQUALITY=23,
        CMD_SET_CURRENTENCODER=24,
        CMD_SAVEOPTION=25,
    };
    //////////////////////////////////////////////////////////////////////////////////
    //REC TARGET
    public enum REC_TARGET{RT_PCSOUND=0,RT_MIC};
    //////////////////////////////////////////////////////////////////////////////////
    //AUDIO STYLE TYPE
    //Index 범위 : VS_END 은 Index의 범위를 정하기 위해 VS_NONE 와 동일 하게 설정.
    public enum VIS_STYLE
    { 
        /// <summary>
        /// Members are listed out of numeric order, and several are aliases: VS_WAVEFORM equals
        /// VS_BEGIN (0), VS_DEFAULT equals VS_NEW2 (1) and VS_NONE equals VS_END (4). A range from
        /// VS_BEGIN to VS_END therefore covers only 0 to 3, which are waveform, VS_NEW2, VS_NEW4
        /// and block. VS_MULTIWAVEFORM, VS_NEW and VS_NEW3 hold 5, 6 and 7, above that range.
        /// Because aliased names share one value, a switch cannot list both names of a pair as
        /// separate cases.
        /// </summary>
        VS_BEGIN = 0, 
        VS_WAVEFORM = VS_BEGIN,
        VS_NEW2=1,
        VS_DEFAULT = VS_NEW2,
        VS_NEW=6,
        VS_MULTIWAVEFORM=5,
        VS_END=4,
        VS_NONE=VS_END,
        VS_BLOCK=3,
        VS_NEW4=2,
        VS_NEW3=7,
    };
    //////////////////////////////////////////////////////////////////////////////////
    //WINDOW EVENT / MESSAGE
    public enum WINDOWMESSAGE_USER
    { 
        /// <summary>
        /// 0x0400 is the Win32 WM_USER base, so these three messages take the values 0x401, 0x402
        /// and 0x403 in order.
        /// </summary>
        WM_TASKBAR_REC_STOP_TOGGLE=(0x0400+1),
        WM_TASKBAR_REC_PAUSE_TOGGLE,
        WM_TASKBAR_SHIFT,
    };

    //N-AUDIO : MediaDefine.h
    public enum MediaSubType_Audio
    {
        /// <summary>
        /// Implicit numbering gives AudioFormat_Unknown 0, Base 1 and PCM 2, and continues in order
        /// up to ADTS at 15.
        /// </summary>
        AudioFormat_Unknown = 0, AudioFormat_Base,
        AudioFormat_PCM, AudioFormat_Float, AudioFormat_DTS, AudioFormat_Dolby_AC3_SPDIF, AudioFormat_DRM, AudioFormat_WMAudioV8, AudioFormat_WMAudioV9, AudioFormat_WMAudio_Lossless, AudioFormat_WMASPDIF, 
		AudioFormat_MSP1, AudioFormat_MP3, AudioFormat_MPEG, AudioFormat_AAC, AudioFormat_ADTS,
    };
    public enum MediaSubType_Video
    {
        VideoFormat_Unknown = 0, VideoFormat_Base, 
		VideoFormat_RGB32, VideoFormat_ARGB32, VideoFormat_RGB24, VideoFormat_RGB555, VideoFormat_RGB565, VideoFormat_RGB8, 
        VideoFormat_AI44, VideoFormat_AYUV, VideoFormat_YUY2, VideoFormat_YVYU, VideoFormat_YVU9, VideoFormat_UYVY, VideoFormat_NV11, VideoFormat_NV12, VideoFormat_YV12, VideoFormat_I420, 
		VideoFormat_IYUV, VideoFormat_Y210, VideoFormat_Y216, VideoFormat_Y410, VideoFormat_Y416, VideoFormat_Y41P, VideoFormat_Y41T, VideoFormat_Y42T, VideoFormat_P210, 
		VideoFormat_P216, VideoFormat_P010, VideoFormat_P016, VideoFormat_v210, VideoFormat_v216, VideoFormat_v410, VideoFormat_MP43, VideoFormat_MP4S, VideoFormat_M4S2, 
		VideoFormat_MP4V, VideoFormat_WMV1, VideoFormat_WMV2, VideoFormat_WMV3, VideoFormat_WVC1, VideoFormat_MSS1, VideoFormat_MSS2, VideoFormat_MPG1, 
		VideoFormat_DVSL, VideoFormat_DVSD, VideoFormat_DVHD, VideoFormat_DV25, VideoFormat_DV50, VideoFormat_DVH1, VideoFormat_DVC, VideoFormat_H264, VideoFormat_MJPG, 
		VideoFormat_MPEG2
    };

    public enum MediaType
    {
        MT_UNKNOWN, MT_VIDEO, MT_AUDIO
    };
}
