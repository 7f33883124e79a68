/*
 * Loads a hosts-style text file into an in-memory table whose rows each hold a line number,
 * leading IPv4 address, host-name text, '#' remark and the untouched raw line. Callers then find,
 * delete or rename rows by URL substring and write the rows back to the same file, which
 * SaveHostFile rebuilds purely from each row's RawLine column. HostFileFullName, set by LoadFile
 * or LoadFile2, is the path every save uses, and LastLineNr and ForceAdd are shared by every path
 * that adds rows through Rec_Add. A separate pair, SaveIPList and LoadIPList, exports rows tagged
 * "# QUARIRIX 1" to XML and re-adds them later. The static log LG must be assigned first, since
 * most methods call it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Data;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace AdminTools
{
    /// <summary>
    /// Only mTBL is a DataMember, so data-contract serialization carries the table but not
    /// HostFileFullName, LastLineNr or ForceAdd.
    /// </summary>
    [Serializable()]
    [DataContract()]
    public class HostFileController : IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool); nothing else is released because no member keeps a stream
        /// open between calls.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Shared by all instances; only PrintList, Rec_Add's catch block and the error branches of
        /// SaveIPList and LoadIPList tolerate it being null.
        /// </summary>
        public static wqLog LG;
        
        /// <summary>
        /// Filled only by LoadFile2 and never cleared, so repeated LoadFile2 calls keep appending
        /// to it; it is separate from mTBL.
        /// </summary>
        private List<HostFileLine> LineList = new List<HostFileLine>();

        [DataMember()] public Table_MEM mTBL;

        public string HostFileFullName { get; set; }

        /// <summary>
        /// Incremented for every row Rec_Add accepts and never reset, so LineNr keeps rising across
        /// loads: a 3-line file gives 1 to 3, and a following LoadIPList of 2 rows gives 4 and 5.
        /// </summary>
        private int LastLineNr;
        
        /// <summary>
        /// While true, Rec_Add skips its IP-plus-URL duplicate test; it starts true, so rows added
        /// before the first LoadFile are also taken as they come.
        /// </summary>
        private bool ForceAdd = true;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// LineNr is the primary key, so a repeated LineNr would make Rows.Add throw, which Rec_Add
        /// catches and logs.
        /// </summary>
        public HostFileController()
        {
            mTBL = new Table_MEM("HostFileTable");
            mTBL.Field_AddEdit("LineNr", Table_MEM.DataBaseFieldTypes.dbf_Int32);
            mTBL.Field_AddEdit("IPAddr", Table_MEM.DataBaseFieldTypes.dbf_String);
            mTBL.Field_AddEdit("URL", Table_MEM.DataBaseFieldTypes.dbf_String);
            mTBL.Field_AddEdit("Remarks", Table_MEM.DataBaseFieldTypes.dbf_String);
            mTBL.Field_AddEdit("RawLine", Table_MEM.DataBaseFieldTypes.dbf_String);
            mTBL.Field_AddEdit("BlankLine", Table_MEM.DataBaseFieldTypes.dbf_Boolean);
            mTBL.Field_AddEdit("HaveIP", Table_MEM.DataBaseFieldTypes.dbf_Boolean);
            mTBL.Field_AddEdit("ViceVersa", Table_MEM.DataBaseFieldTypes.dbf_Boolean);
            mTBL.Field_SetPrimaryKey("LineNr");
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside a quoted DataTable.Select literal, e.g.
        /// O'Neil becomes O''Neil; null gives "".
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (value == null) return "";
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Builds a LIKE pattern fragment where brackets, '*' and '%' are each wrapped in brackets
        /// so they match literally and quotes are doubled; "a*b" becomes "a[*]b", "]" becomes
        /// "[]]".
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            if (value == null) return "";
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                if (c == '[' || c == ']' || c == '*' || c == '%')
                {
                    sb.Append('[').Append(c).Append(']');
                }
                else if (c == '\'')
                {
                    sb.Append("''");
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Set Limit = -1, if limit is not applied
        /// Returns total lines, if lines is more, than is negative without loading.
        /// Returns total lines, if positive is successfull
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="Limit"></param>
        /// <returns></returns>
        public int LoadFile(string FileName, int Limit)
        {
            // Stored before reading, so SaveHostFile targets this path even when reading below
            // fails.
            HostFileFullName = FileName;

            string line;
            int TotLines = 0;
            // ForceAdd stays true for the whole load so that repeated host-file lines all become
            // rows. It is reset after the catch, so it is cleared even when reading fails, and
            // before the early return for a file over the limit.
            ForceAdd = true;
            
            LG.WriteLog("  Reading Log File:(start) '" + FileName + "'");
            LG.WriteLog("  ------------------------------");

            // Existing rows in mTBL are kept; each load appends to them.
            try
            {
                StreamReader file = new StreamReader(FileName);

                //*** Check FileSize
                line = file.ReadLine();
                // First pass only counts lines so an oversized file can be refused before any row
                // is added.
                while (line != null)
                {
                    TotLines++;
                    line = file.ReadLine();
                }
                file.Close();

                LG.WriteLog(string.Format("    Total Lines: {0}", TotLines));
                // A Limit of 0 or below disables the check; with Limit 500 and 800 lines the call
                // returns -800 and adds nothing.
                if (Limit > 0 && TotLines > Limit)
                {
                    ForceAdd = false;
                    return -TotLines;
                }
                
                TotLines = 0;
                StreamReader file2 = new StreamReader(FileName);
                line = file2.ReadLine();
                // Handles the first line outside the loop; on an empty file line is null,
                // RawLineAdd returns at once and 0 is returned.
                RawLineAdd(line);
                
                while (line != null)
                {
                    TotLines++;
                    line = file2.ReadLine();
                    if (line != null)
                    {
                        RawLineAdd(line);
                        if ((TotLines % 100) == 0)
                        {
                            LG.WriteLog(string.Format("    read {0}", TotLines));
                        }
                    }
                }
                file2.Close();
            }
            catch (Exception ex)
            {
                // Any failure is only logged; the method then returns however many lines were
                // counted so far.
                LG.WriteLog("  Err while loading host file: " + ex.Message + "'");
            }
            LG.WriteLog(string.Format("  Reading Log File:(done, Total Lines: {0} '{1}'", TotLines, FileName));
            LG.WriteLog("  ------------------------------");
            ForceAdd = false;
            return TotLines;
        }

        public void RawLineAdd(string RawLineText)
        {
            string IPAddr, URL, Rem;
            string RawLine = "";
            IPAddr = "";
            bool BlankLine = false;
            bool HaveIP = false;

            // Empty lines produce no row, so SaveHostFile does not write them back.
            if (RawLineText == null || RawLineText.Length == 0) return;

            Rem = "";

            RawLine = RawLineText;
            URL = "";
            // A line starting with '#' is kept whole as a remark with no IP or URL.
            if (RawLineText.Substring(0, 1) == "#")
            {
                BlankLine = false;
                HaveIP = false;
                URL = "";
                Rem = RawLineText;
            }
            else
            {
                // Matches four dot-separated groups of 1 to 3 digits at the very start; octet
                // values are not range-checked and a line with leading spaces does not match.
                Regex RegexIp = new Regex(@"^(?:[0-9]{1,3}\.){3}[0-9]{1,3}\b");
                string Remainder;

                MatchCollection M = RegexIp.Matches(RawLineText);
                if (M.Count > 0)
                {
                    if (M[0].Value.Length > 0)
                    {
                        IPAddr = M[0].Value;
                        Remainder = RawLineText.Substring(IPAddr.Length).Trim();
                        if (Remainder.IndexOf("#") != -1)
                        {
                            URL = Remainder.Substring(0, Remainder.IndexOf("#")).Trim();
                            Rem = Remainder.Substring(Remainder.IndexOf("#"), Remainder.Length - Remainder.IndexOf("#"));
                        }
                        else
                        {
                            // Everything after the IP becomes URL, so several host names stay
                            // together in one field.
                            URL = Remainder;
                            Rem = "";
                        }
                        HaveIP = true;
                    }
                }
            }
            // Lines that are neither comments nor IP lines still become rows with empty IP, URL
            // and remark, so their RawLine is written back on save; BlankLine is always false from
            // here.
            Rec_Add(IPAddr, URL, Rem, RawLine, BlankLine, HaveIP, false);
        }

        public void Rec_Add(string IPAddr, string URL, string Rem
            , string RawLine, bool BlankLine, bool HaveIP, bool ViceVersa)
        {
            // A row is a duplicate only when both IP and URL match exactly; the test is skipped
            // whenever ForceAdd is true.
            if (mTBL.TBL.Select("IPAddr = '" + EscapeFilterValue(IPAddr) + "' AND URL = '" + EscapeFilterValue(URL) + "'").Length > 0 && ForceAdd == false)
            {
                LG.WriteLog("  WARNING: IP not added, already exist: IPAddr = '" + IPAddr + "' OR URL = '" + URL + "'");
                return;
            }
            DataRow R = mTBL.TBL.NewRow();
            // The number is taken after the duplicate test, so refused rows use none, but a row
            // that fails in Rows.Add still uses one.
            LastLineNr++;
            R["LineNr"] = LastLineNr;
            R["IPAddr"] = IPAddr;
            R["URL"] = URL;
            R["Remarks"] = Rem;
            R["RawLine"] = RawLine;
            R["BlankLine"] = BlankLine;
            R["HaveIP"] = HaveIP;
            R["ViceVersa"] = ViceVersa;
            try
            {
                mTBL.TBL.Rows.Add(R);
            }
            catch (Exception ex)
            {
                LG?.WriteLog("Err, DB: " + ex.Message);
                LG?.WriteLog(string.Format(" ** IPAddr:'{0}', URL:'{1}', Rem:'{2}', RawLine:{3}, BlankLine:{4}, HaveIP:{5}, ViceVersa: {6}",
                    IPAddr, URL, Rem,
                    RawLine, BlankLine, HaveIP, ViceVersa));
            }
        }

        public void RemoveByURL(string URL)
        {
            string Search = "URL LIKE '%" + EscapeLikeValue(URL.Trim()) +  "%'";

            DataRow[] DR = mTBL.TBL.Select(Search);
            if (DR.Length == 0)  return;
            foreach (DataRow R in DR)
            {
                // Delete only marks rows already accepted, and removes rows added since the last
                // AcceptChanges at once; either way they drop out of later Select calls and saves.
                R.Delete();
            }
        }

        /// <summary>
        /// Deletes every row whose remark contains "# QUARIRIX" and rewrites the host file right
        /// away, which needs HostFileFullName set.
        /// </summary>
        public void ClearQUARIRIXEntries()
        {
            string Search = "Remarks LIKE '%# QUARIRIX%'";

            LG.WriteLog("=================================== ClearQUARIRIXEntries(): start ===================================");
            DataRow[] DR = mTBL.TBL.Select(Search);
            LG.WriteLog(string.Format("   Search: '{0}'; Count: {1}", Search, DR.Length));
            if (DR.Length == 0) return;
            foreach (DataRow R in DR)
            {
                LG.WriteLog(string.Format("{0}; {1}; {2}; {3}", R["LineNr"], R["IPAddr"], R["URL"], R["RawLine"]));
                R.Delete();
                
            }
            SaveHostFile(false);
            LG.WriteLog("=================================== ClearQUARIRIXEntries(): done ===================================");
        }

        /// <summary>
        /// Unlike RemoveByURL the text is not trimmed; a null or empty URL yields '%%', which
        /// matches every row, so found is true with the full row count.
        /// </summary>
        public (bool found, int FoundRecords, string whereSearch) IsURLAvailableInHost(string URL)
        {
            string Search = "URL LIKE '%" + EscapeLikeValue(URL) +  "%'";

            DataRow[] DR = mTBL.TBL.Select(Search);
            LG.WriteLog(string.Format("IsURLAvailableInHost(class): {0} / {1}: '{2}'; URL: '{3}'",
                DR.Length, mTBL.TBL.Rows.Count, Search, URL));
            LG.WriteLog("   -------------");
            int Nr = 1;
            foreach (DataRow R in DR)
            {
                LG.WriteLog(string.Format("   {0}: {1}; {2}; {3}", Nr, R["LineNr"], R["IPAddr"], R["URL"]));
                Nr++;
            }
            LG.WriteLog("   -------------");
            // whereSearch is "ERR" when at least one row matched and "OK" otherwise.
            if (DR.Length != 0) return (true, DR.Length, "ERR");
            return (false, 0, "OK");
        }
        
        public void RemoveByURL2(string URL)
        {
            // Trim runs before the try block, so a null URL throws to the caller instead of being
            // logged.
            string Search = "URL LIKE '%" + EscapeLikeValue(URL.Trim()) +  "%'";
            LG.WriteLog("RemoveByURL2(): '" + URL + "', Search: '" + Search + "'");
            try
            {
                DataRow[] DR = mTBL.TBL.Select(Search);
                if (DR.Length == 0)  return;
                foreach (DataRow R in DR)
                {
                    LG.WriteLog(string.Format("   RemoveByURL2(): {0}; '{1}'", R["IPAddr"], R["URL"]));
                    R.Delete();
                }
            }
            catch (Exception ex)
            {
                LG.WriteLog(" Err: " + ex.Message);
            }
        }

        public void ChangeURL(string URL_Old, string URL_New)
        {
            string Search = "URL LIKE '%" + EscapeLikeValue(URL_Old.Trim()) + "%'";
            LG.WriteLog("ChangeURL(): URL_Old: '" + URL_Old + "'; URL_New: '" + URL_New + "'");
            LG.WriteLog("  Search: " + Search);
            try
            {
                DataRow[] DR = mTBL.TBL.Select(Search);
                if (DR.Length == 0) return;
                foreach (DataRow R in DR)
                {
                    LG.WriteLog(string.Format("            URL_Old: '{0}'; URL_New: '{1}'", R["URL"], URL_New));
                    R["URL"] = URL_New;
                }
                // AcceptChanges applies to the whole table, so rows deleted earlier by RemoveByURL
                // or ClearQUARIRIXEntries are removed for good here too.
                mTBL.TBL.AcceptChanges();
            }
            catch (Exception ex)
            {
                LG.WriteLog(" Err: " + ex.Message);
            }
        }

        public void PrintList()
        {
            LG?.WriteLog("=======================================================");
            
            // Rows whose raw line contains "WQ-" are left out of the listing.
            foreach (DataRow dr in mTBL.TBL.Select("RawLine NOT LIKE '%WQ-%'"))
            {
                LG?.WriteLog(string.Format("{0}; {1}; {2}; {3}",
                    dr["LineNr"].ToString().PadLeft(5),
                    dr["IPAddr"],
                    dr["URL"],
                    dr["RawLine"]));
            }
            LG?.WriteLog("=======================================================");
        }

        public void LogClear()
        {
        }

        public void SaveHostFile(bool RemoveFVPN)
        {
            LG.WriteLog("==================== SAVING HOST FILE (started) ==================================");
            LG.WriteLog("  HostFileName: '" + HostFileFullName + "'");

            if (HostFileFullName == null)
            {
                LG.WriteLog(" ERR: Host File Name is null");
                return;
            }
            string Search = "";
            // With RemoveFVPN the tagged rows are only left out of the written file; they stay in
            // mTBL.
            if (RemoveFVPN)
            {
                Search = "Remarks NOT LIKE '%# QUARIRIX%'";
            }

            // An empty filter selects every row not marked deleted.
            DataRow[] DR = mTBL.TBL.Select(Search);
            
            LG.WriteLog("  Empty Host File (started): " + HostFileFullName);
            try
            {
                // FileMode.Open needs the file to exist; if opening fails the error is logged and
                // the loop still appends, creating a missing file or adding after the old content.
                FileStream fileStream = File.Open(HostFileFullName, FileMode.Open);
                fileStream.SetLength(0);
                fileStream.Close();
            }
            catch (Exception ex)
            {
                LG.WriteLog("  ERR: " + ex.Message);
            }
            LG.WriteLog("  Empty Host File (Done): " + HostFileFullName);
            
            foreach (DataRow dr in DR)
            {
                try
                {
                    // The file is opened and closed once per row; a failed write is retried once
                    // after 50 ms, and a second failure leaves the method with the file partly
                    // written.
                    using (var sw = new StreamWriter(HostFileFullName, true))
                    {
                        sw.WriteLine(dr["RawLine"]);
                    }
                }
                catch (Exception)
                {
                    Thread.Sleep(50);
                    using (var sw = new StreamWriter(HostFileFullName, true))
                    {
                        sw.WriteLine(dr["RawLine"]);
                    }
                }
            }
            LG.WriteLog("==================== SAVING HOST FILE (done) ==================================");
        }

        /// <summary>
        /// Reads the same file into HostFileLine objects in LineList instead of mTBL, numbering
        /// lines from 1 independently of LastLineNr.
        /// </summary>
        public void LoadFile2(string FileName)
        {
            HostFileFullName = FileName;

            string line;
            int TotLines = 1;
            
            try
            {
                StreamReader file = new StreamReader(FileName);
                var HFL = new HostFileLine {LineNr = TotLines};

                line = file.ReadLine();
                LG.WriteLog(string.Format("{0}; {1}", TotLines, line));
                HFL.LoadRawLine(line, TotLines);
                LineList.Add(HFL);
                TotLines++;

                while (line != null)
                {
                    line = file.ReadLine();
                    if (line != null)
                    {
                        LG.WriteLog(string.Format("{0}; {1}", TotLines, line));
                        HFL = new HostFileLine {LineNr = TotLines};
                        HFL.LoadRawLine(line, TotLines);
                        LineList.Add(HFL);
                        TotLines++;
                    }
                }
                file.Close();
            }
            catch (Exception ex)
            {
                LG.WriteLog("  Err while loading host file: " + ex.Message);
            }

            // Lists parsed lines with an empty IP, including those kept from earlier LoadFile2
            // calls.
            var MTs = LineList.Where(a => a.IPAddr.Length == 0).ToList();
            foreach (var m in MTs)
            {
                LG.WriteLog(string.Format("IP: {0}, {1}", m.LineNr, m.RawLine));
            }
        }

        public string[] IPListOfURL(string URL)
        {
            // Resolution failures throw to the caller; IsValidURL turns them into false.
            IPHostEntry entry = Dns.Resolve(URL);
            IPAddress[] addrs = entry.AddressList;
            int count = addrs.Length;
            string[] Addr = new string[count];
            for (int i = 0; i < count; i++)
            {
                Addr[i] = addrs[i].ToString();
            }

            Array.Sort(Addr, StringComparer.InvariantCulture);
            if (Addr.Length == 0) return null;
            return Addr;
        }

        /// <summary>
        /// True only when the name resolves to at least one address.
        /// </summary>
        public bool IsValidURL(string URL)
        {
            string[] ipts = null;
            try
            {
                ipts = IPListOfURL(URL);
            }
            catch (Exception)
            {
                return false;
            }
            if (ipts == null) return false;
            return true;
        }

        public void SaveIPList(string FileNameFull)
        {
            // Only rows whose remarks contain "# QUARIRIX 1" are meant to remain. The pattern also
            // matches longer tags such as "# QUARIRIX 10".
            string Search = "Remarks NOT LIKE '%# QUARIRIX 1%'";
            // Works on a copy, so deleting and rewriting rows here leaves mTBL unchanged.
            DataTable DT = mTBL.TBL.Copy();

            DataRow[] DR = DT.Select(Search);
            foreach (DataRow R in DR)
            {
                R.Delete();
            }
            // Rows that were already accepted are only marked deleted; accepting drops them too.
            DT.AcceptChanges();
            
            // Any existing file is removed first, so a failed WriteXml leaves no file at all.
            if (File.Exists(FileNameFull)) File.Delete(FileNameFull);

            LG.WriteLog(string.Format("SaveIPList({0}): {1}, started", FileNameFull, DT.Rows.Count));
            foreach (DataRow DRR in DT.Rows)
            {
                LG.WriteLog(string.Format("  {0}; {1}", DRR["IPAddr"], DRR["URL"]));
                DRR["IPAddr"] = "0.0.0.0";
                // LineNr keeps its value: the copy keeps the table's key, and LoadIPList numbers
                // each row afresh anyway.
                DRR["RawLine"] = "";
            }
            try
            {
                DT.WriteXml(FileNameFull);
            }
            catch (Exception ex)
            {
                if (LG != null)
                {
                    LG.WriteLog("Err-1: SaveIPList: " + ex.Message);
                    LG.WriteLog(string.Format("Err-2: SaveIPList: {0}", ex));
                }
            }
            LG.WriteLog("SaveIPList(" + FileNameFull + "): Save Completed");
        }

        public void LoadIPList(string FileNameFull)
        {
            LG.WriteLog("LoadIPList(): " + FileNameFull);
            if (!File.Exists(FileNameFull))
            {
                LG.WriteLog("  File Not Found");
                return;
            }
            
            // Clone gives the same columns with no rows, so ReadXml fills a table shaped like
            // mTBL.
            DataTable DT = mTBL.TBL.Clone();
            try
            {
                DT.ReadXml(FileNameFull);
                LG.WriteLog(string.Format(" Total Saved Records: {0}", DT.Rows.Count));
            }
            catch (Exception ex)
            {
                if (LG != null)
                {
                    LG.WriteLog("Err-1: LoadIPList: " + ex.Message);
                    LG.WriteLog(string.Format("Err-2: LoadIPList: {0}", ex));
                }
            }

            foreach (DataRow dr in DT.Rows)
            {
                Rec_Add(dr["IPAddr"].ToString(), dr["URL"].ToString(), dr["Remarks"].ToString(),
                    dr["RawLine"].ToString(), false, bool.Parse(dr["HaveIP"].ToString()),
                    bool.Parse(dr["ViceVersa"].ToString()));
            }
        }

        /// <summary>
        /// Returns the same TBL that every method here selects from and edits.
        /// </summary>
        public DataTable GetHostRec()
        {
            return mTBL.TBL;
        }
    }
}
