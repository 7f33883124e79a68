using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using AdminTools;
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
                string ToolPath = AppDomain.CurrentDomain.BaseDirectory + Tool;
                if (!File.Exists(ToolPath)) continue;
                OSTools.RunCommand("\"" + ToolPath + "\" remove tap0901", true, 0);
                return;
            }
            Administrator.vADMIN?.wqLG.WriteLog("DelNIC_VPN(): no device tool in Resources");
        }
    }
}
