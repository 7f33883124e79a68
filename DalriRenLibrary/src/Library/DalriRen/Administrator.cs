using System.Diagnostics;
using AdminTools;

namespace DalriRenLibrary.Library.DalriRen
{
    /// <summary>
    /// The privileged operations the service runs for the app. vADMIN is set by the service before
    /// any of them. The firewall is driven through netsh, and the is… queries answer from what
    /// these calls last did.
    /// </summary>
    public static class Administrator
    {
        public static VPNAdmin vADMIN;

        private static bool DalriRenAllowed;
        private static bool InternetClosed;

        public static void netsh(string command)
        {
            vADMIN.wqLG.WriteLog("netsh " + command);
            vADMIN.NICmgr.RunNETSH(command, true);
        }

        /// <summary>
        /// Starts the command's program itself, with no shell between: the first word, quoted where
        /// it holds spaces, is the program and the rest its arguments, so the caller's text cannot
        /// join a second command or redirect into a file. The call waits for the program to end.
        /// </summary>
        public static void shell(string command)
        {
            string Command = command.Trim();
            int End = Command.StartsWith("\"") ? Command.IndexOf('"', 1) + 1 : Command.IndexOf(' ');
            if (End <= 0) End = Command.Length;
            vADMIN.wqLG.WriteLog("shell " + Command);
            using (Process P = Process.Start(new ProcessStartInfo(Command.Substring(0, End).Trim('"'), Command.Substring(End).Trim()) { UseShellExecute = false, CreateNoWindow = true }))
            {
                P.WaitForExit();
            }
        }

        public static void killProcess(string processname)
        {
            new SystemTools { wqLG = vADMIN.wqLG }.KillAllProcessByName(processname);
        }

        /// <summary>
        /// Lets DalriRen.exe, beside the running program, through the kill switch.
        /// </summary>
        public static void allowdalriren()
        {
            netsh(AllowRule("DalriRen", vADMIN.RegInfo.CurrentInstallPath + "\\DalriRen.exe"));
            DalriRenAllowed = true;
        }

        public static bool isallowdalriren()
        {
            return DalriRenAllowed;
        }

        /// <summary>
        /// The kill switch: all traffic that no allow rule names is blocked.
        /// </summary>
        public static void closeInternet()
        {
            netsh("advfirewall set allprofiles firewallpolicy blockinbound,blockoutbound");
            InternetClosed = true;
        }

        /// <summary>
        /// Restores Windows' default policy.
        /// </summary>
        public static void openInternet()
        {
            netsh("advfirewall set allprofiles firewallpolicy blockinbound,allowoutbound");
            InternetClosed = false;
        }

        public static bool iscloseInternet()
        {
            return InternetClosed;
        }

        public static void closetcpudp()
        {
            netsh("advfirewall firewall add rule name=\"DalriRen TCP\" dir=out action=block protocol=TCP");
            netsh("advfirewall firewall add rule name=\"DalriRen UDP\" dir=out action=block protocol=UDP");
        }

        public static void opentcpudp()
        {
            netsh("advfirewall firewall delete rule name=\"DalriRen TCP\"");
            netsh("advfirewall firewall delete rule name=\"DalriRen UDP\"");
        }

        /// <summary>
        /// Lets the tunnel's own programs in Resources through the kill switch.
        /// </summary>
        public static void openVPN()
        {
            foreach (string Program in new[] { "openvpn.exe", "openvpnserv.exe" })
            {
                netsh(AllowRule("DalriRen VPN", vADMIN.RegInfo.CurrentInstallPath + "\\Resources\\" + Program));
            }
        }

        private static string AllowRule(string Name, string Program)
        {
            return string.Format("advfirewall firewall add rule name=\"{0}\" dir=out action=allow program=\"{1}\" enable=yes", Name, Program);
        }

        public static void PrepareTapDriver()
        {
            SystemTools ST = new SystemTools { wqLG = vADMIN.wqLG };
            if (!ST.isTapDriverInstalled())
            {
                vADMIN.wqLG.WriteLog("PrepareTapDriver(): " + ST.InstallTAPDriver(false));
            }
        }
    }
}
