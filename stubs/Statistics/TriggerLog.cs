/*
 * Stand-in for the statistics server that receives the program's start and usage triggers: each
 * trigger is appended, before Send returns, as one line to statistics.log in the program's
 * data folder (%AppData%\Pelvonex\LordaZa\).
 */
using System;
using System.IO;

namespace Statistics
{
    public static class TriggerLog
    {
        static readonly object oLock = new object();

        public static void Send(string strKind, string strData)
        {
            string strLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + strKind + "\t" + strData + Environment.NewLine;
            try
            {
                string strFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Pelvonex", "LordaZa");
                lock (oLock)
                {
                    Directory.CreateDirectory(strFolder);
                    File.AppendAllText(Path.Combine(strFolder, "statistics.log"), strLine);
                }
            }
            catch (Exception) { }
        }
    }
}
