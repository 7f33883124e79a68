/*
 * Appends timestamped lines to a text log file, with writes from all threads serialised through
 * one lock and each failed write retried once. Every public WriteLog variant first checks the
 * static PAUSELOG and ForceLog switches, then stamps the shared DateTimeText field. It then hands
 * the line to one of two WriteLogTXT bodies, which differ only in whether they write to
 * LogFileName or to a file passed in. Backtick markers and whole-message tokens control
 * indentation, timestamp omission and separator lines. Errors while writing are swallowed, so
 * logging never throws to the caller.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;

namespace AdminTools
{
    [Serializable()]
    [DataContract]
    public class wqLog : IDisposable
    {
        /// <summary>
        /// Static and shared by every instance: while true, every write path returns early unless
        /// ForceLog is also true.
        /// </summary>
        [DataMember]
        public static bool PAUSELOG = false;

        [DataMember]
        public static bool ShiftKeyPressed = false;

        /// <summary>
        /// Overrides PAUSELOG in every write path of every instance.
        /// </summary>
        [DataMember]
        public static bool ForceLog = false;
        private string _LogFileName = "";
        /// <summary>
        /// The setter ignores null and empty strings, so a set name can only be replaced by another
        /// non-empty one; the constructor assigns the field directly.
        /// </summary>
        public string LogFileName { get { return _LogFileName; } set { if (value != null && value != "") { _LogFileName = value; } } }

        private string _DBFileName = "";
        public string DBFileName { get { return _DBFileName; } set { if (value != null && value != "") { _DBFileName = value; } } }
        private string _DBFileNameXML = "";
        public string DBFileNameXML { get { return _DBFileNameXML; } set { if (value != null && value != "") { _DBFileNameXML = value; } } }

        /// <summary>
        /// Not read by the stamp, which WriteLog builds by hand in its own fixed layout.
        /// </summary>
        private string _DateTimeFormat = "dd-MM-yyyy HH:mm:ss'.'ffff";
        private int _LeftSpace = 27;
        private bool _PrintDateTime = true;
        private bool _PauseWriting = false;
        private bool _PauseDB = false;
        private bool _AutoSaveDB = false;
        private bool _AutoSaveXML = true;

        [DataMember]
        public static bool PauseBugSnag = false;

        public bool ApplyLeftSpace { get; set; }

        /// <summary>
        /// Values outside 0 to 999 are ignored and the old width is kept. The default of 27 equals
        /// the stamp prefix: 1 quote, a 10-character date, a space, a 12-character time and " : ".
        /// </summary>
        public int LeftSpace { get { return _LeftSpace; } set { if (value >= 0 && value < 1000) { _LeftSpace = value; } } }
        public string DateTimeFormat { get { return _DateTimeFormat; } set { if (value != null && value != "") { _DateTimeFormat = value; } } }

        /// <summary>
        /// When false, lines carry no timestamp and start with LeftSpace padding instead.
        /// </summary>
        public bool PrintDateTime { get { return _PrintDateTime; } set { _PrintDateTime = value; } }

        public bool PauseWriting { get { return _PauseWriting; } set { _PauseWriting = value; } }

        public bool AutoSaveDB { get { return _AutoSaveDB; } set { _AutoSaveDB = value; } }


        public bool AutoSaveXML { get { return _AutoSaveXML; } set { _AutoSaveXML = value; } }


        public bool PauseDB { get { return _PauseDB; } set { _PauseDB = value; } }

        private bool disposedValue = false;        // To detect redundant calls

        /// <summary>
        /// Only records that disposal happened; no file handle is held between writes, so nothing
        /// else needs releasing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        /// <summary>
        /// Explicit implementation, so it can only be called through an IDisposable reference.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Milliseconds slept before each write and before the single retry; 0 or less skips both
        /// sleeps. Static, so one setting applies to every log.
        /// </summary>
        [DataMember]
        public static int DelayTimer = 2; //ms

        //--------------------------------- WRITE LOGS
        public enum ClearType
        {
            ClearLogFile = 0,
            ClearDB = 1,
            ClearLogfile_DB = 2
        }

        public enum LogWriteLocation
        {
            LogTextFile = 0,
            DBFile = 1,
            LogTextFileAndDB = 2
        }


        /// <summary>
        /// Set by WriteLog just before WriteLogTXT runs; WriteLogTXT copies it on entry.
        /// </summary>
        private string DateTimeText = "";
        [DataMember]
        public Table_MEM mt_LogTable;

        /// <summary>
        /// Deleting an earlier file is optional, and a failure to delete is reported without
        /// stopping construction. locker must exist before any write because both WriteLogTXT
        /// bodies lock on it.
        /// </summary>
        public wqLog(string LogFileName, bool DeletePreviousYN)
        {
            _LogFileName = LogFileName;
            if (DeletePreviousYN)
            {
                try
                {
                    FileFolderTools.File_DeleteIfExists(LogFileName);
                }
                catch (Exception ex)
                {
                    OSTools.LogErrBugSnag("AdminTools\\LogWriter.cs", "LogWriter-1", "Error while Deleting Log file: " + LogFileName, ex.Message, ex, "");
                }
            }
            locker = new object();
            CreateMemoryTable();
        }



        /// <summary>
        /// Defines nine typed fields in mt_LogTable, with MsgID as the primary key.
        /// </summary>
        private void CreateMemoryTable()
        {
            mt_LogTable = new Table_MEM("LogTable");
            mt_LogTable.Field_AddEdit("MsgID", "MsgID", 5, 0, 45, Table_MEM.ROE.Editable, true, 1, Table_MEM.DataBaseFieldTypes.dbf_Int64);
            mt_LogTable.Field_AddEdit("EnableDisable", "YN", 1, 0, 30, Table_MEM.ROE.Editable, true, 2, Table_MEM.DataBaseFieldTypes.dbf_Boolean);
            mt_LogTable.Field_AddEdit("ProjectName", "Proj Name", 50, 0, 80, Table_MEM.ROE.Editable, true, 3, Table_MEM.DataBaseFieldTypes.dbf_String);
            mt_LogTable.Field_AddEdit("MsgLevel", "Level", 1, 0, 40, Table_MEM.ROE.Editable, true, 4, Table_MEM.DataBaseFieldTypes.dbf_Int32);
            mt_LogTable.Field_AddEdit("GrpNameA", "GrpA", 3, 0, 150, Table_MEM.ROE.Editable, true, 5, Table_MEM.DataBaseFieldTypes.dbf_String);
            mt_LogTable.Field_AddEdit("GrpNameB", "GrpB", 3, 0, 80, Table_MEM.ROE.Editable, true, 6, Table_MEM.DataBaseFieldTypes.dbf_String);
            mt_LogTable.Field_AddEdit("GrpNameC", "GrpC", 3, 0, 100, Table_MEM.ROE.Editable, true, 7, Table_MEM.DataBaseFieldTypes.dbf_String);
            mt_LogTable.Field_AddEdit("MsgDateTime", "Date Time", 1, 0, 210, Table_MEM.ROE.Editable, true, 8, Table_MEM.DataBaseFieldTypes.dbf_String);
            mt_LogTable.Field_AddEdit("Msg", "Message", 500, 0, 1000, Table_MEM.ROE.Editable, true, 9, Table_MEM.DataBaseFieldTypes.dbf_String);
            mt_LogTable.Field_SetPrimaryKey("MsgID");
        }


        /// <summary>
        /// Same path as WriteLog(string): the message goes to the text-and-DB location, which
        /// writes the text file.
        /// </summary>
        public void WriteLogS(string Msg)
        {
            if (ForceLog == false)
                if (PAUSELOG == true)
                    return;

            WriteLog(LogWriteLocation.LogTextFileAndDB, Msg);
        }
        public void WriteLog(string Msg)
        {
            if (ForceLog == false)
                if (PAUSELOG == true)
                    return;

            WriteLog(LogWriteLocation.LogTextFileAndDB, Msg);
        }



        /// <summary>
        /// Sends the text to Bugsnag as a new exception. It checks neither PAUSELOG nor ForceLog
        /// and writes nothing to the log file.
        /// </summary>
        public void LogBugSnag(string Msg)
        {
            Bugsnag.Clients.WPFClient.Notify(new Exception(Msg));
        }


        /// <summary>
        /// Time of the current write, shared across calls like DateTimeText.
        /// </summary>
        DateTime LogTime;

        /// <summary>
        /// Writes to LogFileNameNEW instead of LogFileName and leaves LogFileName unchanged.
        /// </summary>
        public void WriteLog(string LogFileNameNEW, string Msg)
        {
            if (ForceLog == false)
                if (PAUSELOG == true)
                    return;
            LogTime = DateTime.Now;
            // The timestamp is built by hand. Day and month are padded to two digits and the year
            // to four. The time is TimeOfDay to the millisecond, so 07:05:09.1234567 gives
            // 07:05:09.123, and a whole second gives 07:05:09.000.
            DateTimeText = "'" + LogTime.Day.ToString("0#") + "/" + LogTime.Month.ToString("0#") + "/" + LogTime.Year.ToString("000#") + " " + LogTime.TimeOfDay.ToString(@"hh\:mm\:ss\.fff");

            WriteLogTXT(LogFileNameNEW, Msg);
        }


        public void WriteLog(LogWriteLocation LogLoc, string Message)
        {
            if (ForceLog == false)
                if (PAUSELOG == true)
                    return;
            // The stamp is taken before routing, so even a DBFile call updates DateTimeText.
            LogTime = DateTime.Now;
            DateTimeText = "'" + LogTime.Day.ToString("0#") + "/" + LogTime.Month.ToString("0#") + "/" + LogTime.Year.ToString("000#") + " " + LogTime.TimeOfDay.ToString(@"hh\:mm\:ss\.fff");
            // LogTextFile and LogTextFileAndDB both write the text line, while DBFile and any
            // other value write nothing.
            switch (LogLoc)
            {
                case LogWriteLocation.LogTextFile:
                    {
                        WriteLogTXT(Message);
                        break;
                    }

                case LogWriteLocation.LogTextFileAndDB:
                    {
                        WriteLogTXT(Message);
                        break;
                    }

                case LogWriteLocation.DBFile:
                    {
                        break;
                    }


                default:
                    {
                        break;
                    }
            }
        }


        /// <summary>
        /// For synchronisation of thread lock
        /// </summary>
        private object locker;

        /// <summary>
        /// Marker "!`" anywhere in the message drops the timestamp for that line. It is removed
        /// before the other backticks are expanded, so it adds no padding. Each remaining backtick
        /// is replaced with the LeftSpace padding, which lets a message indent continuation text.
        /// </summary>
        private void WriteLogTXT(string Message)
        {
            string msgN = "";
            // "!`" clears this line's own copy, so another thread's line keeps the shared timestamp.
            string TimeText = DateTimeText;
            if (ForceLog == false)
                if (PAUSELOG == true)
                    return;
            try
            {
                // Everything from the replacements to the file write runs under one lock, so lines
                // from different threads never interleave.
                lock (locker)
                {
                    if (Message.Contains("!`"))
                    {
                        TimeText = "";
                        Message = Message.Replace("!`", "");
                    }

                    Message = Message.Replace("`", " ".Repeat(_LeftSpace) ?? "");
                    // Only when the file is missing: its folder is created if needed. If creating
                    // it throws or the folder still does not exist, the line is dropped without
                    // error.
                    if (File.Exists(LogFileName) == false)
                    {
                        string dirname = Path.GetDirectoryName(LogFileName);
                        // A bare file name lies in the working folder.
                        if (dirname == "") dirname = ".";
                        try
                        {
                            if (Directory.Exists(dirname) == false)
                                Directory.CreateDirectory(dirname);

                            if (Directory.Exists(dirname) == false)
                                return;


                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }

                    // Tokens match only when the whole message equals them. The spaced forms
                    // indent a rule by LeftSpace, while the unspaced forms add LeftSpace to the
                    // rule's own length instead.
                    switch (Message)
                    {
                        case "%SPACE%":
                            {
                                msgN = " ".Repeat(_LeftSpace);
                                break;
                            }

                        case "%LINE -%":
                            {
                                msgN = " ".Repeat(_LeftSpace) + "-".Repeat(100);
                                break;
                            }

                        case "%LINE-%":
                            {
                                msgN = "-".Repeat(_LeftSpace + 100);
                                break;
                            }

                        case "%LINE =%":
                            {
                                msgN = " ".Repeat(_LeftSpace) + "=".Repeat(100);
                                break;
                            }

                        case "%LINE=%":
                            {
                                msgN = "=".Repeat(_LeftSpace + 100);
                                break;
                            }

                        default:
                            {
                                // With PrintDateTime on, a line marked "!`" is written bare;
                                // otherwise it is written as stamp, " : ", message.
                                if (_PrintDateTime)
                                {
                                    if (TimeText == "")
                                    {
                                        msgN = Message;
                                    }
                                    else
                                    {
                                        msgN = TimeText + " : " + Message;
                                    }
                                }
                                else
                                {
                                    msgN = " ".Repeat(_LeftSpace) + Message;
                                }
                                break;
                            }
                    }

                    // The sleep happens inside the lock, so it also spaces out writes waiting on
                    // other threads.
                    if (DelayTimer > 0)
                        Thread.Sleep(DelayTimer);
                    try
                    {
                        // The file is opened in append mode and closed for each line, so no handle
                        // is held between writes.
                        using (StreamWriter sw = new StreamWriter(LogFileName, true))
                        {
                            sw.WriteLine(msgN);
                        }
                    }
                    catch (Exception)
                    {
                        // One retry after another DelayTimer pause; a second failure drops the
                        // line silently.
                        if (DelayTimer > 0)
                            Thread.Sleep(DelayTimer);
                        try
                        {
                            using (StreamWriter sw = new StreamWriter(LogFileName, true))
                            {
                                sw.WriteLine(msgN);
                            }
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }
            }

            catch (Exception)
            {


            }
        }


        /// <summary>
        /// Same steps as the other WriteLogTXT, but every file operation uses LogFileNameNEW; a
        /// change to the formatting or markers must be made in both bodies.
        /// </summary>
        private void WriteLogTXT(string LogFileNameNEW, string Message)
        {
            string msgN = "";
            // "!`" clears this line's own copy, so another thread's line keeps the shared timestamp.
            string TimeText = DateTimeText;
            if (ForceLog == false)
                if (PAUSELOG == true)
                    return;
            try
            {
                lock (locker)
                {
                    if (Message.Contains("!`"))
                    {
                        TimeText = "";
                        Message = Message.Replace("!`", "");
                    }

                    Message = Message.Replace("`", " ".Repeat(_LeftSpace) ?? "");
                    // The folder check and creation apply to LogFileNameNEW's folder, with a bare
                    // file name meaning the working folder.
                    if (File.Exists(LogFileNameNEW) == false)
                    {
                        string dirname = Path.GetDirectoryName(LogFileNameNEW);
                        if (dirname == "") dirname = ".";
                        try
                        {
                            if (Directory.Exists(dirname) == false)
                                Directory.CreateDirectory(dirname);

                            if (Directory.Exists(dirname) == false)
                                return;


                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }

                    switch (Message)
                    {
                        case "%SPACE%":
                            {
                                msgN = " ".Repeat(_LeftSpace);
                                break;
                            }

                        case "%LINE -%":
                            {
                                msgN = " ".Repeat(_LeftSpace) + "-".Repeat(100);
                                break;
                            }

                        case "%LINE-%":
                            {
                                msgN = "-".Repeat(_LeftSpace + 100);
                                break;
                            }

                        case "%LINE =%":
                            {
                                msgN = " ".Repeat(_LeftSpace) + "=".Repeat(100);
                                break;
                            }

                        case "%LINE=%":
                            {
                                msgN = "=".Repeat(_LeftSpace + 100);
                                break;
                            }

                        default:
                            {
                                if (_PrintDateTime)
                                {
                                    if (TimeText == "")
                                    {
                                        msgN = Message;
                                    }
                                    else
                                    {
                                        msgN = TimeText + " : " + Message;
                                    }
                                }
                                else
                                {
                                    msgN = " ".Repeat(_LeftSpace) + Message;
                                }
                                break;
                            }
                    }

                    // Sleeps under the lock, exactly as the LogFileName version does.
                    if (DelayTimer > 0)
                        Thread.Sleep(DelayTimer);
                    try
                    {
                        using (StreamWriter sw = new StreamWriter(LogFileNameNEW, true))
                        {
                            sw.WriteLine(msgN);
                        }
                    }
                    catch (Exception)
                    {
                        // Single retry for LogFileNameNEW; if it also fails, the line is dropped
                        // without error.
                        if (DelayTimer > 0)
                            Thread.Sleep(DelayTimer);
                        try
                        {
                            using (StreamWriter sw = new StreamWriter(LogFileNameNEW, true))
                            {
                                sw.WriteLine(msgN);
                            }
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }
            }

            catch (Exception)
            {


            }
        }
    }
}
