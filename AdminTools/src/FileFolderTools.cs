/*
 * Deletes files and folders and clears read-only and hidden attributes, reporting failure through
 * the shared static FileFolderErrMsg and a bool result rather than by throwing. Errors also go to
 * OSTools.LogErrBugSnag and, when LG is set, to the log. Folder_DeleteIfExists(name, bool) empties
 * the folder with Folder_Empty and then calls the single-argument overload.
 * Folder_DeleteIfExists_Force and Folder_Empty's fallback run cmd.exe rmdir instead.
 * Folder_RemoveAttributes gathers its files into the static FList through the recursive
 * File_ListInFolder, so FList and the message are shared by all callers.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

namespace AdminTools
{
    public static class FileFolderTools
    {
        /// <summary>
        /// Read only by File_DeleteIfExists(string); the other methods call LogErrBugSnag whether
        /// or not this is set.
        /// </summary>
        public static bool BugSnagEnable = true;
        /// <summary>
        /// Text of the last failure. Most methods clear it on entry, but
        /// Folder_DeleteIfExists_Force and Folder_RemoveAttributes do not.
        /// </summary>
        public static string FileFolderErrMsg = "";
        /// <summary>
        /// Optional; every use goes through ?., so leaving it null turns logging off.
        /// </summary>
        public static wqLog LG;
        //~~~~~~~~~~~~~~~~~~~~~
        public class FileProp
        {
            public string FileName { get; set; }
            public string Ver { get; set; } = "";
            public long Size { get; set; }
            public string Msg { get; set; } = "";
            public bool IsActive { get; set; } = true;
            public bool CheckVersion { get; set; }
            public bool CheckSize { get; set; }
            public bool VersionMached { get; set; }
            public bool IsFileExist { get; set; }
        }

        public static Hashtable LIST_URLs;
        //---------------------------
        public static bool File_DeleteIfExists(string fileName)
        {
            FileFolderErrMsg = "";
            // A file that is not there counts as success: true with an empty message.
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch (Exception ex)
                {
                    FileFolderErrMsg = ex.Message;
                    if(BugSnagEnable)
                        OSTools.LogErrBugSnag("AdminTools.cs", "DL-1", "Unable to Delete File: " + fileName, "Detail: File_DeleteIfExists(" + fileName + ")", ex);
                    return false;
                }
            }
            return true;
        }
        //---------------------------
        public static bool File_DeleteIfExists(string Path, string WildCard)
        {
            FileFolderErrMsg = "";
            int ErrFile = 0;
            DirectoryInfo FD = new DirectoryInfo(Path);
            if (!FD.Exists)
            {
                FileFolderErrMsg = "Folder Not Exists";
                return false;
            }
            // GetFiles matches only in this folder, not its subfolders. A failing file does not
            // stop the loop; the count is reported instead, e.g. 2 locked of 5 gives "Files Not
            // Deleted: 2" and false.
            foreach (FileInfo fileInfo in FD.GetFiles(WildCard))
            {
                try
                {
                    File.Delete(fileInfo.FullName);
                }
                catch (Exception ex)
                {
                    OSTools.LogErrBugSnag("AdminTools\\AdminTools.cs", "I-7", "Unable to delete  " + fileInfo.FullName + " File_DeleteIfExists(string Path, string WildCard)", ex.Message, ex);
                    ErrFile++;
                }
            }
            if (ErrFile > 0)
            {
                FileFolderErrMsg = string.Format("Files Not Deleted: {0}", ErrFile);
                return false;
            }
            return true;
        }//Function finish
         //----------------------------
         //----------------------------
        public static bool Folder_DeleteIfExists(string FolderName, bool EmptyOnly)
        {
            // The result of Folder_Empty is not used. With EmptyOnly the method returns true, and
            // otherwise the overload below clears FileFolderErrMsg, so the emptying step's message
            // is lost.
            if (EmptyOnly)
            {
                Folder_Empty(FolderName);
                return true;
            }
            Folder_Empty(FolderName);
            return Folder_DeleteIfExists(FolderName);
        }
        //---------------------------
        public static bool Folder_DeleteIfExists(string FolderName)
        {
            FileFolderErrMsg = "";
            if (Directory.Exists(FolderName))
            {
                try
                {
                    // Non-recursive, so a folder that still has files or subfolders throws and the
                    // method returns false with that message.
                    Directory.Delete(FolderName);
                }
                catch(Exception ex)
                {
                    FileFolderErrMsg = ex.Message;
                    return false;
                }
            }else
            {
                // A missing folder still returns true, but the message is set, unlike the success
                // case.
                FileFolderErrMsg = "Folder Not Found for Delete: " + FolderName;
            }
            return true;
        }
        //--------------------------
        public static bool Folder_DeleteIfExists_Force(string FolderName)
        {
            // Unlike the plain overload, a missing folder here returns false.
            if (Directory.Exists(FolderName))
            {
                try
                {
                    // rmdir /s /q removes the whole tree without prompting; the path is quoted so
                    // names with spaces pass as one argument.
                    System.Diagnostics.Process Rmdir = System.Diagnostics.Process.Start("cmd.exe", "/c rmdir /s/q \"" + FolderName + "\"");
                    // The exit code is not read, so a failed rmdir still returns true. Only a
                    // failure to start the process reaches the catch below, which returns false.
                    Rmdir.WaitForExit();
                    Rmdir.Dispose();
                }
                catch (Exception ex)
                {
                    FileFolderErrMsg = ex.Message;
                    LG?.WriteLog("ERR, Folder_DeleteIfExists_Force: '" + FolderName + "': " + ex.Message);
                    OSTools.LogErrBugSnag("AdminTools\\AdminTools.cs", "I-7", "Unable to delete folder: "  + FolderName + " Folder_DeleteIfExists_Force", ex.Message, ex);
                    return false;
                }
            }else
            {
                FileFolderErrMsg = "Folder Not Found for Delete: " + FolderName;
                LG?.WriteLog("ERR: " + FileFolderErrMsg);
                return false;
            }
            return true;
        }
        //-------------
        public static List<string> FList = new List<string>();
        //---------------------
        private static void File_ListInFolder(string FolderName)
        {
            try
            {
                // Depth-first: a folder's files are added before those of its subfolders. Each
                // call has its own try, so a folder that fails is skipped while its parent's loop
                // goes on.
                string[] files = Directory.GetFiles(FolderName);
                foreach (var f in files)
                {
                    FList.Add(f);
                }
                string[] dirs = Directory.GetDirectories(FolderName);
                foreach (var d in dirs)
                {
                    File_ListInFolder(d);
                }
            }catch(Exception ex)
            {
                LG?.WriteLog("ERR, File List: " + ex.Message);
                OSTools.LogErrBugSnag("AdminTools\\AdminTools.cs", "I-7", "Unable to get File list in folder ", ex.Message, ex);
            }
        }
        //------------------------------
        //------------------------
        public static List<string> Folder_RemoveAttributes(string FolderName, bool DeleteAlso)
        {
            // Without this, files from earlier calls would be handled again.
            FList.Clear();
            File_ListInFolder(FolderName);
            try
            {
                // One try covers the whole loop, so the first failing file stops the rest, yet the
                // returned list still holds every file found.
                foreach (string s in FList)
                {
                    LG?.WriteLog("'" +s  + "'");
                    FileAttributes attributes = File.GetAttributes(s);
                    // Bit clearing keeps the other flags, e.g. ReadOnly|Archive becomes Archive.
                    // Only files are changed or deleted; folders stay.
                    attributes &= ~FileAttributes.ReadOnly;
                    attributes &= ~FileAttributes.Hidden;
                    File.SetAttributes(s, attributes);
                    if (DeleteAlso) { File.Delete(s); }
                }
            }
            catch(Exception ex)
            {
                LG?.WriteLog("ERR Folder_RemoveAttributes: " + ex.Message);
                OSTools.LogErrBugSnag("AdminTools\\AdminTools.cs", "I-7", "Folder_RemoveAttributes(string FolderName, bool DeleteAlso)", ex.Message, ex);
            }
            // A copy, so a later call does not change the list a caller kept.
            return new List<string>(FList);
        }

        //---------------------------
        public static bool Folder_Empty(string FolderName, bool DeleteSubFolders=true)
        {
            FileFolderErrMsg = "";
            // An empty or null name and a missing folder both fail before anything is deleted.
            if (FolderName == null || FolderName == "")
            {
                FileFolderErrMsg = "Folder Name is Empty or null";
                return false;
            }
            if (!Directory.Exists(FolderName))
            {
                FileFolderErrMsg = "Folder not exists";
                return false;
            }
            System.IO.DirectoryInfo dmTemp = new System.IO.DirectoryInfo(FolderName);
            try
            {
                LG?.WriteLog(FolderName);
                // Only files directly in this folder; subfolders are handled in the second pass
                // below.
                foreach (FileInfo fi in dmTemp.EnumerateFiles())
                {
                    LG?.WriteLog("  Deleting: '" + fi.FullName + "'");
                    try
                    {
                        // Normal removes read-only so the delete can succeed. A failure here is
                        // ignored and the delete is still tried.
                        File.SetAttributes(fi.FullName, FileAttributes.Normal);
                    }catch(Exception)
                    {

                    }
                    try
                    {
                        // A file that cannot be deleted is written to the log and the loop goes on;
                        // the method then reports failure with its message.
                        fi.Delete();
                    }catch (Exception e)
                    {
                        FileFolderErrMsg = e.Message;
                        LG?.WriteLog("    False: '" + e.Message + "'");
                    }
                }
            }
            catch (Exception ex)
            {
                FileFolderErrMsg = ex.Message;
                OSTools.LogErrBugSnag("AdminTools\\AdminTools.cs", "I-7", "Folder_Empty(string FolderName, bool DeleteSubFolders)", ex.Message, ex);
                return false;
            }
            // In this case the result reflects only the file deletions; if several files fail,
            // only the last message remains.
            if (!DeleteSubFolders)          //---> Delete only files
            {
                return FileFolderErrMsg == "";
            }
            try
            {
                foreach (DirectoryInfo di in dmTemp.GetDirectories())
                {
                    // Clears read-only on the subfolder itself before the recursive delete.
                    di.Attributes &= ~FileAttributes.ReadOnly;
                    try { System.IO.Directory.Delete(di.FullName, true); }
                    catch (UnauthorizedAccessException ex)
                    {
                        OSTools.LogErrBugSnag("AdminTools\\AdminTools.cs", "I-7", "Unable to delete " + di.FullName, ex.Message, ex);
                        System.Diagnostics.Process Rmdir = System.Diagnostics.Process.Start("cmd.exe", "/c rmdir /s/q \"" + di.FullName + "\"");
                        Rmdir.WaitForExit();
                        Rmdir.Dispose();
                    }
                    catch(System.IO.IOException ex)
                    {
                        System.Diagnostics.Process Rmdir = System.Diagnostics.Process.Start("cmd.exe", "/c rmdir /s/q \"" + di.FullName + "\"");
                        Rmdir.WaitForExit();
                        Rmdir.Dispose();
                        OSTools.LogErrBugSnag("AdminTools\\AdminTools.cs", "I-7", "Unable to delete " + di.FullName, ex.Message, ex);
                    }
                }
            }catch(Exception ex)
            {
                // Reached by a failure in GetDirectories, or by Process.Start throwing inside one
                // of the catch blocks, which stops work on the remaining subfolders.
                FileFolderErrMsg = ex.Message;
            }
            // True only when no file failure and no outer failure wrote a message.
            return FileFolderErrMsg == "";
        }


        //---------------------------
    }
}
