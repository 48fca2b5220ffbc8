/*
 * The recording engine: one instance that records PC sound or a microphone, plays recordings,
 * captures internet radio, fires the schedules and keeps the options file. It reports to the program
 * through one callback, from its own threads and never while holding one of its locks; lParam and
 * wParam carry what MainWindow decodes. Commands run one after another on a queue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using NamespaceManaged;

namespace CLILordaZa
{
    public delegate void ControllerCallback(CONTROLLER_CALLBACK cbcmd, IntPtr lParam, IntPtr wParam);

    public partial class CLordaZa
    {
        /// <summary>
        /// A single lock object guards creation, so concurrent first calls to GetInstance still
        /// build only one engine, and its constructor runs inside that lock.
        /// </summary>
        static readonly object oInst = new object();
        static CLordaZa inst;

        /// <summary>
        /// Replaced or cleared at any time by the program; Fire copies it to a local before calling
        /// so a clear between the test and the call cannot null it.
        /// </summary>
        ControllerCallback cb;
        /// <summary>
        /// Starts as an already completed task, so the first posted command runs at once and every
        /// later one chains after the previous.
        /// </summary>
        Task taskQueue = Task.FromResult(0);
        readonly object oQueue = new object();
        /// <summary>
        /// Guards dicOpt, listRec and listTimer, and is also held while SaveOption writes the file,
        /// so two saves never interleave on disk.
        /// </summary>
        readonly object oOpt = new object();
        readonly Dictionary<string, string> dicOpt = new Dictionary<string, string>();
        /// <summary>
        /// Both lists are swapped whole under oOpt rather than edited, and getters hand out array
        /// copies.
        /// </summary>
        List<string> listRec = new List<string>();
        List<sTimerinfo> listTimer = new List<sTimerinfo>();
        readonly string strDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Pelvonex", "LordaZa");
        string strOptPath { get { return Path.Combine(strDataFolder, "option.xml"); } }
        string strTempFolder { get { return Path.Combine(strDataFolder, "temp"); } }

        /// <summary>
        /// A codec's position here is used as its eMYENCODER value, and arrPresetEnum must list the
        /// preset enums in the same order.
        /// </summary>
        static readonly string[] arrCodec = { "wav", "mp3", "aac", "wma" };
        static readonly Type[] arrPresetEnum = { typeof(eWAVFormat), typeof(eMP3Format), typeof(eAACFormat), typeof(eWMAFormat) };
        /// <summary>
        /// Declared after arrPresetEnum because static initializers run in text order; the preset
        /// tables are built once, on first use of the type.
        /// </summary>
        static readonly sMYSAMPLEFORMAT[][] arrPreset = arrPresetEnum.Select(Presets).ToArray();

        public static CLordaZa GetInstance()
        {
            lock (oInst)
                return inst ?? (inst = new CLordaZa());
        }

        CLordaZa()
        {
            // Options are loaded before the counter is raised, so the stored count is read first;
            // the new count lives only in memory until SaveOption runs.
            LoadOption();
            SetOption("ExecuteCount", (GetExecuteCount() + 1).ToString());
            string strEp = GetOption("Endpoint");
            // Booleans are stored as bool.ToString text, so only the exact string "True" counts as
            // true.
            if (strEp != null)
                ep = new sEndpointInfo(strEp, GetOption("EndpointLoopback") == "True");
        }

        #region callback / command

        public void SetCallbackFunc_Command(ControllerCallback cb) { this.cb = cb; }
        public void UnSetCallbackFunc_Command() { cb = null; }

        void Fire(CONTROLLER_CALLBACK c, IntPtr l, IntPtr w)
        {
            ControllerCallback f = cb;
            try { if (f != null) f(c, l, w); }
            catch (Exception) { }   // a failing handler must not stop the engine's threads
        }

        void Fire(CONTROLLER_CALLBACK c, int l = 0, int w = 0) { Fire(c, (IntPtr)l, (IntPtr)w); }

        /// <summary>
        /// The pointer targets the parameter's own storage and is valid only while the handler
        /// runs, so a handler must copy the float before returning.
        /// </summary>
        unsafe void FireF(CONTROLLER_CALLBACK c, float f) { Fire(c, (IntPtr)(&f), IntPtr.Zero); }

        void Post(Action a)
        {
            // ContinueWith runs whatever the previous task's outcome, so a command that throws
            // leaves its exception in its own task and does not stop later commands.
            lock (oQueue)
                taskQueue = taskQueue.ContinueWith(t => a(), TaskScheduler.Default);
        }

        // the program hands over HGlobal strings and never frees them
        static string TakeString(IntPtr p)
        {
            string s = Marshal.PtrToStringUni(p);
            // The buffer is freed here, so the caller must not use or free the pointer after
            // sending the command.
            Marshal.FreeHGlobal(p);
            return s;
        }

        /// <summary>
        /// Same as SendCommand2 with the result dropped, so it cannot be used to read
        /// CMD_GET_SYSSOUNDOFF.
        /// </summary>
        public void SendCommand(CONTROLLER_COMMAND cmd, IntPtr lParam, IntPtr wParam) { SendCommand2(cmd, lParam, wParam); }

        /// <summary>
        /// Pointer arguments are read and freed before queuing, because the caller's memory may be
        /// gone when the action runs; queued commands return zero at once.
        /// </summary>
        public unsafe IntPtr SendCommand2(CONTROLLER_COMMAND cmd, IntPtr lParam, IntPtr wParam)
        {
            switch (cmd)
            {
                case CONTROLLER_COMMAND.CMD_REC: Post(() => RecStart(null)); break;
                case CONTROLLER_COMMAND.CMD_PAUSE: Post(() => RecPause(true)); break;
                case CONTROLLER_COMMAND.CMD_RECPAUSE: Post(() => RecPause(false)); break;
                case CONTROLLER_COMMAND.CMD_STOP: Post(RecStop); break;
                // The state test runs inside the queued action, so it sees the state left by
                // commands queued earlier, not the state at send time.
                case CONTROLLER_COMMAND.CMD_RECSTOP: Post(() => { if (nRecState == eREC_STATE.STATE_STOP) RecStart(null); else RecStop(); }); break;
                case CONTROLLER_COMMAND.CMD_SHIFT: Post(RecShift); break;
                case CONTROLLER_COMMAND.CMD_PLAY:
                    {
                        string strPath = TakeString(lParam);
                        // A null wParam means play from the start; otherwise it points to the
                        // start time as a float.
                        float fStart = (wParam == IntPtr.Zero) ? 0 : *(float*)wParam;
                        Post(() => Play(strPath, fStart));
                    }
                    break;
                case CONTROLLER_COMMAND.CMD_PLAYPAUSE: Post(PlayPause); break;
                case CONTROLLER_COMMAND.CMD_PLAYSTOP: Post(PlayStop); break;
                case CONTROLLER_COMMAND.CMD_PLAYSEEK:
                    {
                        // The float is copied now, since lParam is the caller's memory and may not
                        // outlive this call.
                        float fTime = *(float*)lParam;
                        Post(() => PlaySeek(fTime));
                    }
                    break;
                case CONTROLLER_COMMAND.CMD_RADIO_PLAY:
                    {
                        string strUrl = TakeString(lParam);
                        eRadioPlayState mode = (eRadioPlayState)(int)wParam;
                        // The save folder is read when the command arrives, but the timestamp in
                        // the name is taken when the queued action runs; an empty folder setting
                        // sends radio files to the temp folder.
                        string strFolder = GetSaveFolder();
                        Post(() => RadioStart(0, strUrl, mode, Path.Combine(strFolder.Length > 0 ? strFolder : strTempFolder, "Radio_" + DateTime.Now.ToString("yyyyMMdd_HHmmss")), null));
                    }
                    break;
                case CONTROLLER_COMMAND.CMD_RADIO_PAUSE: Post(() => RadioPause(0)); break;
                case CONTROLLER_COMMAND.CMD_RADIO_STOP: Post(() => RadioStop(0)); break;
                // The two sound-off commands run synchronously on the caller's thread instead of
                // through the queue.
                case CONTROLLER_COMMAND.CMD_GET_SYSSOUNDOFF: return (IntPtr)(SysSoundOff(null) ? 1 : 0);
                case CONTROLLER_COMMAND.CMD_SET_SYSSOUNDOFF: SysSoundOff((int)lParam != 0); break;
            }
            return IntPtr.Zero;
        }

        #endregion

        #region options

        public string GetOption(string key)
        {
            lock (oOpt)
                return dicOpt.TryGetValue(key, out string v) ? v : null;
        }

        public void SetOption(string key, string value)
        {
            lock (oOpt)
            {
                // A null value removes the key, so it is also dropped from the next saved file.
                if (value == null) dicOpt.Remove(key);
                else dicOpt[key] = value;
            }
        }

        /// <summary>
        /// Missing or unparsable values give the default; "abc" for PosX yields -1.
        /// </summary>
        long GetNum(string key, long nDefault) { return long.TryParse(GetOption(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out long n) ? n : nDefault; }
        void SetNum(string key, long n) { SetOption(key, n.ToString(CultureInfo.InvariantCulture)); }

        public int GetPosX() { return (int)GetNum("PosX", -1); }
        public int GetPosY() { return (int)GetNum("PosY", -1); }
        public void SetPosX(int x) { SetNum("PosX", x); }
        public void SetPosY(int y) { SetNum("PosY", y); }
        public void SetWidth(uint w) { SetNum("Width", w); }
        public void SetHeight(uint h) { SetNum("Height", h); }
        public uint GetWidth() { return (uint)GetNum("Width", 0); }
        public uint GetHeight() { return (uint)GetNum("Height", 0); }
        public void SetShowSub(bool b) { SetOption("ShowSub", b.ToString()); }
        public bool GetShowSub() { return GetOption("ShowSub") == "True"; }
        public void SetSubWidth(uint w) { SetNum("SubWidth", w); }
        public uint GetSubWidth() { return (uint)GetNum("SubWidth", 0); }
        public uint GetExecuteCount() { return (uint)GetNum("ExecuteCount", 0); }

        public string GetSaveFolder() { return GetOption("SaveFolder") ?? ""; }
        public void SetSaveFolder(string folder) { SetOption("SaveFolder", folder); }

        /// <summary>
        /// Falls back to the documents folder when the music folder path comes back empty.
        /// </summary>
        public void SetDefaultSaveFolderName(string programName)
        {
            string strMusic = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            SetSaveFolder(Path.Combine(strMusic.Length > 0 ? strMusic : Environment.GetFolderPath(Environment.SpecialFolder.Personal), programName));
        }

        public void SaveRecLists(string[] paths)
        {
            lock (oOpt)
                listRec = paths.Where(p => p != null).ToList();
            // Saving happens after the lock is released, because SaveOption takes oOpt itself.
            SaveOption();
        }

        public string[] LoadRecLists()
        {
            lock (oOpt)
                return listRec.ToArray();
        }

        public sTimerinfo[] GetSchedulerList()
        {
            lock (oOpt)
                return listTimer.ToArray();
        }

        public void SetSchedulerList(sTimerinfo[] list)
        {
            // A null array clears the schedule, and null entries are skipped.
            lock (oOpt)
                listTimer = (list ?? new sTimerinfo[0]).Where(t => t != null).ToList();
            SaveOption();
        }

        public void SaveOption()
        {
            // Options become o elements with k and v attributes, recordings become rec text
            // elements, and each timer becomes a timer element with one attribute per public field
            // except bIng.
            XElement x = new XElement("options");
            lock (oOpt)
            {
                foreach (KeyValuePair<string, string> kv in dicOpt)
                    x.Add(new XElement("o", new XAttribute("k", kv.Key), new XAttribute("v", kv.Value)));
                foreach (string s in listRec)
                    x.Add(new XElement("rec", s));
                foreach (sTimerinfo t in listTimer)
                    x.Add(new XElement("timer", typeof(sTimerinfo).GetFields().Where(f => f.Name != "bIng")
                        .Select(f => new XAttribute(f.Name, Convert.ToString(f.GetValue(t), CultureInfo.InvariantCulture) ?? ""))));
                try
                {
                    Directory.CreateDirectory(strDataFolder);
                    // Any failure creating the folder or writing the file is swallowed, so the
                    // options stay in memory only.
                    x.Save(strOptPath);
                }
                catch (Exception) { }
            }
        }

        void LoadOption()
        {
            try
            {
                // A missing or unreadable file leaves the defaults; a failure partway keeps
                // whatever was read before it.
                XElement x = XElement.Load(strOptPath);
                foreach (XElement e in x.Elements("o"))
                    dicOpt[(string)e.Attribute("k")] = (string)e.Attribute("v");
                listRec = x.Elements("rec").Select(e => e.Value).ToList();
                foreach (XElement e in x.Elements("timer"))
                {
                    sTimerinfo t = new sTimerinfo();
                    foreach (XAttribute a in e.Attributes())
                    {
                        // Attributes with no matching field are ignored; enum fields are read back
                        // by name because Convert.ToString wrote them as names.
                        FieldInfo f = typeof(sTimerinfo).GetField(a.Name.LocalName);
                        if (f != null)
                            f.SetValue(t, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, a.Value) : Convert.ChangeType(a.Value, f.FieldType, CultureInfo.InvariantCulture));
                    }
                    // Only the constructor calls this, so the list starts empty and is not
                    // duplicated.
                    listTimer.Add(t);
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region encoders

        // one preset per enum value, read from the member name: STEREO/MONO, nnBIT, nnKBPS, nnHZ
        static sMYSAMPLEFORMAT[] Presets(Type t)
        {
            // Distinct enum values are sorted ascending, and for each the first name ending in HZ
            // is used, so alias names such as the _DEFAULT member are skipped.
            return Enum.GetValues(t).Cast<int>().Distinct().OrderBy(n => n)
                .Select(n => Enum.GetNames(t).First(s => s.EndsWith("HZ") && (int)Enum.Parse(t, s) == n))
                .Select(s =>
                {
                    // Stereo and 16-bit unless the name says otherwise; a name such as
                    // X_128KBPS_44100HZ gives 2 channels, 16 bits, 128000 bit/s and 44100 Hz.
                    sMYSAMPLEFORMAT f = new sMYSAMPLEFORMAT { nChannels = s.Contains("_MONO") ? 1 : 2, nBitPerSample = 16 };
                    foreach (string p in s.Split('_'))
                    {
                        if (p.EndsWith("KBPS")) f.nBitPerSecond = int.Parse(p.Replace("KBPS", "")) * 1000;
                        else if (p.EndsWith("BIT")) f.nBitPerSample = int.Parse(p.Replace("BIT", ""));
                        else if (p.EndsWith("HZ")) f.nSamplesPerSec = int.Parse(p.Replace("HZ", ""));
                    }
                    if (f.nBitPerSecond == 0)
                        f.nBitPerSecond = f.nSamplesPerSec * f.nBitPerSample * f.nChannels;
                    return f;
                }).ToArray();
        }

        static int DefaultQuality(int enc)
        {
            Type t = arrPresetEnum[enc];
            // Builds the member name from the enum type name minus its first letter, in upper
            // case, plus _DEFAULT; GetFormatEx uses that member's value directly as the preset
            // index.
            return (int)Enum.Parse(t, t.Name.Substring(1).ToUpper() + "_DEFAULT");
        }

        // an unknown codec or index falls back to mp3
        static int Enc(int enc) { return (enc < 0 || enc >= arrCodec.Length) ? (int)eMYENCODER.ENCODER_MP3 : enc; }
        /// <summary>
        /// A codec string not in arrCodec gives -1, which Enc(int) turns into mp3.
        /// </summary>
        static int Enc(string codec) { return Enc(Array.IndexOf(arrCodec, codec)); }

        /// <summary>
        /// A copy, so callers cannot change the shared table.
        /// </summary>
        public string[] EnumEncoderCodec() { return (string[])arrCodec.Clone(); }
        public string GetEncoderCodec(int codecIndex) { return arrCodec[Enc(codecIndex)]; }
        /// <summary>
        /// The stored encoder goes through Enc, so an out-of-range stored number reads back as mp3.
        /// </summary>
        public eMYENCODER GetCurrentEncoder() { return (eMYENCODER)Enc((int)GetNum("Encoder", (int)eMYENCODER.ENCODER_MP3)); }
        public string GetCurrentEncoderString() { return arrCodec[(int)GetCurrentEncoder()]; }
        /// <summary>
        /// Each encoder keeps its own quality under "Quality" plus its index, so switching codecs
        /// restores that codec's last choice.
        /// </summary>
        public int GetEncoderQuality(int encoder) { return (int)GetNum("Quality" + encoder, DefaultQuality(Enc(encoder))); }
        public int GetEncoderQuality(string codec) { return GetEncoderQuality(Enc(codec)); }
        public void SetEncoderQuality(int encoder, int quality) { SetNum("Quality" + encoder, quality); }

        public void SetCurrentEncoder(string codec, int quality)
        {
            SetNum("Encoder", Enc(codec));
            // An unknown codec stores its quality under the mp3 key, since both calls map it to
            // mp3.
            SetEncoderQuality(Enc(codec), quality);
        }

        public sEncCodec[] GetCodecQualityArray(string codec)
        {
            int enc = Array.IndexOf(arrCodec, codec);
            // Unlike the other codec lookups, an unknown codec gives null here instead of mp3.
            if (enc < 0)
                return null;
            // nVal is the preset's position, the same index GetFormatEx accepts; a 128000 bit/s,
            // 44100 Hz preset reads "128kbps 44100Hz".
            return arrPreset[enc].Select((f, n) => new sEncCodec
            {
                nVal = n,
                str = (enc == (int)eMYENCODER.ENCODER_WAV) ? string.Format("{0}Hz {1}bit {2}", f.nSamplesPerSec, f.nBitPerSample, f.nChannels == 1 ? "mono" : "stereo")
                                                          : string.Format("{0}kbps {1}Hz", f.nBitPerSecond / 1000, f.nSamplesPerSec),
            }).ToArray();
        }

        public sMYSAMPLEFORMATEX GetFormatEx(string codec, int quality)
        {
            int enc = Enc(codec);
            sMYSAMPLEFORMAT[] arr = arrPreset[enc];
            // A quality outside the table, such as -1, selects the codec's default preset.
            sMYSAMPLEFORMAT f = arr[(quality < 0 || quality >= arr.Length) ? DefaultQuality(enc) : quality];
            return new sMYSAMPLEFORMATEX
            {
                enc = (eMYENCODER)enc,
                format = new sMYSAMPLEFORMAT { nChannels = f.nChannels, nSamplesPerSec = f.nSamplesPerSec, nBitPerSample = f.nBitPerSample, nBitPerSecond = f.nBitPerSecond },
            };
        }

        #endregion

        #region taskbar / triggers

        /// <summary>
        /// Methods map to vtable slots in declaration order, so the placeholders keep
        /// ThumbBarAddButtons at its native position.
        /// </summary>
        [ComImport, Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eee6f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface ITaskbarList3
        {
            void HrInit();
            // vtable slots AddTab .. SetTabActive, not called
            void Slot1(); void Slot2(); void Slot3(); void Slot4(); void Slot5(); void Slot6();
            void Slot7(); void Slot8(); void Slot9(); void Slot10(); void Slot11();
            void ThumbBarAddButtons(IntPtr hWnd, uint cButtons, [MarshalAs(UnmanagedType.LPArray)] THUMBBUTTON[] pButtons);
        }

        [ComImport, Guid("56FDF344-FD6D-11d0-958A-006097C9A090"), ClassInterface(ClassInterfaceType.None)]
        class TaskbarList { }

        /// <summary>
        /// Field order and the inline 260-character tip must match the native struct layout for the
        /// array to marshal correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct THUMBBUTTON
        {
            public int dwMask;
            public uint iId;
            public uint iBitmap;
            public IntPtr hIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szTip;
            public int dwFlags;
        }

        [DllImport("user32.dll")]
        static extern IntPtr CreateIcon(IntPtr hInstance, int nWidth, int nHeight, byte cPlanes, byte cBitsPixel, byte[] lpbANDbits, byte[] lpbXORbits);

        // Rec/stop, pause and shift buttons with a blank placeholder icon. A click reaches the window as
        // WM_COMMAND: LOWORD(wParam) = button id = WINDOWMESSAGE_USER code, HIWORD(wParam) = THBN_CLICKED.
        public void InitTaskbarView(IntPtr hWnd)
        {
            // Any COM or icon failure is swallowed, leaving the window without thumbnail buttons.
            try
            {
                ITaskbarList3 tb = (ITaskbarList3)new TaskbarList();
                // Initialization must come before any other call on the taskbar object.
                tb.HrInit();
                IntPtr hIcon = CreateIcon(IntPtr.Zero, 16, 16, 1, 1, new byte[32], Enumerable.Repeat((byte)0xFF, 32).ToArray());
                // Three consecutive ids starting at WM_TASKBAR_REC_STOP_TOGGLE, so the
                // WINDOWMESSAGE_USER values must stay consecutive in that order.
                THUMBBUTTON[] arr = Enumerable.Range((int)WINDOWMESSAGE_USER.WM_TASKBAR_REC_STOP_TOGGLE, 3)
                    .Select(n => new THUMBBUTTON { dwMask = 0x2 | 0x8, iId = (uint)n, hIcon = hIcon, szTip = "" }).ToArray();   // THB_ICON | THB_FLAGS
                tb.ThumbBarAddButtons(hWnd, (uint)arr.Length, arr);
            }
            catch (Exception) { }
        }

        public void SendTrigger_Execute(string version, int lang)
        {
            Statistics.TriggerLog.Send("execute", string.Format("version={0} lang={1}", version, lang));
        }

        public void SendTrigger_Usage(sTriggerInfo info)
        {
            // Fields are sent as space-separated key=value pairs, so a template or size string
            // containing spaces blends into the next pair.
            Statistics.TriggerLog.Send("usage", string.Format("recordings={0} playings={1} ghost={2} shift={3} vis={4} target={5} template={6} size={7}",
                info.nRecordings, info.nPlayings, info.nGhostUsings, info.nShiftUsings, info.vis, info.target, info.strFilenameTemplate, info.strWidth_Height));
        }

        #endregion
    }
}
