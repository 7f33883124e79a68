/*
 * Collects the running network adapters into two linked tables: dtNICMaster holds one row per
 * adapter, and dtNICDetail holds one row per DNS server, keyed by adapter ID and DNSIndex. The
 * rest of the class uses that snapshot to rewrite DNS settings through netsh. AddNIC fills the
 * tables from the live system and from isDNSAuto. SaveDS and LoadDS move the snapshot to and from
 * an XML file so it can outlive the process. The DNS_* methods run netsh commands at once through
 * RunNETSH, while the Script_* methods write equivalent commands to a file. wqLG is not set by the
 * constructor and must be assigned before AddNIC or SaveDS runs.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Threading;

namespace AdminTools
{
    [Serializable]
    public class NICManager : IDisposable
    {
        #region --- Variables ---

        /// <summary>
        /// One row per recorded adapter, keyed on ID; every netsh command built from it addresses
        /// the adapter by its Name column.
        /// </summary>
        public DataTable dtNICMaster;
        /// <summary>
        /// DNS servers per adapter; DNSIndex is the 1-based position the server had in the
        /// adapter's list when it was read.
        /// </summary>
        public DataTable dtNICDetail;
        /// <summary>
        /// Holds both tables so SaveDS and LoadDS write and read them together as one XML document.
        /// </summary>
        private DataSet DSet;
        /// <summary>
        /// Set by LogNIC to the log it last wrote to.
        /// </summary>
        public wqLog LGnic;
        /// <summary>
        /// Receives the progress and error lines from AddNIC and SaveDS.
        /// </summary>
        public wqLog wqLG;

        private bool disposedValue = false;        // To detect redundant calls
        #endregion

        #region --- IDisposable Support ---

        /// <summary>
        /// Only records that disposal happened; the class holds no handles, and each process it
        /// starts is disposed inside RunCommand or RunNETSH.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region --- Properties ---

        /// <summary>
        /// Milliseconds to sleep after starting a process when the caller does not wait for it to
        /// exit; 0 or less skips the sleep.
        /// </summary>
        public int WaitTime { get; set; }
        public bool ApplyWait { get; set; }

        #endregion

        #region --- Constructor ---
        /// <summary>
        /// Both tables join DSet before their columns are built, and the pause between
        /// fire-and-forget processes defaults to 300 ms.
        /// </summary>
        public NICManager()
        {
            dtNICMaster = new DataTable("dtNICMaster");  // NIC Information - ID, Name, Description, Protected, DNS Auto
            dtNICDetail = new DataTable("dtNICDetail");  // DNS entries (marked with DNSIndex)
            DSet = new DataSet("NICDS");
            DSet.Tables.Add(dtNICMaster);
            DSet.Tables.Add(dtNICDetail);
            this.WaitTime = 300;
            this.ApplyWait = true;
            // Must run before any row is added, because AddRec_Master, AddRec_Detail and every
            // Select filter rely on these columns and keys.
            CreateTableStructure();
        }
        #endregion

        #region --- Add NIC ---

        const string AppName = "DalriRen";
        public static string MsgNIC = "";
        /// <summary>
        /// Returns false only when no adapter passes the filter, and true otherwise, even if
        /// reading every adapter failed, because those failures are only logged. Rows are never
        /// removed here, so call Clear first for a fresh snapshot.
        /// </summary>
        public bool AddNIC()
        {
            MsgNIC = "";

            // Keeps adapters that are up, whose name lacks AppName and whose description contains
            // none of the four excluded texts.
            List<NetworkInterface> Adapters = new List<NetworkInterface>((from a in NetworkInterface.GetAllNetworkInterfaces()
                                                                         where a.OperationalStatus == OperationalStatus.Up
                                                                         && !a.Name.Contains(AppName)
                                                                         && !a.Description.Contains("TAP-Windows")
                                                                         && !a.Description.Contains("VMware Virtual Ethernet Adapter")
                                                                         && !a.Description.Contains("Tunneling")
                                                                         && !a.Description.Contains("Software Loopback Interface")
                                                                         select a).ToList());

            if (Adapters.Count == 0)
            {
                OSTools.LogErrBugSnag("AdminTools\\NICManager.cs", "NICMgr-1", "No Network Hardware Found", "", null, "");
                return false;
            }

            // Lists every kept adapter, numbered from 1, before any of them is read.
            wqLG.WriteLog(string.Format("NIC Found: {0}", Adapters.Count));
            wqLG.WriteLog("--------------");
            int X = 1;
            foreach (var Adapter in Adapters)
            {
                wqLG.WriteLog(string.Format("  {0}: {1}, {2}; {3}", X++, Adapter.Id, Adapter.Description, Adapter.Name));
            }
            wqLG.WriteLog("--------------");

            foreach (var Adapter in Adapters)
            {
                try
                {
                    var IPProps = Adapter.GetIPProperties();
                    // Only adapters with an IPv4 interface index above 1 are recorded; any
                    // exception while reading the properties is caught below and that adapter is
                    // skipped.
                    if (IPProps.GetIPv4Properties().Index > 1)
                    {
                        // IsProtected is always stored as false here; AddRec_Master skips the
                        // adapter if a row with the same Name already exists.
                        AddRec_Master(Adapter.Id, Adapter.Name, Adapter.Description, false, isDNSAuto(Adapter.Id));
                        wqLG.WriteLog("  " + Adapter.Name + "; " + Adapter.Description);

                        var DNSAddr = IPProps.DnsAddresses;
                        // Starts at 1 so the stored order matches the 1-based index that the
                        // restore commands pass to netsh.
                        int DNSIndex = 1;
                        foreach (IPAddress DNS in DNSAddr)
                        {
                            // The flag is set only on adapters whose name lacks the excluded text,
                            // but the address is recorded either way.
                            if (DNS.ToString() == "10.8.8.8" && Adapter.Name.Contains("VMware Network Adapter") == false)
                            {
                                MsgNIC = "Found 10.8.8.8";
                                wqLG.WriteLog("   *DNS Found");
                            }
                            // An exact repeat of ID, index and value is skipped by AddRec_Detail.
                            AddRec_Detail(Adapter.Id, DNSIndex, DNS.ToString());
                            DNSIndex++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Written to the local log and reported, and then the loop continues with the
                    // next adapter.
                    wqLG.WriteLog("Error while reading network card: " + Adapter.Description + "; " + ex.Message);
                    OSTools.LogErrBugSnag("AdminTools\\NICManager.cs", "NICMgr-2", "Error while reading network card: " + Adapter.Description, ex.Message, ex, "");
                }

            }
            return true;
        }

        #endregion

        /// <summary>
        /// Empties both tables but keeps their columns and keys, so AddNIC or LoadDS can refill
        /// them.
        /// </summary>
        public void Clear()
        {
            DSet.Tables["dtNICMaster"].Rows.Clear();
            DSet.Tables["dtNICDetail"].Rows.Clear();
            DSet.Tables["dtNICMaster"].AcceptChanges();
            DSet.Tables["dtNICDetail"].AcceptChanges();
        }

        /// <summary>
        /// Static path of the last save SaveDS wrote or attempted; after a failed first write it
        /// holds the temp-folder path.
        /// </summary>
        public static string NICListXMLFileName;

        /// <summary>
        /// Returns true when either the given path or the temp-folder fallback is written. For
        /// example, if dir\nics.xml cannot be written, the temp folder path plus nics.xml is tried,
        /// and NICListXMLFileName keeps that second path.
        /// </summary>
        public bool SaveDS(string FileName)
        {
            NICListXMLFileName = FileName;
            try
            {
                // A failure to delete the old file also sends control to the fallback path.
                if (File.Exists(FileName))
                    File.Delete(FileName);
                // Marks all rows as unchanged before writing; WriteXml with no mode writes the
                // data without a schema.
                DSet.AcceptChanges();
                DSet.WriteXml(FileName);
                return true;
            }
            catch (Exception ex)
            {
                // GetTempPath ends with a directory separator, so plain concatenation yields a
                // file inside the temp folder.
                NICListXMLFileName = Path.GetTempPath() + Path.GetFileName(FileName);
                wqLG.WriteLogS("Error saving '" + FileName + "', trying other location at '" + NICListXMLFileName + "'");

                wqLG.LogBugSnag(string.Format("Error saving '{0}', trying other location at '{1}'{2}{3}{4} {5} ", FileName, NICListXMLFileName, ex.Message, Environment.NewLine, Environment.NewLine, ex));

                try
                {
                    // The fallback write has no delete step before it.
                    DSet.WriteXml(NICListXMLFileName);
                    return true;
                }
                catch (Exception ex2)
                {
                    wqLG.WriteLogS("Err-1: NIC Info: " + ex2.Message);
                    wqLG.WriteLogS(string.Format("Err-2: NIC Info: {0}", ex2));

                    wqLG.LogBugSnag(string.Format("NICManager.SaveDS: DSet.WriteXml(FileName):- {0}{1}{2} {3}", ex.Message, Environment.NewLine, Environment.NewLine, ex2));


                    // Both writes failed, and both errors have already been logged and reported.
                    return false;
                }
            }
        }

        /// <summary>
        /// The saved file carries no schema, so reading relies on the columns and keys the
        /// constructor built.
        /// </summary>
        public void LoadDS(string FileName)
        {
            DSet.ReadXml(FileName);
        }

        /// <summary>
        /// Writes one line per recorded adapter that removes all of its DNS servers. With
        /// DeleteOldFile false, lines are appended to any existing file. The lines have no netsh
        /// prefix, unlike Script_UnProtectDNS.
        /// </summary>
        public void Script_ClearDNS(string FileName, bool DeleteOldFile)
        {
            if (DeleteOldFile)
                if (System.IO.File.Exists(FileName))
                    System.IO.File.Delete(FileName);

            string Msg = "";
            using (var file = new StreamWriter(@FileName, true))
            {
                foreach (DataRow dr in this.dtNICMaster.Rows)
                {

                    Msg = string.Format(@"interface ip delete dns name=""{0}"" address=all", dr["Name"]);
                    file.WriteLine(Msg);
                }
            }
        }
        /// <summary>
        /// An empty IPAddr becomes 10.8.8.8. For each adapter it writes a delete-all line, a blank
        /// line and an add line that puts IPAddr at index 1, so each adapter is left with that
        /// single server.
        /// </summary>
        public void Script_ProtectDNS(string IPAddr, string FileName, bool DeleteOldFile)
        {
            if (IPAddr == "")
                IPAddr = "10.8.8.8";

            if (DeleteOldFile)
                if (File.Exists(FileName))
                    File.Delete(FileName);

            using (StreamWriter file = new StreamWriter(@FileName, true))
            {
                var Msg = "";
                foreach (DataRow dr in dtNICMaster.Rows)
                {
                    Msg = string.Format(@"interface ip delete dns name=""{0}"" address=all", dr["Name"]);
                    file.WriteLine(Msg);
                    file.WriteLine("");
                    Msg = string.Format(@"interface ip add dns name=""{0}"" addr={1} index=1", dr["Name"], IPAddr);
                    file.WriteLine(Msg);

                }
            }
        }
        /// <summary>
        /// Writes full netsh command lines that restore each adapter's recorded servers, renumbered
        /// 1, 2, 3 in DNSIndex order. For example, stored indexes 1 and 3 are written as index=1
        /// and index=2.
        /// </summary>
        public void Script_UnProtectDNS(string FileName, bool DeleteOldFile)
        {
            if (DeleteOldFile)
            {
                if (File.Exists(FileName))
                    File.Delete(FileName);
            }

            string Msg = "";
            using (StreamWriter m = new StreamWriter(@FileName, true))
            {
                // The file starts with a label and a two-second timeout, so the restore commands
                // run after that pause.
                m.WriteLine(":Loop");
                m.WriteLine("timeout 2");

                foreach (DataRow dr_NIC in this.dtNICMaster.Rows)
                {
                    int DNSIndex = 1;
                    Msg = string.Format("netsh interface ip delete dns name=\"{0}\" address=all", dr_NIC["Name"]); m.WriteLine(Msg);
                    // Selects this adapter's detail rows by ID, sorted by DNSIndex.
                    foreach (DataRow dr in this.dtNICDetail.Select(string.Format("ID = '{0}'", dr_NIC["ID"]), "DNSIndex"))
                    {
                        Msg = string.Format("netsh interface ip add dns name=\"{0}\" addr={1} index={2}", dr_NIC["Name"], dr["DNSValue"], DNSIndex);
                        m.WriteLine(Msg); DNSIndex += 1;
                    }
                }
                // The last command deletes the script file itself after the restore lines have
                // run.
                string SCR = @"Del """ + FileName + @"""";
                m.WriteLine(SCR);
            }
        }


        /// <summary>
        /// Writes each adapter's name and its servers, numbered from 1 in DNSIndex order, each
        /// block between start and end markers, and keeps LG in LGnic.
        /// </summary>
        public void LogNIC(wqLog LG)
        {
            LGnic = LG;
            foreach (DataRow dr_NIC in this.dtNICMaster.Rows)
            {
                int DNSIndex = 1;
                LG.WriteLog("      NETWORK CARD LOG, Started");
                LG.WriteLog(string.Format("        NIC: {0}", dr_NIC["Name"]));
                foreach (DataRow dr in this.dtNICDetail.Select(string.Format("ID = '{0}'", dr_NIC["ID"]), "DNSIndex"))
                {
                    LG.WriteLog(string.Format("          DNS-{0}: {1}", DNSIndex, dr["DNSValue"]));
                    DNSIndex += 1;
                }
                LG.WriteLog("      NETWORK CARD LOG, END");
            }
        }

        #region --- Set and Reset ---

        /// <summary>
        /// Runs the same delete-all command that Script_ClearDNS writes, as one netsh process per
        /// adapter. With WaitForExit false, each call only pauses WaitTime ms and does not wait for
        /// netsh to finish.
        /// </summary>
        public void DNS_Clear(bool WaitForExit)
        {
            string str = "";
            foreach (DataRow dr_NIC in dtNICMaster.Rows)
            {
                str = string.Format("interface ip delete dns name=\"{0}\" address=all", dr_NIC["Name"]);
                RunNETSH(str, WaitForExit);
            }
        }

        /// <summary>
        /// An empty IPAddr becomes 10.8.8.8. Each adapter is cleared and then given IPAddr at index
        /// 1; with WaitForExit false, the two processes are separated only by the WaitTime sleep.
        /// </summary>
        public void DNS_Protect(string IPAddr, bool WaitForExit)
        {
            if (IPAddr == "")
                IPAddr = "10.8.8.8";
            string str;
            foreach (DataRow dr_NIC in dtNICMaster.Rows)
            {
                str = string.Format("interface ip delete dns name=\"{0}\" address=all", dr_NIC["Name"]);
                RunNETSH(str, WaitForExit);
                str = string.Format("interface ip add dns name=\"{0}\" addr={1} index=1", dr_NIC["Name"], IPAddr);
                RunNETSH(str, WaitForExit);
            }
        }
        public bool DNS_CheckTen()
        {
            bool IsTen = false;
            foreach (DataRow dr_NIC in dtNICMaster.Rows)
            {
                int DNSIndex = 1;
                foreach (DataRow dr in this.dtNICDetail.Select(string.Format("ID = '{0}'", dr_NIC["ID"]), "DNSIndex"))
                {
                    if (dr["DNSValue"].ToString() == "10.8.8.8" && DNSIndex == 1)
                    {
                        IsTen = true;
                    }
                    DNSIndex += 1;
                }
            }

            return IsTen;
        }

        /// <summary>
        /// Live counterpart of Script_UnProtectDNS: clears each adapter and then re-adds its
        /// recorded servers numbered from 1 in DNSIndex order. An adapter with no detail rows is
        /// left with no servers.
        /// </summary>
        public void DNS_UnProtect(bool WaitForExit)
        {
            string str;
            foreach (DataRow dr_NIC in dtNICMaster.Rows)
            {
                int DNSIndex = 1;
                str = string.Format("interface ip delete dns name=\"{0}\" address=all", dr_NIC["Name"]);
                RunNETSH(str, WaitForExit);
                foreach (DataRow dr in this.dtNICDetail.Select(string.Format("ID = '{0}'", dr_NIC["ID"]), "DNSIndex"))
                {
                    str = string.Format("interface ip add dns name=\"{0}\" addr={1} index={2}", dr_NIC["Name"], dr["DNSValue"], DNSIndex);
                    RunNETSH(str, WaitForExit);
                    DNSIndex += 1;
                }
            }
        }


        /// <summary>
        /// Does nothing when cmd is not an existing file path. Otherwise it starts the file hidden,
        /// then either waits for it to exit or sleeps WaitTime ms; disposing the Process object
        /// does not end the process.
        /// </summary>
        public void RunCommand(string cmd, bool WaitForExit)
        {
            Process pStart = new Process();

            if (!File.Exists(cmd))
                return;

            pStart.StartInfo.FileName = cmd;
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
            pStart.Dispose();

        }
        /// <summary>
        /// cmd becomes the whole argument string for netsh.exe, so adapter names must stay quoted
        /// as every caller here quotes them. No existence check is made.
        /// </summary>
        public void RunNETSH(string cmd, bool WaitForExit)
        {
            Process pStart = new Process();
            pStart.StartInfo.FileName = "netsh.exe";
            pStart.StartInfo.Arguments = cmd;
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
            pStart.Dispose();
        }


        #endregion

        #region --- Check DNS Auto ---

        /// <summary>
        /// Reads NameServer under this interface's Tcpip key. A missing key, a missing value or an
        /// empty string means no static servers are set and returns true.
        /// </summary>
        public static bool isDNSAuto(string NetworkAdapterGUID)
        {
            if (string.IsNullOrEmpty((string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + NetworkAdapterGUID, "NameServer", null)))
            {
                return true;
            }
            else
                return false;
        }

        #endregion
        #region --- Create Table ---

        /// <summary>
        /// Returns false and adds nothing when a row with the same Name exists. Single quotes in
        /// the name are doubled so the Select filter parses; for example, O'Net becomes Name =
        /// 'O''Net'. The key is ID, so a new Name with an ID already stored makes Rows.Add throw.
        /// </summary>
        private bool AddRec_Master(string NICID, string NICName, string Desc, bool IsProtected, bool IsDNSAuto)
        {
            string StrLookup = @"Name = '" + (NICName ?? "").Replace("'", "''") + "'";
            var dr = dtNICMaster.Select(StrLookup);
            if (dr.Length > 0)
                return false;
            DataRow drM = dtNICMaster.NewRow();
            drM["ID"] = NICID;
            drM["Name"] = NICName;
            drM["Description"] = Desc;
            drM["IsProtected"] = IsProtected;
            drM["IsDNSAuto"] = IsDNSAuto;
            dtNICMaster.Rows.Add(drM);
            // Commits the row at once, so the tables never hold pending changes.
            dtNICMaster.AcceptChanges();
            return true;
        }
        /// <summary>
        /// Skips an exact repeat of ID, index and value. The key is ID plus DNSIndex, so the same
        /// position with a different value makes Rows.Add throw, and AddNIC catches that per
        /// adapter.
        /// </summary>
        private bool AddRec_Detail(string ID, int DNSIndex, string DNSValue)
        {
            string StrLookup = string.Format("ID = '{0}' AND DNSIndex = {1} AND DNSValue = '{2}'", ID, DNSIndex, DNSValue);
            DataRow[] dr = dtNICDetail.Select(StrLookup);
            if (dr.Length > 0)
                return false;
            DataRow drD = dtNICDetail.NewRow();
            drD["ID"] = ID;
            drD["DNSIndex"] = DNSIndex;
            drD["DNSValue"] = DNSValue;
            dtNICDetail.Rows.Add(drD); dtNICDetail.AcceptChanges();
            return true;
        }
        /// <summary>
        /// The master table is keyed on ID alone and the detail table on ID plus DNSIndex, so one
        /// adapter can hold many servers but only one per position.
        /// </summary>
        private void CreateTableStructure()
        {
            dtNICMaster.Columns.Add(new DataColumn("ID", typeof(System.String)));  //---PRIMARY KEY---
            this.dtNICMaster.Columns.Add(new DataColumn("Name", typeof(System.String)));
            this.dtNICMaster.Columns.Add(new DataColumn("Description", typeof(System.String)));
            this.dtNICMaster.Columns.Add(new DataColumn("IsProtected", typeof(System.Boolean)));
            this.dtNICMaster.Columns.Add(new DataColumn("IsDNSAuto", typeof(System.Boolean)));
            SetPrimaryKey(this.dtNICMaster, "ID");
            dtNICDetail.Columns.Add(new DataColumn("ID", typeof(System.String)));  //---PRIMARY KEY---
            this.dtNICDetail.Columns.Add(new DataColumn("DNSIndex", typeof(System.Int32)));  //---PRIMARY KEY---
            this.dtNICDetail.Columns.Add(new DataColumn("DNSValue", typeof(System.String)));
            SetPrimaryKey(this.dtNICDetail, new string[] { "ID", "DNSIndex" });
        }

        /// <summary>
        /// Builds a composite key with columns in the order given; the array starts at length 1 and
        /// is resized to the number of names.
        /// </summary>
        void SetPrimaryKey(DataTable DT, string[] PKFieldList)
        {
            DataColumn[] cols = new DataColumn[1];
            int Indx;
            Array.Resize(ref cols, PKFieldList.Length);
            Indx = 0;
            foreach (string sfldName in PKFieldList)
            {
                cols[Indx] = DT.Columns[sfldName];
                Indx = Indx + 1;
            }
            DT.PrimaryKey = cols;
        }
        /// <summary>
        /// Below function helps to set PrimaryKey on 'DT' DataTable using 'PKFieldName'
        /// </summary>
        public void SetPrimaryKey(DataTable DT, string PKFieldName)
        {
            DataColumn[] PKeyColumns = new DataColumn[1];
            PKeyColumns[0] = DT.Columns[PKFieldName];
            DT.PrimaryKey = PKeyColumns;
        }

        #endregion
    }
}
