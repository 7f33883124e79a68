using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using DalriRenLibrary.Library.DalriRen;

namespace DalriRenLibrary
{
    public static class vpn
    {
        const string AppName = "DalriRen";

        /// <summary>
        /// The tunnel is up when the product's own adapter is up, or when SelmeVik has left its
        /// marker in the user's data folder.
        /// </summary>
        public static bool isConnected()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(a => a.OperationalStatus == OperationalStatus.Up && a.Name.Contains(AppName))
                || File.Exists(Storage.UserDataFolder + "\\wgtextfile.txt");
        }

        /// <summary>
        /// Removes the tunnel's TAP adapters with the first device tool shipped in Resources; with
        /// none there, nothing is removed.
        /// </summary>
        public static void DelNIC_VPN()
        {
            foreach (string Tool in new[] { "Resources\\tapinstall.exe", "Resources\\devcon.exe" })
            {
                // Joined with or without a trailing separator: a service's base ends with one on
                // Windows, not under mono-service.
                string ToolPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Tool);
                if (!File.Exists(ToolPath)) continue;
                Administrator.vADMIN?.wqLG.WriteLog("DelNIC_VPN(): " + ToolPath + " remove tap0901");
                Process.Start(new ProcessStartInfo(ToolPath, "remove tap0901") { WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true }).WaitForExit();
                return;
            }
            Administrator.vADMIN?.wqLG.WriteLog("DelNIC_VPN(): no device tool in Resources");
        }
    }
}
