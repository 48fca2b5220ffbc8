/*
 * Devices, recording, playback and encoding through NAudio. The chosen endpoint is captured all the
 * time (peak and waveform for the program); a recording writes the capture as 32-bit float stereo into
 * a temp wav and encodes it into the target file with the chosen preset when the file is finished.
 * A loopback capture gets no data while nothing plays, so the ticker fills such a pause with silence.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using NamespaceManaged;
using NAudio.CoreAudioApi;
using NAudio.MediaFoundation;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace CLILordaZa
{
    public partial class CLordaZa
    {
        /// <summary>
        /// VIS_FRAMES caps how many frames of each capture buffer reach the waveform; at 4 bytes
        /// per frame (16-bit left plus 16-bit right) it sets the 16384-byte size of the buffer
        /// allocated below.
        /// </summary>
        const int VIS_FRAMES = 4096;
        readonly IntPtr pVis = GCHandle.Alloc(new byte[VIS_FRAMES * 4], GCHandleType.Pinned).AddrOfPinnedObject();   // DATAFILL buffer, 16-bit stereo, zeroed, pinned for the engine's life

        /// <summary>
        /// oRec guards wRaw, nRawFrames, nLastDataMs, swRec and cap/devCap/epCap, which the capture
        /// callback, the 100 ms ticker and posted commands all touch from different threads.
        /// </summary>
        readonly object oRec = new object();
        /// <summary>
        /// ep is what the user picked and what RecStart falls back to; epCap is what OpenCapture
        /// compares against so it can skip reopening the same device.
        /// </summary>
        sEndpointInfo ep, epCap;   // chosen / being captured
        WasapiCapture cap;
        MMDevice devCap;
        WaveFileWriter wRaw;
        /// <summary>
        /// nRawFrames counts stereo frames in the temp wav; OnTick compares it with elapsed time
        /// times sample rate to decide how much silence to pad.
        /// </summary>
        long nRawFrames, nLastDataMs;   // frames written, ms of the last captured data
        readonly Stopwatch swRec = new Stopwatch();
        /// <summary>
        /// Volatile because OnData and OnTick read it on their own threads without holding oRec.
        /// </summary>
        volatile eREC_STATE nRecState = eREC_STATE.STATE_STOP;
        /// <summary>
        /// nCount goes up once per take (RecStart and RecShift) and travels with every state
        /// change.
        /// </summary>
        int nCount;
        /// <summary>
        /// True while a schedule started the current take; every later SetState of that take reuses
        /// it.
        /// </summary>
        bool bAuto;
        /// <summary>
        /// recDef holds the settings from SetRecInfo; RecStart copies what a take needs into a new
        /// recIng, so later changes to recDef leave a running take alone, and Finish reads encoder
        /// and quality from recIng.
        /// </summary>
        sRecInfo recDef = new sRecInfo(), recIng = new sRecInfo();
        /// <summary>
        /// strCurPath is the running take's target, strLastPath the last finished file, strRawPath
        /// the temp wav being written.
        /// </summary>
        string strCurPath = "", strLastPath = "", strRawPath;
        Func<string, string> fnName;
        /// <summary>
        /// One ticker serves both the recording clock and the playback position.
        /// </summary>
        Timer tmTick;
        WaveOutEvent woPlay;
        WaveStream rdPlay;

        #region devices

        public sEndpointInfo GetEndpointInfo() { return ep; }

        /// <summary>
        /// The setting is stored at once, but the device switch runs through Post; OpenCapture
        /// stops and finishes any running take when the device really changes.
        /// </summary>
        public void SetEndpoint(sEndpointInfo info)
        {
            ep = info;
            SetOption("Endpoint", info.sID);
            SetOption("EndpointLoopback", info.bLoopback.ToString());
            Post(() => OpenCapture(info));
        }

        /// <summary>
        /// Render endpoints come back marked as loopback, capture endpoints not; if enumeration
        /// throws, whatever was collected so far is returned.
        /// </summary>
        public sEndpointInfo[] GetAudioEndpointLists()
        {
            System.Collections.Generic.List<sEndpointInfo> list = new System.Collections.Generic.List<sEndpointInfo>();
            try
            {
                using (MMDeviceEnumerator en = new MMDeviceEnumerator())
                    foreach (MMDevice d in en.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active))
                        list.Add(new sEndpointInfo(d.ID, d.FriendlyName, d.DataFlow == DataFlow.Render));
            }
            catch (Exception) { }
            return list.ToArray();
        }

        /// <summary>
        /// kind is not used; the result is the friendly name and the ID separated by a newline, or
        /// "" when the ID is unknown or lookup fails.
        /// </summary>
        public string GetDeviceString(string deviceId, int kind)
        {
            try
            {
                using (MMDeviceEnumerator en = new MMDeviceEnumerator())
                {
                    MMDevice d = en.GetDevice(deviceId);
                    return d.FriendlyName + "\n" + d.ID;
                }
            }
            catch (Exception) { return ""; }
        }

        /// <summary>
        /// Returns true at once when the same ID with the same loopback flag is already capturing;
        /// otherwise any running take is finished before the old capture goes away. On failure it
        /// fires CBCMD_FAILENDPOINT and returns false.
        /// </summary>
        bool OpenCapture(sEndpointInfo info)
        {
            if (cap != null && info.sID == epCap.sID && info.bLoopback == epCap.bLoopback)
                return true;
            RecStop();
            CloseCapture();
            ep = info;
            try
            {
                MMDeviceEnumerator en = new MMDeviceEnumerator();
                // A loopback capture listens to what a render device plays, so loopback looks up a
                // render endpoint.
                DataFlow flow = info.bLoopback ? DataFlow.Render : DataFlow.Capture;
                // "default" or an empty ID means the current default multimedia endpoint of that
                // flow.
                MMDevice dev = (info.sID == "default" || info.sID == "") ? en.GetDefaultAudioEndpoint(flow, Role.Multimedia) : en.GetDevice(info.sID);
                WasapiCapture c = info.bLoopback ? new WasapiLoopbackCapture(dev) : new WasapiCapture(dev);
                c.DataAvailable += OnData;
                c.RecordingStopped += OnCapStopped;
                // Published under the lock before StartRecording, so the first OnData and any
                // OnCapStopped already see the new capture.
                lock (oRec) { cap = c; devCap = dev; epCap = info; }
                c.StartRecording();
                return true;
            }
            catch (Exception)
            {
                CloseCapture();
                Fire(CONTROLLER_CALLBACK.CBCMD_FAILENDPOINT);
                return false;
            }
        }

        void CloseCapture()
        {
            WasapiCapture c;
            // Fields are cleared first and the stop handler is removed before Dispose, so closing
            // on purpose never runs the failure path in OnCapStopped.
            lock (oRec) { c = cap; cap = null; devCap = null; }
            if (c != null)
            {
                c.RecordingStopped -= OnCapStopped;
                c.Dispose();
            }
        }

        void OnCapStopped(object sender, StoppedEventArgs e)
        {
            // Only a stop with an exception is a failure; the sender check on the posted side
            // ignores a capture that has already been replaced.
            if (e.Exception != null)
                Post(() => { if (sender == cap) { CloseCapture(); Fire(CONTROLLER_CALLBACK.CBCMD_FAILENDPOINT); } });
        }

        /// <summary>
        /// Reads one sample at byte offset i as a float of about -1..1. 32-bit PCM is scaled by
        /// 2^31 and other 32-bit data is read as IEEE float. 24-bit bytes are shifted into the top
        /// of an int so the sign comes from the high byte: 00 00 80 gives int.MinValue and -1.0.
        /// Any other width is unsigned 8-bit around 128, so 0 gives -1 and 255 gives about 0.992.
        /// </summary>
        static float Sample(byte[] b, int i, WaveFormat f)
        {
            switch (f.BitsPerSample)
            {
                case 32: return (f.Encoding == WaveFormatEncoding.Pcm) ? BitConverter.ToInt32(b, i) / 2147483648f : BitConverter.ToSingle(b, i);
                case 24: return (b[i] << 8 | b[i + 1] << 16 | b[i + 2] << 24) / 2147483648f;
                case 16: return BitConverter.ToInt16(b, i) / 32768f;
                default: return (b[i] - 128) / 128f;
            }
        }

        unsafe void OnData(object sender, WaveInEventArgs e)
        {
            WaveFormat f = ((IWaveIn)sender).WaveFormat;
            // Frames come from whole blocks of BlockAlign bytes; only the first VIS_FRAMES of them
            // go to the waveform.
            int nFrames = e.BytesRecorded / f.BlockAlign, nVis = Math.Min(nFrames, VIS_FRAMES);
            // The take is always interleaved stereo, whatever the device's channel count.
            float[] arr = new float[nFrames * 2];
            float fPeak = 0;
            short* pv = (short*)pVis;
            for (int i = 0; i < nFrames * 2; i++)
            {
                // Output index i reads frame i/2 and channel (i%2)%Channels, so a multichannel
                // device gives only channels 0 and 1. For 16-bit stereo (BlockAlign 4), i=5 reads
                // frame 2 at byte 8 plus 2 for the right channel, offset 10.
                float v = Sample(e.Buffer, (i / 2) * f.BlockAlign + (i % 2 % f.Channels) * (f.BitsPerSample / 8), f);   // mono goes to both sides
                arr[i] = v;
                fPeak = Math.Max(fPeak, Math.Abs(v));
                // Waveform samples are clamped to -1..1 before scaling to short, so float peaks
                // above full scale cannot wrap around.
                if (i < nVis * 2)
                    pv[i] = (short)(Math.Max(-1f, Math.Min(1f, v)) * 32767);
            }
            lock (oRec)
            {
                // Peak and waveform keep flowing while paused; only the file stops getting data.
                if (wRaw != null && nRecState != eREC_STATE.STATE_PAUSE)
                {
                    wRaw.WriteSamples(arr, 0, arr.Length);
                    nRawFrames += nFrames;
                    // Stamps the recording clock of the last real data, which OnTick uses to
                    // detect a loopback pause.
                    nLastDataMs = swRec.ElapsedMilliseconds;
                }
            }
            // Float devices can exceed 1.0, so the reported peak is capped.
            FireF(CONTROLLER_CALLBACK.CBCMD_VOLPEAK, Math.Min(1f, fPeak));
            if (nVis > 0)
                Fire(CONTROLLER_CALLBACK.CBCMD_DATAFILL, pVis, (IntPtr)(nVis * 4));
        }

        void OnTick(object o)
        {
            float fRec = -1;
            lock (oRec)
            {
                if (wRaw != null && nRecState != eREC_STATE.STATE_PAUSE)
                {
                    // Frames the file should hold by now, e.g. 2.5 s at 48000 Hz gives 120000.
                    long nWant = (long)(swRec.Elapsed.TotalSeconds * wRaw.WaveFormat.SampleRate);
                    // Pads only loopback takes, and only after more than 200 ms without data, so
                    // normal gaps between callbacks are left alone. With nWant 120000 and
                    // nRawFrames 110400 it writes 9600 zero frames (19200 floats) and sets
                    // nRawFrames to 120000.
                    if (epCap.bLoopback && nWant > nRawFrames && swRec.ElapsedMilliseconds - nLastDataMs > 200)
                    {
                        wRaw.WriteSamples(new float[(nWant - nRawFrames) * 2], 0, (int)(nWant - nRawFrames) * 2);
                        nRawFrames = nWant;
                    }
                    // fRec stays -1 with no take or while paused, which skips the time report and
                    // the mute check.
                    fRec = (float)swRec.Elapsed.TotalSeconds;
                }
            }
            if (fRec >= 0)
            {
                FireF(CONTROLLER_CALLBACK.CBCMD_RECTIME, fRec);
                bool bMute = false;
                // Reads the captured device's mute; if that throws, it counts as not muted.
                try { bMute = devCap.AudioEndpointVolume.Mute; }
                catch (Exception) { }
                // A mismatch between device mute and REC/MUTE posts a change; the posted code
                // checks the state again because it may have moved on, such as to stop, before it
                // runs.
                if (bMute != (nRecState == eREC_STATE.STATE_MUTE))
                    Post(() =>
                    {
                        if ((nRecState == eREC_STATE.STATE_REC && bMute) || (nRecState == eREC_STATE.STATE_MUTE && !bMute))
                            SetState(bMute ? eREC_STATE.STATE_MUTE : eREC_STATE.STATE_REC, true);
                    });
            }
            // Read once into a local so the null check and the position read use the same reader.
            WaveStream rd = rdPlay;
            if (rd != null && woPlay != null && woPlay.PlaybackState == PlaybackState.Playing)
                FireF(CONTROLLER_CALLBACK.CBCMD_PLAYTIME, (float)rd.CurrentTime.TotalSeconds);
        }

        void StartTicker()
        {
            // Starts 100 ms after the first call and repeats every 100 ms; later calls keep the
            // existing timer.
            if (tmTick == null)
                tmTick = new Timer(OnTick, null, 100, 100);
        }

        /// <summary>
        /// With null it only reads; with a value it sets the mute of the system sounds session on
        /// the default console render endpoint. It returns the resulting mute, or false when there
        /// is no such session or a call fails.
        /// </summary>
        bool SysSoundOff(bool? bOff)
        {
            try
            {
                using (MMDeviceEnumerator en = new MMDeviceEnumerator())
                {
                    AudioSessionManager m = en.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console).AudioSessionManager;
                    for (int i = 0; i < m.Sessions.Count; i++)
                    {
                        if (m.Sessions[i].IsSystemSoundsSession)
                        {
                            if (bOff != null)
                                m.Sessions[i].SimpleAudioVolume.Mute = bOff.Value;
                            return m.Sessions[i].SimpleAudioVolume.Mute;
                        }
                    }
                }
            }
            catch (Exception) { }
            return false;
        }

        #endregion

        #region recording

        public sRecInfo GetRecInfo_Ing() { return recIng; }
        public string GetLastRecFilePath() { return strLastPath; }
        public string GetCurRecFilePath() { return strCurPath; }
        public void SetRecInfo(sRecInfo info) { recDef = info; }
        public void SetFileNameFormatter(Func<string, string> formatter) { fnName = formatter; }

        /// <summary>
        /// The second callback value packs nCount and sets the sign bit for scheduled takes, e.g.
        /// take 3 by schedule gives 3 | int.MinValue = -2147483645.
        /// </summary>
        void SetState(eREC_STATE s, bool bByAuto)
        {
            nRecState = s;
            Fire(CONTROLLER_CALLBACK.CBCMD_STATECHANGED, (int)s, nCount | (bByAuto ? int.MinValue : 0));
        }

        string NewTarget()
        {
            // The codec extension is used only for the default name in the temp folder; the
            // extension is then re-read from whichever path was chosen.
            string strExt = "." + GetEncoderCodec((int)recIng.enc);
            string p = (recIng.bUseAutoFileNaming && fnName != null) ? fnName(recIng.strAutoFileNaming)
                     : Path.Combine(strTempFolder, DateTime.Now.ToString("yyyyMMdd_HHmmss") + strExt);
            string strDir = Path.GetDirectoryName(p), strName = Path.GetFileNameWithoutExtension(p);
            strExt = Path.GetExtension(p);
            Directory.CreateDirectory(strDir);
            // Appends (1), (2)… to the original stem until the name is free and differs from the
            // running take's target, which matters in RecShift because that target is not on disk
            // until Finish. With rec.mp3 and rec(1).mp3 existing, the result is rec(2).mp3.
            for (int i = 1; File.Exists(p) || p == strCurPath; i++)
                p = Path.Combine(strDir, strName + "(" + i + ")" + strExt);
            return p;
        }

        /// <summary>
        /// A GUID-named temp wav in 32-bit float stereo at the capture's rate, matching what OnData
        /// writes; cap must be open.
        /// </summary>
        WaveFileWriter NewRaw(out string strRaw)
        {
            Directory.CreateDirectory(strTempFolder);
            strRaw = Path.Combine(strTempFolder, Guid.NewGuid().ToString("N") + ".raw.wav");
            return new WaveFileWriter(strRaw, WaveFormat.CreateIeeeFloatWaveFormat(cap.WaveFormat.SampleRate, 2));
        }

        // t: the schedule that starts it, null for the user
        void RecStart(sTimerinfo t)
        {
            // Only works from STOP; a paused or running take ignores it.
            if (nRecState != eREC_STATE.STATE_STOP)
                return;
            // A schedule with a non-loopback choice, or no choice at all, records a default
            // endpoint; user takes use the chosen one.
            sEndpointInfo e = (ep == null || (t != null && !ep.bLoopback)) ? new sEndpointInfo("default", true) : ep;
            if (!OpenCapture(e))
                return;
            // Scheduled takes never use auto naming, so they get the timestamp name in the temp
            // folder; their encoder and quality come from the schedule's indexes, user takes from
            // the current settings.
            recIng = new sRecInfo
            {
                bUseAutoFileNaming = (t == null) && recDef.bUseAutoFileNaming,
                strAutoFileNaming = (t == null) ? recDef.strAutoFileNaming : t.strFileNamingRule,
                strSaveFolder = GetSaveFolder(),
                caller = (t == null) ? eRecCaller.RC_USER : eRecCaller.RC_SCHEDULER,
                cmd = (t == null) ? eCommandWhenStop.CWS_NOTHING : (eCommandWhenStop)t.nCommand,
                nTimerID = (t == null) ? 0 : t.nID,
                enc = (t == null) ? GetCurrentEncoder() : (eMYENCODER)Enc(t.nCodecIndex),
            };
            recIng.nIndex = (t == null) ? GetEncoderQuality((int)recIng.enc) : t.nQualityIndex;
            bAuto = (t != null);
            // Incremented before BEGINREC so every state of this take carries the new number.
            nCount++;
            SetState(eREC_STATE.STATE_BEGINREC, bAuto);
            try
            {
                strCurPath = NewTarget();
                WaveFileWriter w = NewRaw(out strRawPath);
                // Counters and clock are reset under the lock, so OnData and OnTick never pair the
                // new writer with old counts.
                lock (oRec) { wRaw = w; nRawFrames = nLastDataMs = 0; swRec.Restart(); }
            }
            catch (Exception)
            {
                // If the target folder or temp wav cannot be made, the take goes from BEGINREC
                // straight to STOP.
                SetState(eREC_STATE.STATE_STOP, bAuto);
                return;
            }
            SetState(eREC_STATE.STATE_REC, bAuto);
            FireF(CONTROLLER_CALLBACK.CBCMD_RECTIME, 0);
            StartTicker();
        }

        /// <summary>
        /// bPauseOnly true only pauses; false toggles. Stopping the stopwatch keeps paused time out
        /// of both the reported time and the silence padding.
        /// </summary>
        void RecPause(bool bPauseOnly)
        {
            if (nRecState == eREC_STATE.STATE_REC || nRecState == eREC_STATE.STATE_MUTE)
            {
                lock (oRec) swRec.Stop();
                SetState(eREC_STATE.STATE_PAUSE, bAuto);
            }
            else if (nRecState == eREC_STATE.STATE_PAUSE && !bPauseOnly)
            {
                lock (oRec) swRec.Start();
                SetState(eREC_STATE.STATE_REC, bAuto);
            }
        }

        void RecStop()
        {
            if (nRecState == eREC_STATE.STATE_STOP)
                return;
            WaveFileWriter w;
            // The writer is detached under the lock first, so no callback writes to it while
            // Finish closes and encodes it.
            lock (oRec) { w = wRaw; wRaw = null; swRec.Stop(); }
            SetState(eREC_STATE.STATE_FINISHREC, bAuto);
            // Encoding runs here, before STOP is reported.
            Finish(w, strRawPath, strCurPath);
            SetState(eREC_STATE.STATE_STOP, bAuto);
        }

        // the new file takes the capture at once; the old one then goes through FINISHREC and STOP
        void RecShift()
        {
            if (nRecState == eREC_STATE.STATE_STOP)
                return;
            string strTarget2 = NewTarget(), strRaw2;
            WaveFileWriter w2 = NewRaw(out strRaw2), w;
            // The swap under the lock sends the next capture buffer to the new file with no gap,
            // and the new clock starts from zero.
            lock (oRec) { w = wRaw; wRaw = w2; nRawFrames = nLastDataMs = 0; swRec.Restart(); }
            SetState(eREC_STATE.STATE_FINISHREC, bAuto);
            Finish(w, strRawPath, strCurPath);
            SetState(eREC_STATE.STATE_STOP, bAuto);
            // The new take's paths are set only after Finish has used the old ones.
            strRawPath = strRaw2;
            strCurPath = strTarget2;
            nCount++;
            SetState(eREC_STATE.STATE_BEGINREC, bAuto);
            SetState(eREC_STATE.STATE_REC, bAuto);
        }

        /// <summary>
        /// The preset comes from recIng, so both halves of a shifted take share encoder and
        /// quality.
        /// </summary>
        void Finish(WaveFileWriter w, string strRaw, string strTarget)
        {
            // Disposing first writes the final sizes into the wav header before EncodeFile reads
            // it.
            w.Dispose();
            if (EncodeFile(strRaw, strTarget, GetFormatEx(GetEncoderCodec((int)recIng.enc), recIng.nIndex)))
                File.Delete(strRaw);
            else
            {
                // keep the take as wav when the encoder is missing
                strTarget = Path.ChangeExtension(strTarget, ".wav");
                try
                {
                    // An existing .wav of that name is replaced; if delete or move throws, the
                    // temp wav stays in the temp folder while strLastPath still names the .wav
                    // path.
                    File.Delete(strTarget);
                    File.Move(strRaw, strTarget);
                }
                catch (Exception) { }
            }
            strLastPath = strTarget;
        }

        static WaveStream OpenReader(string strPath)
        {
            // .wav files are read directly, everything else through Media Foundation.
            return strPath.EndsWith(".wav", StringComparison.OrdinalIgnoreCase) ? new WaveFileReader(strPath) : (WaveStream)new MediaFoundationReader(strPath);
        }

        /// <summary>
        /// Chain: reader, float samples, channel count adjust, resample, 16-bit. A 48 kHz float
        /// stereo take for a 44100 Hz stereo preset skips the multiplexer and resamples 48000 to
        /// 44100. Any exception gives false, which Finish uses to keep a wav.
        /// </summary>
        public bool EncodeFile(string srcPath, string dstPath, sMYSAMPLEFORMATEX fmt)
        {
            try
            {
                using (WaveStream rd = OpenReader(srcPath))
                {
                    ISampleProvider sp = rd.ToSampleProvider();
                    if (sp.WaveFormat.Channels != fmt.format.nChannels)
                        sp = new MultiplexingSampleProvider(new[] { sp }, fmt.format.nChannels);
                    if (sp.WaveFormat.SampleRate != fmt.format.nSamplesPerSec)
                        sp = new WdlResamplingSampleProvider(sp, fmt.format.nSamplesPerSec);
                    IWaveProvider wp = new SampleToWaveProvider16(sp);   // every preset is 16 bit
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dstPath)));
                    if (fmt.enc == eMYENCODER.ENCODER_WAV)
                    {
                        WaveFileWriter.CreateWaveFile(dstPath, wp);
                        return true;
                    }
                    // Media Foundation must be started before its encoders run; it is called on
                    // every encode.
                    MediaFoundationApi.Startup();
                    if (fmt.enc == eMYENCODER.ENCODER_MP3) MediaFoundationEncoder.EncodeToMp3(wp, dstPath, fmt.format.nBitPerSecond);
                    else if (fmt.enc == eMYENCODER.ENCODER_AAC) MediaFoundationEncoder.EncodeToAac(wp, dstPath, fmt.format.nBitPerSecond);
                    else MediaFoundationEncoder.EncodeToWma(wp, dstPath, fmt.format.nBitPerSecond);
                    return true;
                }
            }
            catch (Exception) { return false; }
        }

        #endregion

        #region playback

        /// <summary>
        /// TagLib reads the duration; a file with any video stream is reported as video, and a file
        /// it cannot read gives null.
        /// </summary>
        public sMediaInfo GetMediaInfo(string path)
        {
            try
            {
                using (TagLib.File f = TagLib.File.Create(path))
                    return new sMediaInfo
                    {
                        duration = (float)f.Properties.Duration.TotalSeconds,
                        type = ((f.Properties.MediaTypes & TagLib.MediaTypes.Video) != 0) ? NamespaceManaged.MediaType.MT_VIDEO : NamespaceManaged.MediaType.MT_AUDIO,
                    };
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Any earlier playback is stopped first; the start is clamped to the file, so 500 s on a
        /// 180 s file starts at 180.
        /// </summary>
        void Play(string strPath, float fStart)
        {
            PlayStop();
            try
            {
                rdPlay = OpenReader(strPath);
                rdPlay.CurrentTime = TimeSpan.FromSeconds(Math.Max(0, Math.Min(fStart, rdPlay.TotalTime.TotalSeconds)));
                woPlay = new WaveOutEvent();
                woPlay.PlaybackStopped += OnPlayStopped;
                woPlay.Init(rdPlay);
                woPlay.Play();
                Fire(CONTROLLER_CALLBACK.CBCMD_PLAYSTATECHANGED, (int)eBASSPLAYERSTATE.BPSTATE_PLAY);
                StartTicker();
            }
            catch (Exception)
            {
                // Frees whatever was created; PlayStop reports STOP only if the output device
                // already existed.
                PlayStop();
                Fire(CONTROLLER_CALLBACK.CMCMD_PLAYERRNOTIFY, 1);
            }
        }

        void OnPlayStopped(object sender, StoppedEventArgs e)
        {
            // Raised both at end of file and after errors; it is handled on the posted side and
            // ignored if a newer player has taken over.
            Post(() => { if (sender == woPlay) PlayStop(); });
        }

        void PlayStop()
        {
            // Fields are cleared before disposal so the ticker and OnPlayStopped see no player;
            // the handler is removed so Dispose does not come back through OnPlayStopped.
            WaveOutEvent wo = woPlay;
            WaveStream rd = rdPlay;
            woPlay = null;
            rdPlay = null;
            if (wo != null)
            {
                wo.PlaybackStopped -= OnPlayStopped;
                wo.Dispose();
            }
            if (rd != null)
                rd.Dispose();
            // STOP is reported only when a player existed, so calling this with nothing playing
            // fires nothing.
            if (wo != null)
                Fire(CONTROLLER_CALLBACK.CBCMD_PLAYSTATECHANGED, (int)eBASSPLAYERSTATE.BPSTATE_STOP);
        }

        void PlayPause()
        {
            if (woPlay == null)
                return;
            // Any state other than Playing, including Stopped, goes to Play.
            if (woPlay.PlaybackState == PlaybackState.Playing)
            {
                woPlay.Pause();
                Fire(CONTROLLER_CALLBACK.CBCMD_PLAYSTATECHANGED, (int)eBASSPLAYERSTATE.BPSTATE_PAUSE);
            }
            else
            {
                woPlay.Play();
                Fire(CONTROLLER_CALLBACK.CBCMD_PLAYSTATECHANGED, (int)eBASSPLAYERSTATE.BPSTATE_PLAY);
            }
        }

        void PlaySeek(float fTime)
        {
            // Clamped like Play; ignored when nothing is loaded.
            if (rdPlay != null)
                rdPlay.CurrentTime = TimeSpan.FromSeconds(Math.Max(0, Math.Min(fTime, rdPlay.TotalTime.TotalSeconds)));
        }

        #endregion
    }
}
