/*
 * Declares the WCF operations the app calls on WelvoFen: the split-tunnel URL list, hosts-file
 * edits, log control, and the firewall, process and driver calls. Many of them share their names
 * with methods of SplitTunnelingController, HostFileController and Administrator.
 */
using System.Data;
using System.ServiceModel;

namespace WelvoFen.WCF
{
    /// <summary>
    /// The contract the app calls on both endpoints. It extends IVPNService, the same contract under
    /// its older name, so Connect, Disconnect and Status are reached through it too.
    /// </summary>
    [ServiceContract]
    public interface QUARIRIXService : IVPNService
    {
        [OperationContract] void TestPipe1(string msg);
        /// <summary>
        /// SplitTunnelingController's methods of these names load the saved URL list on first use,
        /// and each add or remove writes the list back at once.
        /// </summary>
        [OperationContract] void LoadSavedURLs();
        [OperationContract] void HostFile_Clear();
        [OperationContract] void HostFile_AddSavedURLs();
        [OperationContract] void RemoveURL(string URL);
        [OperationContract] void URL_Add(string strURL);
        [OperationContract] bool LogSericeStatus();
        [OperationContract] void ReadyXML(string LogFilePath, string XMLPath);
        [OperationContract] string GetLogFileName();
        [OperationContract] void SetDefaultGateWay(string strIP);
        [OperationContract] void ClearQUARIRIXEntries(string TmpLogFileName);
        [OperationContract] void LogClear();
        /// <summary>
        /// The tuple has the shape of HostFileController.IsURLAvailableInHost's result (found,
        /// FoundRecords, message); the tests give (true, 1, "ERR") for one match and (false, 0,
        /// "OK") for none.
        /// </summary>
        [OperationContract] (bool, int, string) IsURLAvailableInHost(string URL);
        [OperationContract] string[] AddURLToHostFile(string URL, bool ViceVersa);
        [OperationContract] bool RemoveURLFromHostFile(string URL);
        [OperationContract] bool IsValidURL(string URL);
        [OperationContract] void ChangeURL(string URL_Old, string URL_New, bool ViceVersa);
        [OperationContract] void SplitTunnelingStatus_SET(bool value);
        [OperationContract] bool? SplitTunnelingStatus_GET();
        [OperationContract] void SplitTunnelingByPassStatus_SET(bool value);
        [OperationContract] bool? SplitTunnelingByPassStatus_GET();
        [OperationContract] void SaveIPList();
        [OperationContract] void LoadIPList();
        [OperationContract] DataTable GetHostRec();
        [OperationContract] AdminTools.HostFileController GetHFC_Object();
        [OperationContract] void allowdalriren();
        [OperationContract] void closeInternet();
        [OperationContract] void closetcpudp();
        /// <summary>
        /// Administrator's methods of these names answer from flags set by its own earlier calls,
        /// not by reading the firewall.
        /// </summary>
        [OperationContract] bool isallowdalriren();
        [OperationContract] bool iscloseInternet();
        /// <summary>
        /// Both take whole command text. Administrator.shell starts the first word as the program
        /// with no shell between, so the text cannot chain a second command.
        /// </summary>
        [OperationContract] void netsh(string command);
        [OperationContract] void RegKeyWG();
        [OperationContract] void shell(string command);
        [OperationContract] void killProcess(string processname);
        [OperationContract] void openInternet();
        [OperationContract] void openVPN();
        [OperationContract] void opentcpudp();
        [OperationContract] void PrepareTapDriver();
    }
}
