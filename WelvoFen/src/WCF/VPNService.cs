/*
 * Hosts a single WCF service object that runs privileged network tasks for a client: it edits the
 * hosts file, adds host routes, keeps split-tunneling flags, and passes firewall, adapter, shell
 * and process commands on to the DalriRen administrator. The constructor builds a shared logger
 * (vADMIN.wqLG), hands it to the static loggers of the helper classes, sets the file paths, and
 * reads the registry. Hosts-file methods share one HostFileController in HFC, which HFC_Ready
 * creates and loads on first use. Most public methods log their call and catch exceptions, so the
 * client gets a default value rather than a fault.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Windows.Threading;
using Bugsnag;
using Microsoft.Win32;
//
using PelreLix;
using AdminTools;
using System.Net.Sockets;

namespace WelvoFen.WCF
{
    /// <summary>
    /// One instance serves every call, and calls are not marshalled to a synchronization context,
    /// so all callers share the fields below.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = false)]

    public class VPNService : QUARIRIXService, IDisposable
    {
        #region ------------------------------- BUGSNAG -------------------------------
        /// <summary>
        /// Set once by Dispose(bool), so a second Dispose call does nothing.
        /// </summary>
        private bool disposedValue;
        #endregion  //  BUGSNAG 
        //
        private void LogBugSnag(string Msg, Exception ex)
        {
            // The outer message, the exception message and the full ToString text (which carries
            // the stack trace) go into a new Exception, so the report holds the original details
            // only as text. The same text also goes to the log when vADMIN exists.
            string exMsg = "winService:: " + Msg + "; " + ex.Message + "; " + ex.ToString();
            Bugsnag.Clients.WPFClient.Notify(new Exception(exMsg));
            vADMIN?.wqLG.WriteLog(exMsg);
        }

        /// <summary>
        /// Only flips the flag; no resources are released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {  //
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Tells the runtime not to run a finalizer for this object once Dispose has run.
            GC.SuppressFinalize(this);
        }
        //
        #region ------------------------------- PIPE -------------------------------
        private const string QUARIRIXPipeName2 = "QUARIRIXPipe2";
        #endregion 
        //
        private string OSDriveLetter = Environment.GetEnvironmentVariable("SystemDrive");
        private string AppDataFolder = "";                                          // will be set in the constructor below 
        /// <summary>
        /// Stays null until HFC_Ready runs. Each hosts-file method checks for null and calls
        /// HFC_Ready first.
        /// </summary>
        public AdminTools.HostFileController HFC;
        private string MachineName = "";
        private string MachineUserName = "";
        private string LogFileName = "";
        private string ln = Environment.NewLine;
        /// <summary>
        /// Built from the system directory, e.g. a System32 folder gives
        /// System32\drivers\etc\hosts.
        /// </summary>
        private string HostFileName = Environment.SystemDirectory + "\\drivers\\etc\\hosts";
        private string XMLFileName = "";

        #region SPLIT TUNNELING
        //
        private AdminTools.VPNAdmin vADMIN;
        /// <summary>
        /// Created with an empty argument at field initialization. The constructor sets its XML and
        /// hosts file paths before any split-tunnel call can reach it.
        /// </summary>
        private AdminTools.SplitTunnelingController STC = new AdminTools.SplitTunnelingController("");
        /// <summary>
        /// Gateway appended to every "route add" command; it is set only through SetDefaultGateWay.
        /// </summary>
        private string GateWayIP1;
        /// <summary>
        /// Nullable, so they read null until the matching _SET method runs once.
        /// </summary>
        private bool? SplitTunnelingStatus, SplitTunnelingByPassStatus;
        #endregion

        /// <summary>
        /// MakeLog is static and is initialized before any instance exists, so here it is true and
        /// PauseLogWriting starts false.
        /// </summary>
        private bool PauseLogWriting = !MakeLog;    // for public release

        private bool IsReady = false;
        public static DispatcherTimer OpenVpnLogs { get; } = new DispatcherTimer();
        //
        private static bool MakeLog = true;
        //

        #region CONSTRUCTOR

        public VPNService()
        {
            // some local data
            MachineName = AdminTools.OSTools.MachineName(true);
            MachineUserName = AdminTools.OSTools.MachineUserName(AttachBackSlash: false);
            AppDataFolder = OSDriveLetter + @"\Users\" + MachineUserName + @"\AppData\Local\DalriRen";
            LogFileName = AppDataFolder + "\\QUARIRIX_Service.LOG";

            // init vADMIN
            vADMIN = new AdminTools.VPNAdmin(LogFileName, UsePrivateLogFile: true, PauseLogWriting, AppDataFolder);
            //
            DalriRenLibrary.Library.DalriRen.Administrator.vADMIN = vADMIN;
            // The static loggers of the helper classes point at the same log object, so their
            // output lands in this service's log file. vADMIN must exist first.
            OSTools.LG = vADMIN.wqLG;
            SplitTunnelingController.LG = vADMIN.wqLG;
            // XMLFileName keeps a copy of this path for SaveIPList and LoadIPList, which pass it
            // to HFC instead of STC.
            STC.XMLFileName = AppDataFolder + "\\IPList.xml";
            XMLFileName = STC.XMLFileName;
            STC.HostFileName = this.HostFileName;

            vADMIN.wqLG.WriteLog("STARTING WINDOWS SERVICE");

            // A failed read is both logged and reported through the logger's LogBugSnag. A
            // successful read has its values written to the log.
            if (!vADMIN.RegInfo.ReadRegistry(FillInStruct: true))
            {
                vADMIN.wqLG.WriteLogS(vADMIN.RegInfo.RegErrMsg);        // it is VERY important to show this IN CASE it fails for anyone
                vADMIN.wqLG.LogBugSnag(vADMIN.RegInfo.RegErrMsg);
            }
            else { vADMIN.RegInfo.LogRegistryData(); }          // there can be no log file at this point, and it is VERY important to attempt it

            vADMIN.wqLG.WriteLog("");
            vADMIN.wqLG.WriteLog("  LogFileName: " + LogFileName);
            vADMIN.wqLG.WriteLog("AppDataFolder: " + AppDataFolder);
            vADMIN.wqLG.WriteLog("---------------------------------------------");
            // Set as the constructor's last step. Nothing resets it, so any instance a client
            // reaches reports true.
            IsReady = true;
        }
        #endregion

        #region SPLIT TUNNELING 
        #region Testing
        //
        public void TestPipe1(string msg)
        {
            // Only writes the message to the log; used to check that calls arrive through the
            // pipe.
            vADMIN?.wqLG.WriteLog("SERVICE: 2 TestPipe1(): " + msg);
        }
        #endregion
        #region NEW SPLIT TUNNEL FUNCTIONS
        /// <summary>
        /// These split-tunnel methods pass straight through to STC. Any exception is logged with
        /// its message and not rethrown, so the caller cannot tell the call failed.
        /// </summary>
        public void LoadSavedURLs()
        {
            // Writes True or False, showing whether STC is null.
            vADMIN?.wqLG.WriteLog(string.Format("SERVICE: LoadSavedURLs START: {0}", STC == null));
            try { STC.LoadSavedURLs(); }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("  ERR:LoadSavedURLs(): " + ex.Message); }
        }
        public void HostFile_Clear()
        {
            try
            {
                vADMIN?.wqLG.WriteLog("SERVICE: HostFile_Clear");
                STC.HostFile_Clear();
            }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("  ERR:HostFile_Clear(): " + ex.Message); }
        }
        public void HostFile_AddSavedURLs()
        {
            vADMIN?.wqLG.WriteLog("SERVICE: HostFile_AddSavedURLs");
            try { STC.HostFile_AddSavedURLs(); }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("  ERR:HostFile_AddSavedURLs(): " + ex.Message); }
        }
        //
        public void RemoveURL(string URL)
        {
            vADMIN?.wqLG.WriteLog("SERVICE: RemoveURL");
            try { STC.RemoveURL(URL); }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("  ERR:RemoveURL(" + URL + "): " + ex.Message); }
        }
        public void URL_Add(string strURL)
        {
            vADMIN?.wqLG.WriteLog("SERVICE: URL_Add(" + strURL + ")");
            try { STC.URL_Add(strURL); }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("  ERR:URL_Add(" + strURL + "): " + ex.Message); }
        }
        #endregion

        /// <summary>
        /// Logs the flag and returns it.
        /// </summary>
        public bool LogSericeStatus()
        {
            vADMIN.wqLG.WriteLog(string.Format("SERVICE: Service is ready: {0}", IsReady));
            return IsReady;
        }

        /// <summary>
        /// Ignores both arguments and only logs.
        /// </summary>
        public void ReadyXML(string LogFilePath, string XMLPath)
        {
            vADMIN.wqLG.WriteLog("SERVICE: ReadyXML (not in use)");
        }

        public string GetLogFileName()
        {
            vADMIN.wqLG.WriteLog("SERVICE: GetLogFileName (not in use)");
            // Returns "" instead of null.
            return (LogFileName == null) ? "" : LogFileName;
        }

        /// <summary>
        /// A null strIP clears the gateway. A string that does not parse as an IP is ignored, and
        /// the earlier value stays. For example, "abc" changes nothing, while an IPv4 or IPv6
        /// string is stored as given.
        /// </summary>
        public void SetDefaultGateWay(string strIP)
        {
            vADMIN?.wqLG.WriteLog("SERVICE: SetDefaultGateWay '" + strIP + "'");
            if (LogFileName == "") return;
            if (strIP != null && !IPAddress.TryParse(strIP, out _)) return;
            GateWayIP1 = strIP;
        }
        #region ADD TO OR REMOVE FROM HOST FILE

        //
        public void ClearQUARIRIXEntries(string TmpLogFileName)
        {
            // TmpLogFileName only shows up in the log. The entries are cleared through HFC, which
            // is created first if needed.
            vADMIN.wqLG.WriteLog("SERVICE: ClearQUARIRIXEntries: " + TmpLogFileName);
            vADMIN?.wqLG.WriteLog("ClearQUARIRIXEntries, start");
            if (HFC == null) { vADMIN?.wqLG.WriteLog("   HFC was null"); HFC_Ready(); }
            HFC.ClearQUARIRIXEntries();
            vADMIN?.wqLG.WriteLog("ClearQUARIRIXEntries, done");
        }

        public void LogClear()
        {
            vADMIN.wqLG.WriteLog("SERVICE: LogClear");
            if (LogFileName == "") { return; }
            // A missing file or an empty path means there is nothing to truncate.
            if (!File.Exists(LogFileName)) { return; }
            try
            {
                // Opening the existing file and setting its length to 0 empties it while keeping
                // it in place. Any exception, such as the file being locked, is silently dropped.
                FileStream fs = File.Open(LogFileName, FileMode.Open);
                fs.SetLength(0);
                fs.Close();
            }
            catch (Exception) { }
        }

        private void HFC_Ready()
        {
            vADMIN.wqLG.WriteLog("SERVICE: HFC_Ready");
            // Returns early once the controller exists, so the hosts file is loaded at most once
            // per controller.
            if (HFC != null) { return; }
            HFC = new AdminTools.HostFileController();
            vADMIN.wqLG.WriteLog(" Loading Host File: '" + HostFileName + "'");
            HostFileController.LG = vADMIN.wqLG;
            // If loading throws, the error is reported through LogBugSnag but HFC stays assigned.
            // Later calls skip the load and work with whatever the controller holds.
            try { HFC.LoadFile(HostFileName, 900); }
            catch (Exception ex) { LogBugSnag("HFC_Ready()", ex); }
        }
        //
        public (bool, int, string) IsURLAvailableInHost(string URL)
        {
            // Returns the controller's tuple as is. Only its first two items are logged.
            vADMIN.wqLG.WriteLog("SERVICE: IsURLAvailableInHost");
            if (HFC == null) { HFC_Ready(); }
            (bool, int, string) response = HFC.IsURLAvailableInHost(URL);
            vADMIN?.wqLG.WriteLog(string.Format(" IsURLAvailableInHost(service): {0}, {1}", response.Item1, response.Item2));
            return response;
        }
        /// <summary>
        /// Two paths. An IPv4 literal gets one route and one hosts record, and the method returns
        /// null. A name is resolved to a list of addresses, and each address gets two hosts lines
        /// and a route, after which that list is returned. The hosts file is saved at the end of
        /// either path.
        /// </summary>
        public string[] AddURLToHostFile(string URL, bool ViceVersa)
        {
            vADMIN.wqLG.WriteLog("SERVICE: AddURLToHostFile: '" + URL + "'");
            if (HFC == null) HFC_Ready();
            vADMIN?.wqLG.WriteLog("");
            vADMIN?.wqLG.WriteLog("");
            vADMIN?.wqLG.WriteLog("AddURLToHostFile(): '" + URL + "'");
            // An existing entry is only logged; the method still goes on to add lines.
            if (HFC.IsURLAvailableInHost(URL).Item1) { vADMIN?.wqLG.WriteLog("ERR: URL Already Exist in Host File"); }
            if (HFC == null) HFC_Ready();
            //
            string URL_Choice_1;
            string line;

            // CHECK IF RECIEVED STRING IS AN I.P.
            if (IsURL_IP(URL))
            {
                vADMIN?.wqLG.WriteLog("  AddURLToHostFile(service): URL is an IP: " + URL);
                line = "route add " + URL + " mask 255.255.255.255 " + GateWayIP1;
                vADMIN?.wqLG.WriteLog("    '" + line + "'" + Environment.NewLine);
                AdminTools.OSTools.RunCommand(line, false, 0);
                //
                HFC.Rec_Add(IPAddr: URL, URL: URL, Rem: "# QUARIRIX", RawLine: URL + " " + URL + "  # QUARIRIX",
                            BlankLine: false, HaveIP: true, ViceVersa: false);
                vADMIN?.wqLG.WriteLog("===============================================");
                HFC.SaveHostFile(false);
                vADMIN?.wqLG.WriteLog("==================== end ===========================");
                // Null is returned here as well as for an unresolvable name, so callers cannot
                // tell these two cases apart from the return value alone.
                return null;
            }
            //
            string[] IP_List = null;
            try { IP_List = HFC.IPListOfURL(URL); }
            catch (Exception ex) { vADMIN.wqLG.WriteLog("  IPListOfURL: " + ex.Message); }
            // A resolution failure is logged inside the catch, leaves IP_List null, and ends the
            // method here without touching the hosts file.
            if (IP_List == null) { vADMIN.wqLG.WriteLog("  Err: Invalid URL: " + URL); return null; }
            //
            // URL_Choice_1 is like facebook.com - the problem is: browsing that URL will take you to https://www.facebook.com
            if (!URL.StartsWith("www.")) { URL_Choice_1 = "www." + URL; }
            else { URL_Choice_1 = URL.Replace("www.", ""); }
            //
            vADMIN.wqLG.WriteLog("VPNService.AddURLToHostFile: " + URL);
            vADMIN.wqLG.WriteLog("VPNService.AddURLToHostFile: " + URL_Choice_1);
            vADMIN.wqLG.WriteLog(Environment.NewLine + "   =================== I.P. Received (start) ===================");
            int i = 1;
            foreach (string TmpIP in IP_List) { vADMIN.wqLG.WriteLog($"{i} '{TmpIP}'"); i++; }
            vADMIN.wqLG.WriteLog(Environment.NewLine + "   =================== I.P. Received (done) ===================");
            int n = 1;
            foreach (string StrIP in IP_List)
            {   //
                line = string.Format("{0} {1}  # QUARIRIX {2}", StrIP, URL, n);
                vADMIN.wqLG.WriteLog("   NEW IP: " + line);
                HFC.RawLineAdd(line);
                //
                line = StrIP + " " + URL_Choice_1 + "  # QUARIRIX";
                vADMIN.wqLG.WriteLog("   NEW IP: " + line);
                HFC.RawLineAdd(line);
                // add a route for the new URL
                line = "route add " + StrIP + " mask 255.255.255.255 " + GateWayIP1;
                vADMIN.wqLG.WriteLog("    '" + line + "'" + Environment.NewLine);
                // One route per resolved address, so a name that resolves to three addresses adds
                // three routes.
                AdminTools.OSTools.RunCommand(line, false, 0);
                n++;
            }
            vADMIN.wqLG.WriteLog("----------------------");
            HFC.SaveHostFile(false);
            // The list is returned so the client can see which addresses were mapped.
            return IP_List;
        }
        //
        private bool IsURL_IP(string URL)
        {
            vADMIN.wqLG.WriteLog("SERVICE: IsURL_IP: '" + URL + "'");
            // Only IPv4 counts. "::1" parses, but as InterNetworkV6 it returns false, so
            // AddURLToHostFile treats it as a name to resolve.
            if (IPAddress.TryParse(URL, out IPAddress Address))
            { if (Address.AddressFamily == AddressFamily.InterNetwork) { return true; } }
            return false;
        }
        //
        public bool RemoveURLFromHostFile(string URL)
        {
            vADMIN.wqLG.WriteLog("SERVICE: RemoveURLFromHostFile: '" + URL + "'");
            if (HFC == null) HFC_Ready();
            vADMIN?.wqLG.WriteLog("RemoveURLFromHostFile(): started");
            vADMIN?.wqLG.WriteLog("----------------------");
            // Becomes false only if removing or saving throws; finding no matching entry still
            // returns true.
            bool Removed = true;
            try
            {
                HFC.RemoveByURL2(URL);
                HFC.SaveHostFile(false);
            }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("SERVICE ERROR: RemoveURLFromHostFile(" + URL + "); " + ex.Message + ln + ln + ex.ToString() + ")"); Removed = false; }
            vADMIN?.wqLG.WriteLog("RemoveURLFromHostFile(): done");
            vADMIN?.wqLG.WriteLog("----------------------");
            return Removed;
        }
        //
        public bool IsValidURL(string URL)
        {
            vADMIN.wqLG.WriteLog("SERVICE: IsValidURL: '" + URL + "'");
            if (HFC == null) { HFC_Ready(); }
            vADMIN?.wqLG.WriteLog("  IsValidURL(): " + URL);
            // Validity is decided by the controller; the service only logs the result.
            bool Valid = HFC.IsValidURL(URL);
            vADMIN?.wqLG.WriteLog(string.Format("  IsValidURL(): {0}; {1}", Valid, URL));
            return Valid;
        }
        //
        public void ChangeURL(string URL_Old, string URL_New, bool ViceVersa)
        {   //
            vADMIN.wqLG.WriteLog("SERVICE: ChangeURL");
            if (HFC == null) HFC_Ready();
            vADMIN?.wqLG.WriteLog("  ChangeURL(): start");
            vADMIN?.wqLG.WriteLog("  ----------------------");
            vADMIN?.wqLG.WriteLog("    RemoveByURL2(): " + URL_Old);
            // The old entry is removed and the file saved before the new one is added. A failed
            // add therefore leaves the old name removed.
            HFC?.RemoveByURL2(URL_Old);
            vADMIN?.wqLG.WriteLog("    SaveHostFile():");
            HFC.SaveHostFile(false);
            vADMIN?.wqLG.WriteLog("    AddURLToHostFile(): " + URL_New);
            // Errors from the add are logged and swallowed, so ChangeURL never reports failure.
            try { AddURLToHostFile(URL: URL_New, ViceVersa: ViceVersa); }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("  SERVICE ERROR: ChangeURL(); " + ex.Message + ln + ln + ex.ToString() + ")"); }
            vADMIN?.wqLG.WriteLog("  ChangeURL(): done");
            vADMIN?.wqLG.WriteLog("  ----------------------");
        }
        #endregion
        #region STATUS OF SPLIT TUNNELING
        //
        public void SplitTunnelingStatus_SET(bool value)
        {
            // Held only in memory for the lifetime of the single service instance.
            SplitTunnelingStatus = value;
            vADMIN?.wqLG.WriteLog(string.Format("SERVICE: SplitTunnelingStatus_SET(): {0}", SplitTunnelingStatus));
        }
        public bool? SplitTunnelingStatus_GET()
        {
            vADMIN.wqLG.WriteLog("SERVICE: SplitTunnelingStatus_GET");
            // Null until SplitTunnelingStatus_SET has been called.
            return SplitTunnelingStatus;
        }

        public void SplitTunnelingByPassStatus_SET(bool value)
        {
            vADMIN.wqLG.WriteLog(string.Format("SERVICE: SplitTunnelingByPassStatus_SET: {0}", value));
            SplitTunnelingByPassStatus = value;
        }
        public bool? SplitTunnelingByPassStatus_GET()
        {
            vADMIN.wqLG.WriteLog(string.Format("SERVICE: SplitTunnelingByPassStatus_GET: {0}", SplitTunnelingByPassStatus));
            return SplitTunnelingByPassStatus;
        }

        #endregion
        #region I.P. LIST
        //
        public void SaveIPList()
        {
            vADMIN.wqLG.WriteLog("SERVICE: SaveIPList");
            try
            {
                if (HFC == null) HFC_Ready();
                // Writes the controller's IP list to the XML path fixed in the constructor; errors
                // are only logged.
                HFC.SaveIPList(XMLFileName);
            }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("SERVICE ERROR: SaveIPList(); " + ex.Message + ln + ln + ex.ToString() + ")"); }
        }
        //
        public void LoadIPList()
        {
            vADMIN.wqLG.WriteLog("SERVICE: LoadIPList");
            try
            {
                if (HFC == null) HFC_Ready();
                HFC.LoadIPList(XMLFileName);
            }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("  SERVICE ERROR: LoadIPList(); " + ex.Message + ln + ln + ex.ToString() + ")"); }
        }
        //
        public DataTable GetHostRec()
        {
            vADMIN.wqLG.WriteLog("SERVICE: GetHostRec");
            try
            {
                if (HFC == null) HFC_Ready();
                // Hands back the controller's DataTable itself. It returns null only if creating
                // the controller throws.
                return HFC.mTBL.TBL;
            }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("SERVICE ERROR: GetHostRec(); " + ex.Message + ln + ln + ex.ToString() + ")"); }
            return null;
        }
        //
        public AdminTools.HostFileController GetHFC_Object()
        {
            vADMIN.wqLG.WriteLog("SERVICE: GetHFC_Object");
            try
            {
                if (HFC == null) HFC_Ready();
                // Returns the shared controller, so the caller and the service work on the same
                // object.
                return HFC;
            }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("SERVICE ERROR: GetHFC_Object(); " + ex.Message + ln + ln + ex.ToString() + ")"); }
            return null;
        }
        #endregion
        #endregion

        #region OS COMMANDS
        //
        public void allowdalriren()
        {
            vADMIN?.wqLG.WriteLog("SERVICE: allowdalriren()");
            try
            {
                // This method and the ones below mostly delegate to the DalriRen administrator and
                // catch exceptions, logging them.
                DalriRenLibrary.Library.DalriRen.Administrator.allowdalriren();
            }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("SERVICE ERROR: allowdalriren(); " + ex.Message + ln + ln + ex.ToString() + ")"); }
        }

        public void closeInternet()
        {
            vADMIN.wqLG.WriteLog("SERVICE: closeInternet");
            try
            {
                DalriRenLibrary.Library.DalriRen.Administrator.closeInternet();
            }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("  SERVICE ERROR: closeInternet(); " + ex.Message + ln + ln + ex.ToString() + ")"); }
        }

        public void closetcpudp()
        {
            vADMIN.wqLG.WriteLog("SERVICE: closetcpudp");
            // No try block, so an exception from the administrator reaches the caller.
            DalriRenLibrary.Library.DalriRen.Administrator.closetcpudp();
        }

        /// <summary>
        /// Both Connect and Disconnect return true without doing any work.
        /// </summary>
        public bool Connect(Server server) { return true; }

        public bool Disconnect () { return true;}

        public bool isallowdalriren()
        {
            vADMIN.wqLG.WriteLog("SERVICE: isallowdalriren");
            try
            {
                // An exception makes this report false, the same as a real "not allowed" answer.
                return DalriRenLibrary.Library.DalriRen.Administrator.isallowdalriren();
            }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("SERVICE ERROR: isallowdalriren(); " + ex.Message + ln + ln + ex.ToString() + ")"); }
            return false;
        }

        public bool iscloseInternet()
        {
            vADMIN.wqLG.WriteLog("SERVICE: iscloseInternet");
            try
            {
                return DalriRenLibrary.Library.DalriRen.Administrator.iscloseInternet();
            }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("SERVICE ERROR: iscloseInternet(); " + ex.Message + ln + ln + ex.ToString() + ")"); }
            return false;
        }

        public void netsh(string command)
        {
            vADMIN.wqLG.WriteLog("SERVICE: netsh(" + command + ")");
            // A client's command runs only in the contexts the service itself drives: the firewall and the adapters.
            string Context = (command ?? "").Trim().Split(' ')[0].ToLowerInvariant();
            // Only the first word of the command, lowercased, is checked. "  AdvFirewall set
            // allprofiles ..." passes as "advfirewall", while "wlan show" or a null command
            // (treated as "") is logged and dropped.
            if (Context != "advfirewall" && Context != "interface") { vADMIN.wqLG.WriteLog("SERVICE ERROR: netsh(" + command + "); context not allowed"); return; }
            try
            {
                DalriRenLibrary.Library.DalriRen.Administrator.netsh(command);
            }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("SERVICE ERROR: netsh(" + command + "; " + ex.Message + ln + ln + ex.ToString() + ")"); }
        }

        public void RegKeyWG()
        {
            vADMIN?.wqLG.WriteLog("SERVICE: RegKeyWG()");
            try
            {
                // The same value, 1, is written under SOFTWARE in both the 32-bit and the 64-bit
                // registry views, creating the subkey if it is missing.
                using (var HKLM32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var Software32 = HKLM32.OpenSubKey(@"SOFTWARE\", true))
                using (var WireGuard32 = Software32.CreateSubKey("WireGuard"))
                    WireGuard32.SetValue("DangerousScriptExecution", 1);

                //
                using (var HKLM64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var Software64 = HKLM64.OpenSubKey(@"SOFTWARE\", true))
                using (var WireGuard64 = Software64.CreateSubKey("WireGuard"))
                    WireGuard64.SetValue("DangerousScriptExecution", 1);
            }
            catch (TimeoutException)
            {
                vADMIN?.wqLG.WriteLog("ERR: TimeoutException -> RegKeyWG()");
                // On a timeout the service is recreated, and any error from that attempt is
                // discarded.
                try { DalriRenLibrary.App.Settings.ReCreateService(); } catch (Exception) { }
            }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("SERVICE ERROR: RegKeyWG(); " + ex.Message + ln + ln + ex.ToString() + ")"); }
        }

        public void shell(string command)
        {
            vADMIN?.wqLG.WriteLog("SERVICE: shell('" + command + "')");
            try
            {
                // The command is passed on unchanged. A timeout triggers the same service
                // recreation as in RegKeyWG.
                DalriRenLibrary.Library.DalriRen.Administrator.shell(command);
            }

            catch (TimeoutException)
            {
                vADMIN?.wqLG.WriteLog("ERR: TimeoutException -> shell()");
                try { DalriRenLibrary.App.Settings.ReCreateService(); } catch (Exception) { }
            }
            catch (Exception ex) { vADMIN?.wqLG.WriteLog("SERVICE ERROR: shell(" + command + "); " + ex.Message + ln + ln + ex.ToString() + ")"); }
        }

        public void killProcess(string processname)
        {
            vADMIN?.wqLG.WriteLog("SERVICE: killProcess('" + processname + "')");
            try
            {
                // Passes the name on unchanged; any failure is logged.
                DalriRenLibrary.Library.DalriRen.Administrator.killProcess(processname);
            }
            catch (Exception ex) { vADMIN.wqLG.WriteLog("  SERVICE ERROR: killProcess(" + processname + "; " + ex.Message + ln + ln + ex.ToString() + ")"); }
        }

        public void openInternet()
        {
            vADMIN.wqLG.WriteLog("SERVICE: openInternet()");
            try
            {
                DalriRenLibrary.Library.DalriRen.Administrator.openInternet();
            }
            catch (Exception ex) { vADMIN.wqLG.WriteLog("SERVICE ERROR: openInternet(); " + ex.Message + ln + ln + ex.ToString() + ")"); }
        }

        public void openVPN()
        {
            vADMIN.wqLG.WriteLog("SERVICE: openVPN");
            try
            {
                DalriRenLibrary.Library.DalriRen.Administrator.openVPN();
            }
            catch (Exception ex) { vADMIN.wqLG.WriteLog("SERVICE ERROR: openVPN(); " + ex.Message + ln + ln + ex.ToString() + ")"); }
        } 

        public void opentcpudp()
        {
            vADMIN.wqLG.WriteLog("SERVICE: opentcpudp");
            try
            {
                DalriRenLibrary.Library.DalriRen.Administrator.opentcpudp();
            }
            catch (Exception ex) { vADMIN.wqLG.WriteLog("SERVICE ERROR: opentcpudp(); " + ex.Message + ln + ln + ex.ToString() + ")"); }
    }

        public void PrepareTapDriver()
        {
            vADMIN?.wqLG.WriteLog("SERVICE: PrepareTapDriver");
            try
            {
                DalriRenLibrary.Library.DalriRen.Administrator.PrepareTapDriver();
            }
            catch (Exception ex) { vADMIN.wqLG.WriteLog("SERVICE ERROR: PrepareTapDriver(); " + ex.Message + ln + ln + ex.ToString() + ")"); }
        }

        /// <summary>
        /// Always returns "Connected", whatever the real connection state is.
        /// </summary>
        public string Status()
        {
            vADMIN?.wqLG.WriteLog("SERVICE: Status");
            return "Connected";
        }
        #endregion
    }
}
