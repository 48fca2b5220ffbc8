/*
 * Tests the CLordaZa engine end to end. A module initializer first moves the user folders to a
 * temp directory, so saved options and recordings stay out of the real profile. Each test
 * registers a callback that appends every engine callback to a queue, then drives the engine
 * through its setters or SendCommand and waits on that queue with Got. Radio and schedule tests
 * point the engine at Serve, a local one-shot HTTP server. Options are checked by saving them and
 * loading them into a second, separately constructed engine.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CLILordaZa;
using NamespaceManaged;
using NAudio.Wave;
using Xunit;

namespace LordaZa.Tests
{
    static class TestSetup
    {
        // %AppData% (the engine's data folder) and the music folder go to a temp folder before any test runs
        [ModuleInitializer]
        internal static void Init()
        {
            // One directory serves both variables, so the data folder and the user folders both
            // end up under it.
            string d = Directory.CreateTempSubdirectory("lordaza").FullName;
            // On Unix, .NET resolves ApplicationData from XDG_CONFIG_HOME and other user folders
            // from HOME, so both must be set before the engine first asks for a path.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", d);
            Environment.SetEnvironmentVariable("HOME", d);
        }
    }

    public class EngineTests
    {
        /// <summary>
        /// One engine singleton is shared by every test in the class, so options and the save
        /// folder set by one test stay in place for the next.
        /// </summary>
        static readonly CLordaZa eng = CLordaZa.GetInstance();
        /// <summary>
        /// Holds one entry per callback: the command, lParam, and either wParam or the metadata
        /// text.
        /// </summary>
        readonly ConcurrentQueue<(CONTROLLER_CALLBACK c, long l, long w, string s)> q = new();

        public EngineTests()
        {
            // For RADIOMETA, wParam points to a UTF-16 string, so the text is read and w is stored
            // as 0; Got then matches those entries on command and lParam only.
            eng.SetCallbackFunc_Command((c, l, w) => q.Enqueue((c, (long)l, c == CONTROLLER_CALLBACK.CBCMD_RADIOMETA ? 0 : (long)w,
                c == CONTROLLER_CALLBACK.CBCMD_RADIOMETA ? Marshal.PtrToStringUni(w) : null)));
        }

        /// <summary>
        /// Polls the queue for up to 10 seconds. A false result therefore costs the full wait.
        /// </summary>
        bool Got(CONTROLLER_CALLBACK c, long l = 0, long w = 0) { return SpinWait.SpinUntil(() => q.Any(e => e.c == c && e.l == l && e.w == w), 10000); }

        /// <summary>
        /// Byte arrays are copied as they are, and every other part is cast to string and
        /// ASCII-encoded, so the parts may mix text and raw bytes.
        /// </summary>
        internal static byte[] Bytes(params object[] parts) { return parts.SelectMany(p => p as byte[] ?? Encoding.ASCII.GetBytes((string)p)).ToArray(); }

        static byte[] Meta(string s)
        {
            // Builds an ICY metadata block. The text is zero-padded to a multiple of 16, with a
            // leading length byte: "StreamTitle='Two';" has 18 bytes, giving (18+15)/16 = 2 units
            // and a 33-byte block.
            byte[] b = Encoding.UTF8.GetBytes(s), m = new byte[1 + (b.Length + 15) / 16 * 16];
            m[0] = (byte)((b.Length + 15) / 16);
            b.CopyTo(m, 1);
            return m;
        }

        // one-connection HTTP server that sends the parts with a pause between them; returns the url and the request text
        internal static (string, Task<string>) Serve(params byte[][] parts)
        {
            // Port 0 makes the system pick a free port. The listener starts before the task, so
            // the url is valid as soon as Serve returns.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Task<string> t = Task.Run(() =>
            {
                using TcpClient c = l.AcceptTcpClient();
                // The listener stops after the first client, so each Serve call answers exactly
                // one connection.
                l.Stop();
                NetworkStream s = c.GetStream();
                StringBuilder req = new StringBuilder();
                // Reads byte by byte until the blank line that ends the headers, or until the
                // stream closes.
                for (int b; !req.ToString().EndsWith("\r\n\r\n") && (b = s.ReadByte()) >= 0;)
                    req.Append((char)b);
                foreach (byte[] p in parts)
                {
                    s.Write(p);
                    // The pause makes each part arrive in a separate read, which lets a test split
                    // a metadata block across reads.
                    Thread.Sleep(100);
                }
                return req.ToString();
            });
            return ("http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/", t);
        }

        static string NewDir() { return Directory.CreateTempSubdirectory("lordaza").FullName; }

        [Fact]
        public void OptionsListsAndSchedulesSurviveSaveAndNewLoad()
        {
            eng.SetPosX(12);
            eng.SetWidth(640);
            eng.SetOption("vm.template", "%Y<%M>");
            eng.SetCurrentEncoder("aac", 5);
            eng.SaveRecLists(new[] { "/r/a.mp3", null, "/r/b.wav" });
            eng.SetSchedulerList(new[] { new sTimerinfo { nID = 7, bOn = true, bTue = true, strComment = "night", nTarget = eSchedulerTarget.ST_RADIOBROADCAST, dwDuration = 90 } });
            eng.SaveOption();

            // The non-public constructor builds a second engine that loads everything back from
            // disk, bypassing the singleton.
            CLordaZa fresh = (CLordaZa)Activator.CreateInstance(typeof(CLordaZa), true);
            Assert.Equal((12, 640u, "%Y<%M>", eMYENCODER.ENCODER_AAC, 5), (fresh.GetPosX(), fresh.GetWidth(), fresh.GetOption("vm.template"), fresh.GetCurrentEncoder(), fresh.GetEncoderQuality("aac")));
            // PosY is never set, so the fresh engine must report its default of -1.
            Assert.Equal(-1, fresh.GetPosY());
            // The null entry in the saved list does not come back after reloading.
            Assert.Equal(new[] { "/r/a.mp3", "/r/b.wav" }, fresh.LoadRecLists());
            sTimerinfo t = Assert.Single(fresh.GetSchedulerList());
            Assert.Equal((7, true, true, "night", eSchedulerTarget.ST_RADIOBROADCAST, 90u), (t.nID, t.bOn, t.bTue, t.strComment, t.nTarget, t.dwDuration));
            // Constructing an engine raises the execute count by one over the count that eng had
            // saved.
            Assert.Equal(eng.GetExecuteCount() + 1, fresh.GetExecuteCount());
        }

        [Fact]
        public void EncoderPresetsComeFromTheEnumNames()
        {
            // Each tuple holds the codec, its default quality index, the number of presets, the
            // bit rate and the default label; the array order must match eMYENCODER.
            var expect = new[] { ("wav", 6, 8, 1411200, "44100Hz 16bit stereo"), ("mp3", 9, 14, 256000, "256kbps 44100Hz"), ("aac", 3, 8, 192000, "192kbps 44100Hz"), ("wma", 4, 11, 192000, "192kbps 44100Hz") };
            Assert.Equal(expect.Select(e => e.Item1), eng.EnumEncoderCodec());
            for (int i = 0; i < expect.Length; i++)
            {
                (string codec, int def, int count, int bps, string label) = expect[i];
                sEncCodec[] arr = eng.GetCodecQualityArray(codec);
                Assert.Equal((count, label, def), (arr.Length, arr[def].str, arr[def].nVal));
                sMYSAMPLEFORMATEX f = eng.GetFormatEx(codec, def);
                Assert.Equal(((eMYENCODER)i, 2, 16, 44100, bps), (f.enc, f.format.nChannels, f.format.nBitPerSample, f.format.nSamplesPerSec, f.format.nBitPerSecond));
                // Passing count, one past the last index, must fall back to the default preset's
                // format.
                Assert.Equal(bps, eng.GetFormatEx(codec, count).format.nBitPerSecond);   // out of range: the default
            }
            Assert.Equal("32kbps 16000Hz", eng.GetCodecQualityArray("mp3")[0].str);
        }

        [Fact]
        public void EncodeFileConvertsToThePresetFormat()
        {
            string dir = NewDir(), src = Path.Combine(dir, "src.wav"), dst = Path.Combine(dir, "out", "dst.wav");
            // Writes one second of 48 kHz mono float samples, so the encoder has to resample,
            // widen to stereo and convert to 16-bit PCM.
            using (WaveFileWriter w = new WaveFileWriter(src, WaveFormat.CreateIeeeFloatWaveFormat(48000, 1)))
                w.WriteSamples(Enumerable.Range(0, 48000).Select(n => (float)Math.Sin(n / 10.0)).ToArray(), 0, 48000);

            Assert.True(eng.EncodeFile(src, dst, eng.GetFormatEx("wav", 6)));
            using (WaveFileReader r = new WaveFileReader(dst))
                Assert.Equal((WaveFormatEncoding.Pcm, 44100, 16, 2), (r.WaveFormat.Encoding, r.WaveFormat.SampleRate, r.WaveFormat.BitsPerSample, r.WaveFormat.Channels));
            // The 2% tolerance allows for rounding during resampling.
            Assert.InRange(eng.GetMediaInfo(dst).duration, 0.98, 1.02);
        }

        [Fact]
        public async Task RadioRecordsAudioWithoutMetadataAndReportsIcy()
        {
            string dir = NewDir();
            eng.SetSaveFolder(dir);
            // With icy-metaint 8, eight audio bytes precede each metadata block. m2 is cut after
            // six bytes, and the single zero byte later is an empty block.
            byte[] m2 = Meta("StreamTitle='Two';");
            (string url, Task<string> req) = Serve(
                Bytes("HTTP/1.0 200 OK\r\nContent-Type: audio/mpeg\r\nicy-name: Test FM\r\nicy-metaint: 8\r\n\r\nAAAAAAAA", Meta("StreamTitle='One';StreamUrl='';"), "BBBBBBBB", m2[..6]),
                Bytes(m2[6..], "CCCCCCCC", new byte[] { 0 }, "DDDD"));   // the second block is split across reads

            // RPS_RECONLY should save the stream to the save folder set above.
            eng.SendCommand(CONTROLLER_COMMAND.CMD_RADIO_PLAY, Marshal.StringToHGlobalUni(url), (IntPtr)(int)eRadioPlayState.RPS_RECONLY);

            Assert.True(Got(CONTROLLER_CALLBACK.CBCMD_RADIOSTATECHANGED, 0, (int)eRadioState.RS_STOP));
            Assert.Contains("Icy-MetaData: 1", await req, StringComparison.OrdinalIgnoreCase);
            // Each expected item is the callback's numeric value, followed by its metadata text or
            // its wParam. Only two texts appear, so the empty block must not raise a metadata
            // callback.
            Assert.Equal(new[] { "9:0", "7:1", "10:One", "10:Two", "7:0" },
                q.Where(e => e.c >= CONTROLLER_CALLBACK.CBCMD_RADIOSTATECHANGED && e.c <= CONTROLLER_CALLBACK.CBCMD_RADIOMETA).Select(e => (int)e.c + ":" + (e.s ?? e.w.ToString())));
            Assert.Equal("Test FM", eng.GetRadioIcyInfo().strName);
            // The recording holds only the audio bytes; all three metadata blocks, including the
            // split one, must be stripped out.
            Assert.Equal("AAAAAAAABBBBBBBBCCCCCCCCDDDD", File.ReadAllText(Assert.Single(Directory.GetFiles(dir, "Radio_*.mp3"))));
        }

        [Fact]
        public void RadioBadAddressReportsError()
        {
            // Nothing listens on port 1 of the loopback address, so opening the stream fails.
            eng.SendCommand(CONTROLLER_COMMAND.CMD_RADIO_PLAY, Marshal.StringToHGlobalUni("http://127.0.0.1:1/"), (IntPtr)(int)eRadioPlayState.RPS_PLAYONLY);
            Assert.True(Got(CONTROLLER_CALLBACK.CBCMD_RADIOERROR, 0, (int)eRadioError.RE_STREAMMINGOPEN));
            Assert.True(Got(CONTROLLER_CALLBACK.CBCMD_RADIOSTATECHANGED, 0, (int)eRadioState.RS_STOP));
        }

        [Fact]
        public void StreamScheduleStartsAndStopsWithItsCaptureAndOffEntryStaysQuiet()
        {
            (string url, _) = Serve(Bytes("HTTP/1.0 200 OK\r\nContent-Type: audio/mpeg\r\n\r\nABCDEFGH"));
            // Both entries fire at the same second, one second from now; only the second one is
            // switched off.
            DateTime at = DateTime.Now.AddSeconds(1);
            sTimerinfo StreamEntry(int nID, bool bOn) => new sTimerinfo { nID = nID, bOn = bOn, nTarget = eSchedulerTarget.ST_STREAMMINGADDRESS, strTargetUrl = url, dwDuration = 1,
                nYear = at.Year, nMonth = at.Month, nDate = at.Day, nHour = at.Hour, nMinute = at.Minute, nSecond = at.Second, nCommand = (int)eCommandWhenStop.CWS_SHUTDOWN };
            sTimerinfo on = StreamEntry(41, true);
            eng.SetSchedulerList(new[] { on, StreamEntry(42, false) });
            eng.BeginMainTimer();

            Assert.True(Got(CONTROLLER_CALLBACK.CBCMD_SHUTDOWN));
            // Entry 41's two callbacks come first, then one callback with zero parameters,
            // matching the shutdown that Got waited for.
            Assert.Equal(new[] { "12:41:1", "12:41:2", "13:0:0" },
                q.Where(e => e.c >= CONTROLLER_CALLBACK.CBCMD_SCHEDULERALARM).Select(e => (int)e.c + ":" + e.l + ":" + e.w));
            // The disabled entry 42 must not appear in any callback's lParam.
            Assert.DoesNotContain(q, e => e.l == 42);
            // The capture file named in on.strPath must hold the server's body bytes unchanged.
            Assert.Equal("ABCDEFGH", File.ReadAllText(on.strPath));
        }

        [Fact]
        public void WeekdayScheduleStaysQuietBeforeItsStartDate()
        {
            // The weekday and time match one second from now, but the start date is a week ahead.
            DateTime at = DateTime.Now.AddSeconds(1), start = at.Date.AddDays(7);
            bool[] arrDay = new bool[7];
            arrDay[(int)at.DayOfWeek] = true;
            eng.SetSchedulerList(new[] { new sTimerinfo { nID = 43, bOn = true, nTarget = eSchedulerTarget.ST_PC, dwDuration = 1, nYear = start.Year, nMonth = start.Month, nDate = start.Day,
                nHour = at.Hour, nMinute = at.Minute, nSecond = at.Second, bSun = arrDay[0], bMon = arrDay[1], bTue = arrDay[2], bWed = arrDay[3], bThu = arrDay[4], bFri = arrDay[5], bSat = arrDay[6] } });
            eng.BeginMainTimer();

            // Passing means Got waited the full 10 seconds without seeing an alarm.
            Assert.False(Got(CONTROLLER_CALLBACK.CBCMD_SCHEDULERALARM, 43, 1));
        }

        [Fact]
        public void PlayOfMissingFileReportsPlayError()
        {
            eng.SendCommand(CONTROLLER_COMMAND.CMD_PLAY, Marshal.StringToHGlobalUni("/no/such/file.wav"), IntPtr.Zero);
            // A missing file raises the play-error callback with lParam 1.
            Assert.True(Got(CONTROLLER_CALLBACK.CMCMD_PLAYERRNOTIFY, 1));
        }

        [Fact]
        public void RecWithoutDeviceReportsFailEndpointAndStaysStopped()
        {
            eng.SendCommand(CONTROLLER_COMMAND.CMD_REC, IntPtr.Zero, IntPtr.Zero);
            Assert.True(Got(CONTROLLER_CALLBACK.CBCMD_FAILENDPOINT));
            // No recording state change may follow the endpoint failure.
            Assert.DoesNotContain(q, e => e.c == CONTROLLER_CALLBACK.CBCMD_STATECHANGED);
        }
    }
}
