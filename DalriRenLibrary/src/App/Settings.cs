using AdminTools;
using DalriRenLibrary.Library.DalriRen;

namespace DalriRenLibrary.App
{
    public static class Settings
    {
        /// <summary>
        /// Stops and deletes the WelvoFen service, then installs it again from WelvoFen.exe in the
        /// running program's folder.
        /// </summary>
        public static void ReCreateService()
        {
            SystemTools ST = new SystemTools { wqLG = Administrator.vADMIN.wqLG };
            ST.StopAndDeleteServices();
            ST.InstallService(Administrator.vADMIN.RegInfo.CurrentInstallPath + "\\WelvoFen.exe");
        }
    }
}
