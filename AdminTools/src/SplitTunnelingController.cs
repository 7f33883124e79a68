using System;
using System.Collections;
using System.Data;

namespace AdminTools
{
    /// <summary>
    /// The saved list of URLs that go around the tunnel, and their "# QUARIRIX" entries in the hosts
    /// file. The list is FileFolderTools.LIST_URLs and is kept in XMLFileName in the SaveIPList form,
    /// one "# QUARIRIX 1" row a URL.
    /// </summary>
    public class SplitTunnelingController
    {
        public static wqLog LG;
        public string XMLFileName;
        public string HostFileName;

        public SplitTunnelingController(string XMLFileName)
        {
            this.XMLFileName = XMLFileName;
        }

        private HostFileController NewHFC()
        {
            HostFileController.LG = LG;
            return new HostFileController();
        }

        /// <summary>
        /// A missing file gives an empty list.
        /// </summary>
        public void LoadSavedURLs()
        {
            HostFileController HFC = NewHFC();
            HFC.LoadIPList(XMLFileName);
            FileFolderTools.LIST_URLs = new Hashtable();
            foreach (DataRow R in HFC.GetHostRec().Rows)
            {
                FileFolderTools.LIST_URLs[R["URL"].ToString()] = R["URL"].ToString();
            }
            LG.WriteLog(string.Format("LoadSavedURLs(): {0} URLs from '{1}'", FileFolderTools.LIST_URLs.Count, XMLFileName));
        }

        public void URL_Add(string URL)
        {
            if (FileFolderTools.LIST_URLs == null) LoadSavedURLs();
            FileFolderTools.LIST_URLs[URL] = URL;
            SaveURLs();
        }

        public void RemoveURL(string URL)
        {
            if (FileFolderTools.LIST_URLs == null) LoadSavedURLs();
            FileFolderTools.LIST_URLs.Remove(URL);
            SaveURLs();
        }

        private void SaveURLs()
        {
            HostFileController HFC = NewHFC();
            foreach (string URL in FileFolderTools.LIST_URLs.Keys)
            {
                HFC.Rec_Add("0.0.0.0", URL, "# QUARIRIX 1", "", false, true, false);
            }
            HFC.SaveIPList(XMLFileName);
        }

        /// <summary>
        /// Each saved URL that resolves gets a line for each of its addresses, written as
        /// VPNService.AddURLToHostFile writes them; a URL that does not resolve is logged and skipped.
        /// </summary>
        public void HostFile_AddSavedURLs()
        {
            if (FileFolderTools.LIST_URLs == null) LoadSavedURLs();
            HostFileController HFC = NewHFC();
            HFC.LoadFile(HostFileName, -1);
            foreach (string URL in FileFolderTools.LIST_URLs.Keys)
            {
                string[] IP_List = null;
                try { IP_List = HFC.IPListOfURL(URL); }
                catch (Exception ex) { LG.WriteLog("  HostFile_AddSavedURLs(): " + URL + ": " + ex.Message); }
                int n = 1;
                foreach (string StrIP in IP_List ?? new string[0])
                {
                    HFC.RawLineAdd(string.Format("{0} {1}  # QUARIRIX {2}", StrIP, URL, n++));
                }
            }
            HFC.SaveHostFile(false);
        }

        public void HostFile_Clear()
        {
            HostFileController HFC = NewHFC();
            HFC.LoadFile(HostFileName, -1);
            HFC.ClearQUARIRIXEntries();
        }
    }
}
