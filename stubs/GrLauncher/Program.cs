/*
 * Stand-in for the update launcher (GrLauncher.exe). Win_Update starts it with one
 * <GRLAUNCHER_PARAM Command='...' .../> argument and reads the result from its exit code.
 * checkversion compares the program's version (Version attribute, else WpfApplication.exe beside
 * this launcher) with [Update] Version in GrLauncher.ini; run starts the program again once the
 * running copy has exited (the program lets only one copy run).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace GrLauncher
{
    static class Program
    {
        // values from ERROR_CODE in IDef_LordaZa.cs
        const int EC_NONE = 0, EC_PARAM_SYNTAX_ERR = 1, EC_PARAM_COMMAND_ERR = 3, EC_CANTFIND_EXE_NAME = 17,
                  EC_OLDVERSION = 41, EC_LAUNCHER_INI_OPEN_FAIL = 60, EC_ETC = 99;
        const string strProgramName = "WpfApplication";

        static int Main(string[] args)
        {
            XElement param;
            try
            {
                param = XElement.Parse(args[0]);
            }
            catch (Exception)
            {
                return EC_PARAM_SYNTAX_ERR;
            }
            if (param.Name != "GRLAUNCHER_PARAM")
                return EC_PARAM_SYNTAX_ERR;

            // a second argument names the program: given only to the copy that waits to restart it
            string strFolder = AppDomain.CurrentDomain.BaseDirectory;
            string strProgram = (args.Length > 1) ? args[1] : Path.Combine(strFolder, strProgramName + ".exe");
            try
            {
                switch ((string)param.Attribute("Command"))
                {
                    case "checkversion":
                        return CheckVersion(param, Path.Combine(strFolder, "GrLauncher.ini"), strProgram);
                    case "run":
                        return Run(args, strProgram);
                    default:
                        return EC_PARAM_COMMAND_ERR;
                }
            }
            catch (Exception)
            {
                return EC_ETC;
            }
        }

        static int CheckVersion(XElement param, string strIni, string strProgram)
        {
            Version verNewest = null;
            string strSection = null;
            foreach (string strLine in File.Exists(strIni) ? File.ReadAllLines(strIni) : new string[0])
            {
                string s = strLine.Trim();
                if (s.StartsWith("["))
                    strSection = s;
                else if ((strSection == "[Update]") && s.StartsWith("Version="))
                    Version.TryParse(s.Substring(8).Trim(), out verNewest);
            }
            if (verNewest == null)
                return EC_LAUNCHER_INI_OPEN_FAIL;

            Version verProgram;
            string strVersion = (string)param.Attribute("Version");
            if (strVersion != null)
            {
                if (!Version.TryParse(strVersion, out verProgram))
                    return EC_PARAM_SYNTAX_ERR;
            }
            else if (File.Exists(strProgram))
                verProgram = AssemblyName.GetAssemblyName(strProgram).Version;
            else
                return EC_CANTFIND_EXE_NAME;

            return (verProgram < verNewest) ? EC_OLDVERSION : EC_NONE;
        }

        static int Run(string[] args, string strProgram)
        {
            if (args.Length > 1)
            {
                foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(strProgram)))
                    p.WaitForExit();
                Process.Start(strProgram);
                return EC_NONE;
            }

            // The caller waits for this exit code before it closes, so a second copy of the
            // launcher waits for the program to close and then starts it. Win_Update runs this
            // launcher from the data folder, so the path then comes from the running program.
            if (!File.Exists(strProgram))
                strProgram = Process.GetProcessesByName(strProgramName).Select(p => p.MainModule.FileName).FirstOrDefault();
            if (strProgram == null)
                return EC_CANTFIND_EXE_NAME;
            ProcessStartInfo info = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location, "\"" + args[0] + "\" \"" + strProgram + "\"");
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            Process.Start(info);
            return EC_NONE;
        }
    }
}
