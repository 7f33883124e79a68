using System.IO;

namespace AdminTools
{
    /// <summary>
    /// What the service's parts share: its log, the registry values the installer and the app leave,
    /// and the network adapters with their DNS servers.
    /// </summary>
    public class VPNAdmin
    {
        public wqLog wqLG;
        public RegistryInfo RegInfo;
        public NICManager NICmgr;

        /// <summary>
        /// A private log writes LogFileName; otherwise the shared OSTools log is used where one is
        /// set. AppDataFolder is created, since the log and the saved lists are kept there.
        /// PauseLogWriting sets wqLog.PAUSELOG, which pauses every log's writes unless ForceLog is set.
        /// </summary>
        public VPNAdmin(string LogFileName, bool UsePrivateLogFile, bool PauseLogWriting, string AppDataFolder)
        {
            Directory.CreateDirectory(AppDataFolder);
            wqLG = UsePrivateLogFile || OSTools.LG == null ? new wqLog(LogFileName, false) : OSTools.LG;
            wqLog.PAUSELOG = PauseLogWriting;
            RegInfo = new RegistryInfo { LG = wqLG };
            NICmgr = new NICManager { wqLG = wqLG, LGnic = wqLG };
        }
    }
}
