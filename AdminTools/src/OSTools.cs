using System;
using System.Diagnostics;
using System.Management;
using System.Threading;

namespace AdminTools
{
    /// <summary>
    /// Machine and user names, hidden command lines and error reports shared by the other tools.
    /// LG is static, so every caller in the process writes to the same log.
    /// </summary>
    public static class OSTools
    {
        public static wqLog LG;

        /// <summary>
        /// Writes the report to LG when it is set, then sends it to Bugsnag as wqLog.LogBugSnag
        /// does.
        /// </summary>
        public static void LogErrBugSnag(string FileName, string ErrCode, string Msg, string Detail, Exception ex, string Extra = "")
        {
            string Report = string.Format("{0}: {1}: {2}; {3} {4}", FileName, ErrCode, Msg, Detail, Extra).Trim();
            LG?.WriteLog("ERR: " + Report);
            Bugsnag.Clients.WPFClient.Notify(new Exception(Report, ex));
        }

        public static string MachineName(bool AttachBackSlash)
        {
            return Environment.MachineName + (AttachBackSlash ? "\\" : "");
        }

        /// <summary>
        /// A service runs under its own account, so the name of the user logged on to the machine
        /// is asked of WMI, without its domain. Where WMI gives none, the current account's name is
        /// used.
        /// </summary>
        public static string MachineUserName(bool AttachBackSlash)
        {
            string UserName = Environment.UserName;
            try
            {
                UserName = InteractiveUserName() ?? UserName;
            }
            catch (Exception ex)
            {
                LG?.WriteLog("MachineUserName: " + ex.Message);
            }
            return UserName + (AttachBackSlash ? "\\" : "");
        }

        private static string InteractiveUserName()
        {
            using (var Searcher = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem"))
            {
                foreach (ManagementBaseObject MO in Searcher.Get())
                {
                    // For example, "PC01\alice" gives "alice".
                    if (MO["UserName"] is string Name && Name != "")
                        return Name.Substring(Name.LastIndexOf('\\') + 1);
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the command line hidden through cmd.exe /c. If the process is not awaited, it
        /// sleeps WaitTime ms instead; a value of 0 or less skips the sleep.
        /// </summary>
        public static void RunCommand(string command, bool WaitForExit, int WaitTime)
        {
            LG?.WriteLog("RunCommand: " + command);
            Process pStart = new Process();
            pStart.StartInfo.FileName = "cmd.exe";
            pStart.StartInfo.Arguments = "/c " + command;
            pStart.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            pStart.StartInfo.CreateNoWindow = true;
            pStart.Start();
            if (WaitForExit)
            {
                pStart.WaitForExit();
            }
            else
            {
                if (WaitTime > 0)
                    Thread.Sleep(WaitTime);
            }
        }
    }
}
