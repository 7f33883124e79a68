using System;
using Microsoft.Win32;

namespace AdminTools
{
    /// <summary>
    /// The values the product's installer and app leave under HKEY_LOCAL_MACHINE\SOFTWARE\DalriRen:
    /// InstallLocation, AppData and NIC_xml (the file that holds the saved DNS servers).
    /// </summary>
    public class RegistryInfo
    {
        public const string KeyName = @"SOFTWARE\DalriRen";

        public wqLog LG;
        public string RegErrMsg;
        public string reg_InstallLocation;
        public string reg_AppData;
        public string reg_NIC_xml;

        /// <summary>
        /// The running program's folder, without a trailing separator.
        /// </summary>
        public string CurrentInstallPath => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        /// <summary>
        /// False, with RegErrMsg set, when the key or one of its values cannot be read. With
        /// FillInStruct the values read are kept in the reg_ fields. With TryOtherView a key missing
        /// from the given view is looked for in the 32-bit view, where a 32-bit installer writes.
        /// </summary>
        public bool ReadRegistry(bool FillInStruct, RegistryView view = RegistryView.Default, bool TryOtherView = false)
        {
            RegErrMsg = null;
            try
            {
                using (RegistryKey Key = OpenKey(view) ?? (TryOtherView ? OpenKey(RegistryView.Registry32) : null))
                {
                    if (Key == null)
                    {
                        RegErrMsg = @"Registry key not found: HKEY_LOCAL_MACHINE\" + KeyName;
                        return false;
                    }
                    string InstallLocation = Key.GetValue("InstallLocation") as string;
                    string AppData = Key.GetValue("AppData") as string;
                    string NIC_xml = Key.GetValue("NIC_xml") as string;
                    if (FillInStruct)
                    {
                        reg_InstallLocation = InstallLocation;
                        reg_AppData = AppData;
                        reg_NIC_xml = NIC_xml;
                    }
                    if (InstallLocation == null || AppData == null || NIC_xml == null)
                    {
                        RegErrMsg = @"Registry values missing under HKEY_LOCAL_MACHINE\" + KeyName + ": InstallLocation, AppData and NIC_xml are needed";
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                RegErrMsg = "Registry read failed: " + ex.Message;
                return false;
            }
            return true;
        }

        private static RegistryKey OpenKey(RegistryView view)
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view).OpenSubKey(KeyName);
        }

        public void LogRegistryData()
        {
            LG.WriteLog("  reg_InstallLocation: " + reg_InstallLocation);
            LG.WriteLog("  reg_AppData: " + reg_AppData);
            LG.WriteLog("  reg_NIC_xml: " + reg_NIC_xml);
            LG.WriteLog("  CurrentInstallPath: " + CurrentInstallPath);
        }
    }
}
