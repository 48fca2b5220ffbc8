/*
 * A singleton WPF view model sits between the window and a recording engine. The constructor reads
 * saved options into backing fields and registers FormatRecordingPath as the engine's file-name
 * callback. Persisted properties write through Store to the engine's string option store, while
 * the live state properties only raise PropertyChanged. Scheduler edits copy the engine's list
 * under a lock, change the copy and write it back. Licence checks combine the saved serial, the
 * serial library's state flags and the serial data into one AppType2 result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using CLILordaZa;
using CoreAudioApi;
using Licensing;
using NamespaceManaged;

namespace WpfApplication
{
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        public enum RECSTATE { STATE_STOP = 0, STATE_BEGINREC = 1, STATE_REC = 2, STATE_PAUSE = 3, STATE_FINISHREC = 4, STATE_MUTE = 5 }
        public enum FORMATTYPE { TYPE_ORIGINAL, TYPE_CURRENTSTRING, TYPE_FULLPATH }
        public enum AppType2
        {
            AT_NOTREGISTERED, AT_FAIL_ACTIVATION, AT_FAIL_SERIALNUMBER, AT_UNKNOWN_USERDATA_EXPIRED, AT_UNKNOWN_USERDATA_SUCCESS,
            AT_ERR_ETC, AT_TRIAL_EXPIRED, AT_1YEAR_EXPIRED, AT_TRIAL, AT_1YEAR, AT_PERMANENT
        }
        public class encinfo { public eMYENCODER codec; public int nQualityIndex; }
        public struct channelInfo { public string strName; public string strUrl; }
        public struct programInfo
        {
            public channelInfo info_channel;
            public string strProgramTitle;
            public DateTime timeStart;
            public uint uDuration;
            public bool bMonday, bTuesday, bWednesday, bThursday, bFriday, bSaturday, bSunday;
        }
        /// <summary>
        /// Input to ParseLicense: sd may be null, and serialstate is a bit set of SerialStateFlags.
        /// </summary>
        public class xLicense { public SerialNumberData sd; public ActivationFlags activation; public SerialStateFlags serialstate; }

        /// <summary>
        /// Lazy's default thread-safe mode runs the private constructor at most once, on the first
        /// GetInstance call.
        /// </summary>
        static readonly Lazy<MainWindowViewModel> instance = new Lazy<MainWindowViewModel>(() => new MainWindowViewModel());
        public static MainWindowViewModel GetInstance() { return instance.Value; }

        public event PropertyChangedEventHandler PropertyChanged;

        readonly CLordaZa gomrec;
        readonly object lockScheduler = new object();

        /// <summary>
        /// The constructor sets backing fields directly, so loading raises no PropertyChanged and
        /// writes nothing back to the option store.
        /// </summary>
        private MainWindowViewModel()
        {
            gomrec = CLordaZa.GetInstance();
            // Enums are read as int and cast, which matches Store writing enum values as Int32
            // text.
            _enumRecTarget = (REC_TARGET)Load(nameof(enumRecTarget), 0);
            _strTargetPCSound = Load(nameof(strTargetPCSound), "");
            _strTargetMic = Load(nameof(strTargetMic), "");
            string strRules = gomrec.GetOption(nameof(arrStrFilenaming));
            // A missing or empty option gives an empty array, so UpdateRecInfo can index it
            // without a null check.
            _arrStrFilenaming = string.IsNullOrEmpty(strRules) ? new string[0] : strRules.Split('|');
            _nFilenamingIndex = Load(nameof(nFilenamingIndex), 0);
            _nLastNumbering = Load(nameof(nLastNumbering), 0);
            _bAutoFileName = Load(nameof(bAutoFileName), false);
            _vis_style = (VIS_STYLE)Load(nameof(vis_style), (int)VIS_STYLE.VS_DEFAULT);
            _bMuteSysSound = Load(nameof(bMuteSysSound), false);
            _bAlwaysOnTop = Load(nameof(bAlwaysOnTop), false);
            _str_codec_quality = CodecQualityCaption();
            // These two steps come last because FormatRecordingPath and UpdateRecInfo read the
            // naming fields loaded above.
            gomrec.SetFileNameFormatter(FormatRecordingPath);
            UpdateRecInfo();
        }

        #region properties

        T Load<T>(string strKey, T def)
        {
            // Text is parsed with the invariant culture to match Store; a missing key or text that
            // does not convert (for example "abc" for an int) gives def.
            try { string s = gomrec.GetOption(strKey); return s == null ? def : (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture); }
            catch (Exception) { return def; }
        }

        void OnChanged([CallerMemberName] string strName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strName));
        }

        void Set<T>(ref T field, T value, [CallerMemberName] string strName = null)
        {
            field = value;
            OnChanged(strName);
        }

        // kept in the engine's option store under the property's name
        void Store<T>(ref T field, T value, [CallerMemberName] string strName = null)
        {
            // Enums are written as their integer so Load can read them back through
            // Convert.ChangeType to int.
            object o = value is Enum ? Convert.ToInt32(value) : (object)value;
            gomrec.SetOption(strName, Convert.ToString(o, CultureInfo.InvariantCulture));
            Set(ref field, value, strName);
        }

        RECSTATE _rec_state;
        public RECSTATE rec_state { get { return _rec_state; } set { Set(ref _rec_state, value); } }
        float _f_rectime;
        public float f_rectime { get { return _f_rectime; } set { Set(ref _f_rectime, value); } }
        float _fVolPeak;
        public float fVolPeak { get { return _fVolPeak; } set { Set(ref _fVolPeak, value); } }
        string _str_volpeak = "";
        public string str_volpeak { get { return _str_volpeak; } set { Set(ref _str_volpeak, value); } }
        eBASSPLAYERSTATE _playerstate;
        public eBASSPLAYERSTATE playerstate { get { return _playerstate; } set { Set(ref _playerstate, value); } }
        eRadioState _nMainRadioState;
        public eRadioState nMainRadioState { get { return _nMainRadioState; } set { Set(ref _nMainRadioState, value); } }
        bool _bConnected;
        public bool bConnected { get { return _bConnected; } set { Set(ref _bConnected, value); } }
        string _str_codec_quality;
        public string str_codec_quality { get { return _str_codec_quality; } set { Set(ref _str_codec_quality, value); } }
        string[] _arrStrDefaultFilenaming;
        public string[] arrStrDefaultFilenaming { get { return _arrStrDefaultFilenaming; } set { Set(ref _arrStrDefaultFilenaming, value); } }
        bool _bUpdateFlag;
        public bool bUpdateFlag { get { return _bUpdateFlag; } set { Set(ref _bUpdateFlag, value); } }
        programInfo _radioInfo;
        public programInfo radioInfo { get { return _radioInfo; } set { Set(ref _radioInfo, value); } }
        public SerialNumberData _sd;

        REC_TARGET _enumRecTarget;
        public REC_TARGET enumRecTarget { get { return _enumRecTarget; } set { Store(ref _enumRecTarget, value); } }
        string _strTargetPCSound;
        /// <summary>
        /// A null value loaded from the options reads as an empty string.
        /// </summary>
        public string strTargetPCSound { get { return _strTargetPCSound ?? ""; } set { Store(ref _strTargetPCSound, value); } }
        string _strTargetMic;
        public string strTargetMic { get { return _strTargetMic ?? ""; } set { Store(ref _strTargetMic, value); } }
        int _nLastNumbering;
        public int nLastNumbering { get { return _nLastNumbering; } set { Store(ref _nLastNumbering, value); } }
        VIS_STYLE _vis_style;
        public VIS_STYLE vis_style { get { return _vis_style; } set { Store(ref _vis_style, value); } }
        bool _bMuteSysSound;
        public bool bMuteSysSound { get { return _bMuteSysSound; } set { Store(ref _bMuteSysSound, value); } }
        bool _bAlwaysOnTop;
        public bool bAlwaysOnTop { get { return _bAlwaysOnTop; } set { Store(ref _bAlwaysOnTop, value); } }
        int _nFilenamingIndex;
        /// <summary>
        /// Changing the selected template must reach the engine before the next recording, so the
        /// setter re-sends the rec info.
        /// </summary>
        public int nFilenamingIndex { get { return _nFilenamingIndex; } set { Store(ref _nFilenamingIndex, value); UpdateRecInfo(); } }
        bool _bAutoFileName;
        public bool bAutoFileName { get { return _bAutoFileName; } set { Store(ref _bAutoFileName, value); UpdateRecInfo(); } }
        string[] _arrStrFilenaming;
        public string[] arrStrFilenaming
        {
            get { return _arrStrFilenaming; }
            set
            {
                // The templates are stored as one '|'-joined option, the form the constructor
                // splits; null is kept as an empty array.
                gomrec.SetOption(nameof(arrStrFilenaming), string.Join("|", value ?? new string[0]));
                Set(ref _arrStrFilenaming, value ?? new string[0]);
                UpdateRecInfo();
            }
        }

        public string strSaveFolder
        {
            get { return gomrec.GetSaveFolder() ?? ""; }
            set { gomrec.SetSaveFolder(value); OnChanged(); }
        }

        public encinfo enc
        {
            // Each read builds a new encinfo from the engine, so changing the returned object's
            // fields changes nothing until it is assigned back.
            get
            {
                eMYENCODER codec = gomrec.GetCurrentEncoder();
                return new encinfo { codec = codec, nQualityIndex = gomrec.GetEncoderQuality((int)codec) };
            }
            set
            {
                // The codec number is mapped through the engine before use; the caption is then
                // rebuilt so str_codec_quality follows the new encoder.
                gomrec.SetCurrentEncoder(gomrec.GetEncoderCodec((int)value.codec), value.nQualityIndex);
                OnChanged();
                str_codec_quality = CodecQualityCaption();
            }
        }

        public sTimerinfo[] arr_schedulerElement { get { return gomrec.GetSchedulerList(); } }
        public bool bShowSub { get { return gomrec.GetShowSub(); } }
        public Color clrVis { get { return Color.FromRgb(0x3C, 0xA8, 0xF0); } }
        public bool bForceVis { get { return false; } }
        public double fWidth_splitter { get { return 4d; } }
        public double fMinWidth_sub { get { return 220d; } }
        public string str_version { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        public eOSVER osver
        {
            get
            {
                Version v = Environment.OSVersion.Version;
                if (v.Major >= 10)
                    return eOSVER.OSVERSION_10OROVER;
                if (v.Major < 6 || (v.Major == 6 && v.Minor < 1))
                    return eOSVER.OSVERSION_UNDER7;
                return (v.Major == 6 && v.Minor <= 3) ? (eOSVER)v.Minor : eOSVER.OSVERSION_UNKNOWN;   // 6.1 = 7, 6.2 = 8, 6.3 = 8.1
            }
        }

        public MainWindow GetMainWindow()
        {
            return MainWindow.GetMainWindow();
        }

        string CodecQualityCaption()
        {
            // The caption is the codec string plus the label of the quality entry whose nVal
            // equals the current quality; with no matching entry, or no array, only the codec
            // string is returned.
            string strCodec = gomrec.GetCurrentEncoderString();
            int nQuality = gomrec.GetEncoderQuality(strCodec);
            sEncCodec q = (gomrec.GetCodecQualityArray(strCodec) ?? new sEncCodec[0]).FirstOrDefault(c => c.nVal == nQuality);
            return q == null ? strCodec : strCodec + ", " + q.str;
        }

        #endregion

        #region file naming

        // what the engine needs before CMD_REC: auto naming on or off and the selected template
        void UpdateRecInfo()
        {
            // An index outside the template array sends an empty template rather than throwing.
            string strRule = (_nFilenamingIndex >= 0 && _nFilenamingIndex < _arrStrFilenaming.Length) ? _arrStrFilenaming[_nFilenamingIndex] : null;
            gomrec.SetRecInfo(new sRecInfo { bUseAutoFileNaming = _bAutoFileName, strAutoFileNaming = strRule ?? "" });
        }

        // called by the engine for each auto-named file
        string FormatRecordingPath(string strTemplate)
        {
            // The path is built before the counter moves because %N expands to nLastNumbering + 1:
            // with a stored 4 the name gets "005" and then 5 is saved, so the next file gets
            // "006".
            string strPath = ConversionFileFormatString(strTemplate, FORMATTYPE.TYPE_FULLPATH);
            if (HasNumbering(ref strTemplate, false))
                nLastNumbering += 1;
            return strPath;
        }

        public static string CheckFilenameString(string text, Window owner)
        {
            if (text == null)
                return text;
            char[] arrInvalid = Path.GetInvalidFileNameChars();
            // Every character from Path.GetInvalidFileNameChars is dropped, path separators
            // included, so the result is a single name segment; owner is not used.
            return new string(text.Where(c => Array.IndexOf(arrInvalid, c) < 0).ToArray());
        }

        public bool HasNumbering(ref string fmt, bool b)
        {
            // Only the presence of %N counts; fmt is not changed and b is not read.
            return fmt != null && fmt.Contains("%N");
        }

        public void ResetLastNumbering()
        {
            nLastNumbering = 0;
        }

        public string ConversionFileFormatString(string fmt, FORMATTYPE type, bool bExpand = true)
        {
            return ConversionFileFormatStringAdvance(fmt, type, bExpand, null, null, null);
        }

        public string ConversionFileFormatStringAdvance(string fmt, FORMATTYPE type, bool bExpand, string strPostfix, string strCodec, string strComment)
        {
            // TYPE_ORIGINAL returns fmt untouched, TYPE_CURRENTSTRING returns the expanded and
            // cleaned name, and TYPE_FULLPATH adds folder, optional subfolder and extension.
            if (type == FORMATTYPE.TYPE_ORIGINAL)
                return fmt;

            string strName = CheckFilenameString(bExpand ? ExpandTokens(fmt ?? "", strComment) : (fmt ?? ""), null);
            if (type == FORMATTYPE.TYPE_CURRENTSTRING)
                return strName;

            string strFolder = strSaveFolder;
            if (!string.IsNullOrEmpty(strPostfix))
                strFolder = Path.Combine(strFolder, CheckFilenameString(strPostfix, null));
            // The extension is the codec string itself, for example ".mp3" when the codec string
            // is "mp3".
            string strExt = "." + (strCodec ?? gomrec.GetCurrentEncoderString());
            // The name is cut so folder, separator, name and extension total at most 240
            // characters: a 30-character folder with ".mp3" leaves 240 - 30 - 4 - 1 = 205.
            // Math.Max keeps at least one character when the folder alone is too long.
            int nMax = Math.Max(1, 240 - strFolder.Length - strExt.Length - 1);
            if (strName.Length > nMax)
                strName = strName.Substring(0, nMax);
            return Path.Combine(strFolder, strName + strExt);
        }

        // %Y %M %D %h %m %s = now, %N = next number, %RN %RD %RT = programme; any other %X stays
        string ExpandTokens(string fmt, string strComment)
        {
            // The time and the programme are read once, so every token in one template agrees even
            // if a second boundary passes during expansion.
            DateTime now = DateTime.Now;
            programInfo p = radioInfo;
            // Matching is case-sensitive (%M month, %m minute); the R[NDT] alternative comes
            // first, so "%RN" is read as one token rather than "%R" then N, and a bare "%R" does
            // not match.
            return Regex.Replace(fmt, "%(R[NDT]|[YMDhmsN])", m =>
            {
                switch (m.Groups[1].Value)
                {
                    case "Y": return now.ToString("yyyy");
                    case "M": return now.ToString("MM");
                    case "D": return now.ToString("dd");
                    case "h": return now.ToString("HH");
                    case "m": return now.ToString("mm");
                    case "s": return now.ToString("ss");
                    // The number is padded to three digits, with more digits kept once it passes
                    // 999; it does not advance here, since only FormatRecordingPath increments it.
                    case "N": return (nLastNumbering + 1).ToString("000");
                    case "RN": return p.info_channel.strName ?? "";
                    // An unset programme start falls back to today's date.
                    case "RD": return (p.timeStart == default(DateTime) ? now : p.timeStart).ToString("yyyyMMdd");
                    // Only %RT reaches here: the programme title, or the caller's comment when the
                    // title is empty.
                    default: return string.IsNullOrEmpty(p.strProgramTitle) ? (strComment ?? "") : p.strProgramTitle;
                }
            });
        }

        #endregion

        #region devices

        bool HasEndpoint(REC_TARGET target, string strID)
        {
            try
            {
                // PC sound looks among render endpoints and every other target among capture
                // endpoints, active devices only. A null strID matches any device, and any
                // enumeration error counts as not found.
                MMDeviceCollection devs = new MMDeviceEnumerator().EnumerateAudioEndPoints(
                    target == REC_TARGET.RT_PCSOUND ? EDataFlow.eRender : EDataFlow.eCapture, EDeviceState.DEVICE_STATE_ACTIVE);
                for (int i = 0; i < devs.Count; i++)
                {
                    if (strID == null || devs[i].ID == strID)
                        return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public bool FindDevice(REC_TARGET t)
        {
            return HasEndpoint(t, null);
        }

        public bool FindMic()
        {
            return HasEndpoint(REC_TARGET.RT_MIC, null);
        }

        public bool IsAvailableDevice(REC_TARGET t, string deviceId)
        {
            // A null or empty ID is never available, and "default" means any active endpoint of
            // that kind.
            return !string.IsNullOrEmpty(deviceId) && HasEndpoint(t, deviceId == "default" ? null : deviceId);
        }

        public bool CheckLame()
        {
            string[] arrNames = { "lame_enc.dll", "libmp3lame.dll", "lame.exe" };
            // The application folder is searched first, then each PATH entry, trimmed; a malformed
            // entry makes File.Exists throw, which counts as not found.
            IEnumerable<string> dirs = new[] { AppDomain.CurrentDomain.BaseDirectory }
                .Concat((Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator));
            return dirs.Any(d => arrNames.Any(n =>
            {
                try { return File.Exists(Path.Combine(d.Trim(), n)); }
                catch (Exception) { return false; }
            }));
        }

        #endregion

        #region scheduler

        public sTimerinfo GetSchedulerElement(int nID)
        {
            lock (lockScheduler)
            {
                // Null entries are skipped, and an ID that is not in the list returns null.
                return gomrec.GetSchedulerList().FirstOrDefault(t => t != null && t.nID == nID);
            }
        }

        // a repeating entry is re-armed: its start date becomes the next day with its weekday flag
        public void EditSchedulerElement(sTimerinfo info)
        {
            if (info == null)
                return;

            // The array is ordered Sunday first so (int)DayOfWeek indexes it directly.
            bool[] arrDays = { info.bSun, info.bMon, info.bTue, info.bWed, info.bThu, info.bFri, info.bSat };   // DayOfWeek order
            DateTime dtStart = (info.nYear > 0) ? new DateTime(info.nYear, info.nMonth, info.nDate) : DateTime.MinValue;
            // The search starts from the stored start date when it is in the future, otherwise
            // today; nYear of 0 means no stored date.
            DateTime dtFrom = (dtStart > DateTime.Today) ? dtStart : DateTime.Today;
            // Up to eight days are tried so the same weekday a week later is reached: on a Monday
            // at 10:00, a Monday-only 09:00 entry fails at i = 0 and matches at i = 7. With no
            // weekday flag the date stays as it is.
            for (int i = 0; i <= 7 && arrDays.Contains(true); i++)
            {
                DateTime dt = dtFrom.AddDays(i) + new TimeSpan(info.nHour, info.nMinute, info.nSecond);
                if (arrDays[(int)dt.DayOfWeek] && dt > DateTime.Now)
                {
                    info.nYear = dt.Year;
                    info.nMonth = dt.Month;
                    info.nDate = dt.Day;
                    info.bIng = false;
                    break;
                }
            }
            ChangeSchedulerList(list =>
            {
                // An entry with an unknown ID is appended rather than dropped.
                int n = list.FindIndex(t => t.nID == info.nID);
                if (n < 0)
                    list.Add(info);
                else
                    list[n] = info;
            });
        }

        public void AddSchedulerElement(sTimerinfo info)
        {
            ChangeSchedulerList(list =>
            {
                // The new ID is one above the largest existing ID, so an empty list gives 1;
                // removed IDs are not reused while a higher one remains.
                info.nID = list.Select(t => t.nID).DefaultIfEmpty(0).Max() + 1;
                list.Add(info);
            });
        }

        public void RemoveSchedulerElement(int nID)
        {
            ChangeSchedulerList(list => list.RemoveAll(t => t.nID == nID));
        }

        // the engine keeps the list, fires the alarms and writes it at once
        void ChangeSchedulerList(Action<List<sTimerinfo>> change)
        {
            // The read-modify-write runs under the lock so two edits cannot both copy the same
            // list and lose one change; the notification is raised after the lock is released.
            lock (lockScheduler)
            {
                List<sTimerinfo> list = gomrec.GetSchedulerList().ToList();
                change(list);
                gomrec.SetSchedulerList(list.ToArray());
            }
            OnChanged(nameof(arr_schedulerElement));
        }

        #endregion

        #region licence

        public ActivationFlags ActivateLicense(string code, ref string serial)
        {
            string strSerial;
            ActivationFlags flags = LicenseServer.Activate(code, out strSerial);
            // serial is overwritten only on LA_OK; on any other result the caller's value stays.
            if (flags == ActivationFlags.LA_OK)
                serial = strSerial;
            return flags;
        }

        public ActivationFlags DeactivateLicense(string serialKey)
        {
            return LicenseServer.Deactivate(serialKey);
        }

        public int RetrieveTrialCodeKey(ref string trialCode)
        {
            string strCode;
            int nResult = LicenseServer.RetrieveTrialCode(out strCode);
            // A result of 0 counts as success, and only then is trialCode replaced.
            if (nResult == 0)
                trialCode = strCode;
            return nResult;
        }

        public SerialStateFlags SetSerialNumber(string serial)
        {
            return SerialNumberLibrary.SetSerialNumber(serial);
        }

        public bool GetSerialNumberData(ref SerialNumberData sd)
        {
            // A null sd is replaced first so the library always has an object to fill, and the
            // caller receives it through ref.
            if (sd == null)
                sd = new SerialNumberData();
            return SerialNumberLibrary.GetSerialNumberData(sd);
        }

        public void SetSerialKey(string key) { gomrec.SetOption("SerialKey", key ?? ""); }
        public string GetSerialKey() { return gomrec.GetOption("SerialKey") ?? ""; }
        public void SetCodeKey(string key) { gomrec.SetOption("CodeKey", key ?? ""); }

        // the saved serial checked again; no serial saved leaves the state undetermined and sd null
        public xLicense GetLicense()
        {
            // Activation is always LA_OK here. With no saved serial the state stays UNDETERMINED
            // and sd stays null, which ParseLicense reports as not registered.
            xLicense l = new xLicense { activation = ActivationFlags.LA_OK, serialstate = SerialStateFlags.SERIAL_STATE_FALG_UNDETERMINED };
            string strSerial = GetSerialKey();
            if (strSerial.Length > 0)
            {
                l.serialstate = SetSerialNumber(strSerial);
                SerialNumberData sd = new SerialNumberData();
                if (GetSerialNumberData(ref sd))
                    _sd = l.sd = sd;
            }
            return l;
        }

        public bool IsLicenseValid(xLicense l)
        {
            AppType2 at = ParseLicense(l);
            // Expired, unknown-user-data and failure results all count as invalid.
            return at == AppType2.AT_TRIAL || at == AppType2.AT_1YEAR || at == AppType2.AT_PERMANENT;
        }

        public AppType2 CheckApplicationType2()
        {
            return ParseLicense(GetLicense());
        }

        // a trial serial carries a running-time limit; a serial without an expiry date is permanent
        public AppType2 ParseLicense(xLicense l)
        {
            if (l == null)
                return AppType2.AT_NOTREGISTERED;
            if (l.activation != ActivationFlags.LA_OK)
                return AppType2.AT_FAIL_ACTIVATION;
            SerialStateFlags s = l.serialstate;
            // This is the no-serial case built by GetLicense; UNDETERMINED together with data
            // present falls through to AT_ERR_ETC below.
            if (l.sd == null && s == SerialStateFlags.SERIAL_STATE_FALG_UNDETERMINED)
                return AppType2.AT_NOTREGISTERED;

            const SerialStateFlags flagsExpired = SerialStateFlags.SERIAL_STATE_FLAG_DATE_EXPIRED | SerialStateFlags.SERIAL_STATE_FLAG_RUNNING_TIME_OVER;
            if ((s & (SerialStateFlags.SERIAL_STATE_FLAG_LIB_FAIL | SerialStateFlags.SERIAL_STATE_FALG_UNDETERMINED)) != 0)
                return AppType2.AT_ERR_ETC;
            // Any flag other than the two expiry flags marks a bad serial, so expiry alone is the
            // only non-failing state.
            if ((s & ~flagsExpired) != 0)
                return AppType2.AT_FAIL_SERIALNUMBER;
            bool bExpired = (s & flagsExpired) != 0;
            if (l.sd == null)
                return bExpired ? AppType2.AT_UNKNOWN_USERDATA_EXPIRED : AppType2.AT_UNKNOWN_USERDATA_SUCCESS;

            // A trial is marked by a nonzero running-time field, and a dated licence by a nonzero
            // expiry year.
            bool bTrial = l.sd.bRunningTime != 0;
            Date d = l.sd.dtExpire;
            bool bDated = d != null && d.wYear != 0;
            if (!bTrial && !bDated)
                return bExpired ? AppType2.AT_ERR_ETC : AppType2.AT_PERMANENT;
            try
            {
                // An expiry date before today counts as expired even without the flag, and a date
                // that cannot form a DateTime gives AT_ERR_ETC. For example, a trial whose flags
                // are only RUNNING_TIME_OVER gives AT_TRIAL_EXPIRED.
                if (bDated)
                    bExpired |= new DateTime(d.wYear, d.bMonth, d.bDay) < DateTime.Today;
            }
            catch (ArgumentException)
            {
                return AppType2.AT_ERR_ETC;
            }
            if (bTrial)
                return bExpired ? AppType2.AT_TRIAL_EXPIRED : AppType2.AT_TRIAL;
            return bExpired ? AppType2.AT_1YEAR_EXPIRED : AppType2.AT_1YEAR;
        }

        static string Res(string strKey)
        {
            // A missing resource, a non-string resource or no running Application gives an empty
            // string.
            return Application.Current?.TryFindResource(strKey) as string ?? "";
        }

        // keys Message.activation_fail, Message.activation_invalid_code
        public string GetActivationMessageString(ActivationFlags flags)
        {
            // The first three characters of the flag name are dropped and the rest lowercased:
            // LA_OK becomes the key Message.activation_ok.
            return Res("Message.activation_" + flags.ToString().Substring(3).ToLower());
        }

        // one line per set flag: Message.serial_corrupted, Message.serial_invalid, ...
        public string GetLicensingMessageString(SerialStateFlags flags)
        {
            IEnumerable<string> lines = Enum.GetValues(typeof(SerialStateFlags)).Cast<SerialStateFlags>()
                .Where(f => f != 0 && (flags & f) == f)
                .Select(f => Res("Message.serial_" + f.ToString().Substring(18).ToLower()));
            return string.Join(Environment.NewLine, lines);
        }

        #endregion
    }
}
