/*
 * Internet radio and schedules. Each radio runs on its own thread under an id (0 = the main radio,
 * otherwise the schedule's nID): an HTTP request asking for ICY metadata, whose audio bytes go to a
 * file when recording and through an MP3 frame decoder to the speakers when playing. The main timer
 * starts and stops the switched-on schedules and reports them with CBCMD_SCHEDULERALARM.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using NamespaceManaged;
using NAudio.Wave;

namespace CLILordaZa
{
    public partial class CLordaZa
    {
        /// <summary>
        /// One radio connection; bStop and bPause are volatile because the command side sets them
        /// while the radio thread reads them.
        /// </summary>
        class Radio
        {
            public int nID;
            public volatile bool bStop, bPause;
            /// <summary>
            /// Kept so RadioStop can abort a request blocked in connecting or reading.
            /// </summary>
            public HttpWebRequest req;
            public Thread th;
            public WaveOutEvent wo;
            public BufferedWaveProvider bwp;
            public sIcyInfo icy = new sIcyInfo();
        }

        /// <summary>
        /// Locked on itself; maps an id to the radio now running under it.
        /// </summary>
        readonly Dictionary<int, Radio> dicRadio = new Dictionary<int, Radio>();
        /// <summary>
        /// Replaced by the main radio's info object on every start with id 0.
        /// </summary>
        sIcyInfo icyMain = new sIcyInfo();
        Timer tmMain;
        /// <summary>
        /// Keeps the same occurrence from starting again on later ticks inside its due window.
        /// </summary>
        readonly Dictionary<int, DateTime> dicFired = new Dictionary<int, DateTime>();              // nID -> occurrence started
        /// <summary>
        /// Stop time is occurrence start plus duration; both dictionaries are used under oOpt in
        /// OnMainTick.
        /// </summary>
        readonly Dictionary<int, Tuple<sTimerinfo, DateTime>> dicRun = new Dictionary<int, Tuple<sTimerinfo, DateTime>>();   // nID -> entry, stop time

        #region radio

        public sIcyInfo GetRadioIcyInfo() { return icyMain; }

        // strBase: the record file's path without extension; opened(path or null) is called once, after connecting
        void RadioStart(int nID, string strUrl, eRadioPlayState mode, string strBase, Action<string> opened)
        {
            // A radio already under this id is stopped first, waiting up to 5 s for its thread.
            RadioStop(nID);
            Radio r = new Radio { nID = nID };
            if (nID == 0)
                icyMain = r.icy;
            lock (dicRadio)
                dicRadio[nID] = r;
            // Background, so a stuck stream does not keep the process alive.
            r.th = new Thread(() => RadioRun(r, strUrl, mode, strBase, opened)) { IsBackground = true };
            r.th.Start();
        }

        void RadioStop(int nID)
        {
            Radio r;
            lock (dicRadio)
            {
                if (!dicRadio.TryGetValue(nID, out r))
                    return;
                // Removed before it is signalled, so its own cleanup cannot remove a newer radio
                // under the same id.
                dicRadio.Remove(nID);
            }
            r.bStop = true;
            try { if (r.req != null) r.req.Abort(); }
            catch (Exception) { }
            // Returns after 5 s even if the thread is still running.
            r.th.Join(5000);
        }

        void RadioPause(int nID)
        {
            Radio r;
            lock (dicRadio)
                dicRadio.TryGetValue(nID, out r);
            if (r == null)
                return;
            // Pause also stops writing to the file through the IcyStream callback; on resume the
            // buffer is cleared so playback jumps to live audio instead of the old backlog. In
            // record-only mode there is no player and only writing toggles.
            r.bPause = !r.bPause;
            if (r.bPause && r.wo != null) r.wo.Pause();
            else if (r.wo != null) { r.bwp.ClearBuffer(); r.wo.Play(); }
            Fire(CONTROLLER_CALLBACK.CBCMD_RADIOSTATECHANGED, nID, (int)(r.bPause ? eRadioState.RS_PAUSE : eRadioState.RS_PLAY));
        }

        void FireMeta(int nID, string strTitle)
        {
            // The title lives in unmanaged UTF-16 memory only for the duration of the Fire call.
            IntPtr p = Marshal.StringToHGlobalUni(strTitle);
            try { Fire(CONTROLLER_CALLBACK.CBCMD_RADIOMETA, (IntPtr)nID, p); }
            finally { Marshal.FreeHGlobal(p); }
        }

        void RadioRun(Radio r, string strUrl, eRadioPlayState mode, string strBase, Action<string> opened)
        {
            WebResponse resp = null;
            FileStream fs = null;
            IMp3FrameDecompressor dec = null;
            try
            {
                Fire(CONTROLLER_CALLBACK.CBCMD_RADIOBUFFERING, r.nID, 0);
                try
                {
                    r.req = (HttpWebRequest)WebRequest.Create(strUrl);
                    // Asks the server to interleave metadata blocks; the icy headers below
                    // describe the station and the block spacing.
                    r.req.Headers["Icy-MetaData"] = "1";
                    // 15 s for the response and for each read.
                    r.req.Timeout = r.req.ReadWriteTimeout = 15000;
                    resp = r.req.GetResponse();
                }
                catch (Exception)
                {
                    // Aborting on purpose throws here too, so the error is reported only when no
                    // stop was asked for.
                    if (!r.bStop)
                        Fire(CONTROLLER_CALLBACK.CBCMD_RADIOERROR, r.nID, (int)eRadioError.RE_STREAMMINGOPEN);
                    return;
                }
                WebHeaderCollection h = resp.Headers;
                r.icy.strName = h["icy-name"] ?? ""; r.icy.strGenre = h["icy-genre"] ?? ""; r.icy.strUrl = h["icy-url"] ?? "";
                r.icy.strNotice1 = h["icy-notice1"] ?? ""; r.icy.strNotice2 = h["icy-notice2"] ?? ""; r.icy.strPub = h["icy-pub"] ?? "";
                r.icy.strMetaint = h["icy-metaint"] ?? ""; r.icy.strBr = h["icy-br"] ?? "";
                Fire(CONTROLLER_CALLBACK.CBCMD_RADIOICYNOTIFY, r.nID);
                if (mode != eRadioPlayState.RPS_PLAYONLY)
                {
                    string strType = resp.ContentType ?? "";
                    // aac or mp4 in the content type gives .aac, ogg gives .ogg, anything else
                    // .mp3; audio/aacp becomes .aac.
                    string strPath = strBase + (strType.Contains("aac") || strType.Contains("mp4") ? ".aac" : strType.Contains("ogg") ? ".ogg" : ".mp3");
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(strPath));
                        fs = File.Create(strPath);
                    }
                    catch (Exception)
                    {
                        Fire(CONTROLLER_CALLBACK.CBCMD_RADIOERROR, r.nID, (int)eRadioError.RE_FILEOPEN);
                        return;
                    }
                    opened?.Invoke(strPath);
                    // Cleared so the finally block does not call it a second time with null.
                    opened = null;
                }
                Fire(CONTROLLER_CALLBACK.CBCMD_RADIOSTATECHANGED, r.nID, (int)eRadioState.RS_PLAY);
                // A missing or non-numeric metaint leaves 0, and IcyStream then passes every byte
                // as audio.
                int.TryParse(r.icy.strMetaint, out int nMetaint);
                // Raw stream bytes reach the file as read, before any decoding.
                IcyStream st = new IcyStream(resp.GetResponseStream(), nMetaint, s => FireMeta(r.nID, s), (b, o, c) => { if (fs != null && !r.bPause) fs.Write(b, o, c); });
                if (mode == eRadioPlayState.RPS_RECONLY)
                {
                    Fire(CONTROLLER_CALLBACK.CBCMD_RADIOBUFFERING, r.nID, 100);
                    byte[] buf = new byte[16384];
                    // Record-only just drains the stream; the file writing happens in the onAudio
                    // callback.
                    while (!r.bStop && st.Read(buf, 0, buf.Length) > 0) { }
                    return;
                }
                byte[] pcm = new byte[65536];
                Mp3Frame f;
                while (!r.bStop && (f = Mp3Frame.LoadFromStream(st)) != null)
                {
                    if (dec == null)
                    {
                        // The decoder format comes from the first frame's rate, channel mode,
                        // length and bit rate.
                        dec = new AcmMp3FrameDecompressor(new Mp3WaveFormat(f.SampleRate, f.ChannelMode == ChannelMode.Mono ? 1 : 2, f.FrameLength, f.BitRate));
                        // With overflow discarded, a paused player lets the buffer fill to 20 s
                        // and newer audio is dropped.
                        r.bwp = new BufferedWaveProvider(dec.OutputFormat) { BufferDuration = TimeSpan.FromSeconds(20), DiscardOnBufferOverflow = true };
                    }
                    r.bwp.AddSamples(pcm, 0, dec.DecompressFrame(f, pcm, 0));
                    if (r.wo == null)
                    {
                        // Percent is buffered milliseconds divided by 20, so 500 ms reports 25.
                        int nPercent = (int)Math.Min(100, r.bwp.BufferedDuration.TotalMilliseconds / 20);   // play after 2 s
                        Fire(CONTROLLER_CALLBACK.CBCMD_RADIOBUFFERING, r.nID, nPercent);
                        if (nPercent == 100)
                        {
                            r.wo = new WaveOutEvent();
                            r.wo.Init(r.bwp);
                            if (!r.bPause)   // paused while buffering: RadioPause starts it
                                r.wo.Play();
                            Fire(CONTROLLER_CALLBACK.CBCMD_RADIOICYNOTIFY, r.nID);   // the address again over the last "n%"
                        }
                    }
                }
            }
            catch (Exception)
            {
                if (!r.bStop)
                    Fire(CONTROLLER_CALLBACK.CBCMD_RADIOERROR, r.nID, (int)eRadioError.RE_STREAMMINGOPEN);
            }
            finally
            {
                // Cleanup runs on every exit, and the entry is removed only while it is still this
                // radio.
                if (r.wo != null) r.wo.Dispose();
                if (dec != null) dec.Dispose();
                if (fs != null) fs.Dispose();
                if (resp != null) resp.Dispose();
                lock (dicRadio)
                    if (dicRadio.TryGetValue(r.nID, out Radio x) && x == r)
                        dicRadio.Remove(r.nID);
                // Called with null when connecting or file creation failed, or in play-only mode,
                // where it was never called.
                opened?.Invoke(null);
                Fire(CONTROLLER_CALLBACK.CBCMD_RADIOSTATECHANGED, r.nID, (int)eRadioState.RS_STOP);
            }
        }

        // the audio bytes of an ICY stream: every nMetaint bytes a length byte and length*16 bytes of metadata are taken out
        class IcyStream : Stream
        {
            readonly Stream s;
            readonly int nMetaint;
            readonly Action<string> onTitle;
            readonly Action<byte[], int, int> onAudio;
            int nLeft;
            long nPos;

            public IcyStream(Stream s, int nMetaint, Action<string> onTitle, Action<byte[], int, int> onAudio)
            {
                this.s = s; this.nMetaint = nMetaint; this.onTitle = onTitle; this.onAudio = onAudio; nLeft = nMetaint;
            }

            // reads until count bytes or the end of the stream
            public override int Read(byte[] buffer, int offset, int count)
            {
                int nDone = 0;
                while (nDone < count)
                {
                    if (nMetaint > 0 && nLeft == 0)
                    {
                        // The length byte times 16 gives the block size, e.g. 2 means 32 bytes;
                        // end of stream (-1) and 0 both give an empty block.
                        byte[] m = new byte[Math.Max(0, s.ReadByte() * 16)];
                        for (int i = 0, n; i < m.Length; i += n)
                            if ((n = s.Read(m, i, m.Length - i)) <= 0)
                                return nDone;
                        // Only StreamTitle is taken: StreamTitle='A - B'; yields A - B.
                        Match x = Regex.Match(Encoding.UTF8.GetString(m), "StreamTitle='(.*?)';");
                        if (x.Success)
                            onTitle(x.Groups[1].Value);
                        nLeft = nMetaint;
                    }
                    // Never reads past the next block, e.g. metaint 8192 with nLeft 100 and count
                    // 4096 reads at most 100 bytes.
                    int nRead = s.Read(buffer, offset + nDone, nMetaint > 0 ? Math.Min(count - nDone, nLeft) : count - nDone);
                    if (nRead <= 0)
                        break;
                    onAudio(buffer, offset + nDone, nRead);
                    nDone += nRead;
                    nLeft -= nRead;
                }
                // Position counts audio bytes only.
                nPos += nDone;
                return nDone;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { return nPos; } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }

        #endregion

        #region scheduler

        public void BeginMainTimer()
        {
            // First tick after 1 s, then once a second.
            if (tmMain == null)
                tmMain = new Timer(OnMainTick, null, 1000, 1000);
        }

        // the occurrence of t that is due now, or null
        static DateTime? Occurrence(sTimerinfo t, DateTime now)
        {
            // A disabled entry is never due.
            if (!t.bOn)
                return null;
            try
            {
                bool[] arrDay = { t.bSun, t.bMon, t.bTue, t.bWed, t.bThu, t.bFri, t.bSat };
                TimeSpan ts = new TimeSpan(t.nHour, t.nMinute, t.nSecond);
                bool bWeekly = arrDay.Any(b => b);
                // Any day flag makes it weekly at today's date plus the time; otherwise it is a
                // one-time entry on its own date.
                DateTime dt = bWeekly ? now.Date + ts : new DateTime(t.nYear, t.nMonth, t.nDate) + ts;
                // Weekly entries are due only on flagged days and within the optional start and
                // end dates.
                if (bWeekly && (!arrDay[(int)now.DayOfWeek] || (t.nYear > 0 && now.Date < new DateTime(t.nYear, t.nMonth, t.nDate))
                    || (t.nYearEnd > 0 && now.Date > new DateTime(t.nYearEnd, t.nMonthEnd, t.nDateEnd))))
                    return null;
                double fLate = (now - dt).TotalSeconds;
                // Due from dt until 3 s later, or with delayed start allowed until max(duration,
                // 3) s. At 08:00:00 with a 3 s window, a tick at 08:00:02 starts it and one at
                // 08:00:04 does not.
                return (fLate >= 0 && fLate < (t.bAllowDelayStart ? Math.Max(t.dwDuration, 3) : 3)) ? dt : (DateTime?)null;
            }
            catch (ArgumentException) { return null; }   // date parts not set
        }

        void OnMainTick(object o)
        {
            DateTime now = DateTime.Now;
            // Schedules past their stop time end with type 2 first, then due entries start; the
            // actual work is posted off the timer thread.
            lock (oOpt)
            {
                foreach (Tuple<sTimerinfo, DateTime> r in dicRun.Values.Where(r => now >= r.Item2).ToList())
                {
                    dicRun.Remove(r.Item1.nID);
                    Post(() => SchStop(r.Item1, 2));
                }
                foreach (sTimerinfo t in listTimer)
                {
                    DateTime? dt = Occurrence(t, now);
                    // Skipped when already running or when this exact occurrence has already
                    // fired.
                    if (dt == null || dicRun.ContainsKey(t.nID) || (dicFired.TryGetValue(t.nID, out DateTime d) && d == dt.Value))
                        continue;
                    dicFired[t.nID] = dt.Value;
                    // one PC recording at a time: a running PC schedule is cut short
                    if (t.nTarget == eSchedulerTarget.ST_PC)
                        foreach (Tuple<sTimerinfo, DateTime> r in dicRun.Values.Where(r => r.Item1.nTarget == eSchedulerTarget.ST_PC).ToList())
                        {
                            dicRun.Remove(r.Item1.nID);
                            // A replaced PC schedule ends with type 3.
                            Post(() => SchStop(r.Item1, 3));
                        }
                    // The stop time counts from the occurrence, not from now, so 08:00:00 with
                    // duration 3600 seen at 08:00:02 still ends at 09:00:00.
                    dicRun[t.nID] = Tuple.Create(t, dt.Value.AddSeconds(t.dwDuration));
                    Post(() => SchStart(t));
                }
            }
        }

        void SchStart(sTimerinfo t)
        {
            t.bIng = true;
            if (t.nTarget == eSchedulerTarget.ST_STREAMMINGADDRESS || t.nTarget == eSchedulerTarget.ST_RADIOBROADCAST)
            {
                // Stream targets record through a radio under the schedule's id; alarm 1 fires
                // once the file is opened or the attempt ends, with an empty path on failure.
                RadioStart(t.nID, t.strTargetUrl, eRadioPlayState.RPS_RECONLY, Path.Combine(strTempFolder, t.nID + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss")),
                    p => { t.strPath = p ?? ""; Fire(CONTROLLER_CALLBACK.CBCMD_SCHEDULERALARM, t.nID, 1); });
                return;
            }
            Fire(CONTROLLER_CALLBACK.CBCMD_SCHEDULERALARM, t.nID, 1);
            if (t.nTarget == eSchedulerTarget.ST_PC)
            {
                // RecStart ignores a call unless in STOP, so any take, even a user's, is ended
                // first.
                RecStop();
                RecStart(t);
            }
        }

        void SchStop(sTimerinfo t, int nType)
        {
            if (t.nTarget == eSchedulerTarget.ST_PC)
            {
                // Only a take started by this schedule is stopped; a user take started meanwhile
                // keeps running.
                if (recIng.caller == eRecCaller.RC_SCHEDULER && recIng.nTimerID == t.nID)
                    RecStop();
            }
            else
                RadioStop(t.nID);
            t.bIng = false;
            foreach (sTimerinfo c in GetSchedulerList().Where(c => c.nID == t.nID))   // the entry may have been replaced meanwhile
            {
                c.strPath = t.strPath;
                c.bIng = false;
            }
            Fire(CONTROLLER_CALLBACK.CBCMD_SCHEDULERALARM, t.nID, nType);
            // A shutdown command is fired only after the alarm has been reported.
            if (t.nCommand == (int)eCommandWhenStop.CWS_SHUTDOWN)
                Fire(CONTROLLER_CALLBACK.CBCMD_SHUTDOWN);
        }

        #endregion
    }
}
