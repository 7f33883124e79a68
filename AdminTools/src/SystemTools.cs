/*
 * Wraps Windows administration steps for one application: stopping, deleting, uninstalling and
 * installing Windows services, killing processes by name, writing .lnk shortcuts, finding and
 * running a TAP network driver installer, adding a per-user Run registry entry, checking for
 * required resource files and copying embedded resource streams to disk. Logging goes through the
 * public wqLG field, which the constructor never assigns, so a caller must set it before calling
 * any logging method. Service_Stop, Service_Delete and Service_UnInstall raise the private
 * StopLocalLOG flag around their own IsServiceExist call, which keeps that check out of the log,
 * and then clear it. The parameterless helpers act on the _ServiceName and _ProcessName values set
 * in the constructor.
 */
using static AdminTools.FileFolderTools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using IWshRuntimeLibrary;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using File = System.IO.File;

namespace AdminTools
{
    /// <summary>
    /// System Tools
    /// </summary>
    public class SystemTools
    {
        /// <summary>
        /// wqLog
        /// </summary>
        public wqLog wqLG;

        /// <summary>
        /// StopLocalLOG
        /// </summary>
        private bool StopLocalLOG;

        /// <summary>
        /// _ServiceName
        /// </summary>
        public string _ServiceName;

        /// <summary>
        /// _ProcessName
        /// </summary>
        public string _ProcessName;

        /// <summary>
        /// timeout
        /// </summary>
        TimeSpan timeout = TimeSpan.FromMilliseconds(2000);

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemTools"/> class.
        /// </summary>
        public SystemTools()
        {
            // Service and process names used by the parameterless helpers; StopAndDeleteServices,
            // KillAllProcess, IsServiceExist() and InstallService's retry act on these two values.
            _ServiceName = "WelvoFen";
            _ProcessName = "DalriRen";
        }

        /// <summary>
        /// Stop And Delete Services
        /// </summary>
        public void StopAndDeleteServices()
        {
            // Stops first, then deletes. Service_Stop only logs and returns when the service is
            // missing, and Service_Delete then logs and returns false, so calling the pair when
            // nothing is installed just writes log lines.
            Service_Stop(_ServiceName);
            Service_Delete(_ServiceName);
        }

        /// <summary>
        /// Kill All Process
        /// </summary>
        public void KillAllProcess()
        {
            // Process.GetProcessesByName matches names without the .exe extension. Each call
            // returns false and kills nothing when no process of that name is running.
            KillProcess_ByName(_ProcessName);
            KillProcess_ByName(_ServiceName);
        }

        /// <summary>
        /// Kill Process *.exe By Name
        /// </summary>
        /// <param name="PrName"></param>
        /// <returns></returns>
        public bool KillProcess_ByName(string PrName)
        {
            // isKilled becomes true at the first successful Kill. If a later Kill throws, the
            // catch returns false even though earlier processes may already be gone.
            var isKilled = false;
            // When no process carries the name, nothing is killed and false is returned.
            if (Process.GetProcessesByName(PrName).Length == 0)
            {
                wqLG.WriteLog("KillProcess_ByName: " + PrName);
                return false;
            }
            wqLG.WriteLog("KillProcess_ByName: " + PrName);
            try
            {
                // The process list is fetched a second time here, so a process that exits after
                // the check above simply drops out of the loop.
                Process[] myProcesses = Process.GetProcessesByName(PrName);
                foreach (var pro in myProcesses)
                {
                    pro.Kill();
                    isKilled = true;
                }
                if (isKilled)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                wqLG.WriteLog("ERROR KillProcess_ByName: " + PrName + ", " + ex.Message);
                return false;
            }
            // Reached only when this second lookup finds no processes, so it returns false.
            return isKilled;
        }

        /// <summary>
        /// Kill All Process By Name
        /// </summary>
        /// <param name="ProcessName"></param>
        public void KillAllProcessByName(string ProcessName)
        {
            // Unlike KillProcess_ByName, this returns nothing and logs each process's id, name and
            // machine before killing it. An exception on one process ends the loop and leaves the
            // remaining processes running.
            wqLG.WriteLog("Start Process Kill: " + ProcessName);
            try
            {
                Process[] workers = Process.GetProcessesByName(ProcessName);
                foreach (Process worker in workers)
                {
                    wqLG.WriteLog(String.Format("  Process: {0}, {1}, {2}", worker.Id, worker.ProcessName, worker.MachineName));
                    worker.Kill();
                }
            }
            catch (Exception exp)
            {
                wqLG.WriteLog("ERR: Start Process Kill: " + exp.Message);
            }
        }

        /// <summary>
        /// Services Is Exist
        /// </summary>
        /// <returns></returns>
        public bool IsServiceExist()
        {
            return IsServiceExist(_ServiceName);
        }

        /// <summary>
        /// Services Is Exist
        /// </summary>
        /// <param name="ServiceName"></param>
        /// <returns></returns>
        public bool IsServiceExist(string ServiceName)
        {
            // Enumerates every installed service and compares ServiceName with ==. The match is
            // exact and case-sensitive, so "welvofen" would not find "WelvoFen".
            var result = (ServiceController.GetServices()
                       .FirstOrDefault(s => s.ServiceName == ServiceName) != null);
            // The service helpers set StopLocalLOG around their own call to this method, so only
            // their own messages are logged.
            if (!StopLocalLOG)
            {
                wqLG.WriteLog(string.Format("IsServiceExist: {0}: {1}", ServiceName, result));
            }
            return result;
        }

        /// <summary>
        /// Stop Service
        /// </summary>
        public void Service_Stop()
        {
            Service_Stop(_ServiceName);
        }

        /// <summary>
        /// Stop Service - ServiceName
        /// </summary>
        /// <param name="ServiceName"></param>
        public void Service_Stop(string ServiceName)
        {
            StopLocalLOG = true;
            if (!IsServiceExist(ServiceName))
            {
                wqLG.WriteLog("Service Not Found while Service_Stop: " + ServiceName);
                // Resetting the flag on this early return lets later existence checks log again.
                StopLocalLOG = false;
                return;
            }
            var serviceController = new ServiceController(ServiceName);

            // Only a Running service is stopped. A paused, pending or already stopped service is
            // just closed.
            if (serviceController.Status == ServiceControllerStatus.Running)
            {
                try
                {
                    wqLG.WriteLog("Stopping Service: " + ServiceName);
                    serviceController.Stop();
                    // Waits at most the 2000 ms timeout field. If the service has not stopped by
                    // then, WaitForStatus throws System.ServiceProcess.TimeoutException, which is
                    // logged, and the "Done" line is still written.
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    wqLG.WriteLog("Stopping Service: " + ServiceName + ":- (Process Completed)");
                }
                catch (Exception ex)
                {
                    wqLG.WriteLog("ERR: Stopping Service: " + ServiceName + ", " + ex.Message);
                }
                wqLG.WriteLog("Stopping Service: " + ServiceName + ", Done");
            }
            serviceController.Close();
            // This one-second pause happens whether or not a stop was requested, so every call
            // takes at least a second once the service exists.
            System.Threading.Thread.Sleep(1000);
            StopLocalLOG = false;
        }

        /// <summary>
        /// Service Delete - ServiceName
        /// </summary>
        /// <param name="ServiceName"></param>
        /// <returns></returns>
        public bool Service_Delete(string ServiceName)
        {
            StopLocalLOG = true;
            // Every exit path resets StopLocalLOG, as in Service_Stop.
            if (!IsServiceExist(ServiceName))
            {
                wqLG.WriteLog("Service Not Found while Service_Delete: " + ServiceName);
                StopLocalLOG = false;
                return false;
            }
            // Logging is switched back on before the delete so the remaining messages are
            // recorded.
            StopLocalLOG = false;
            wqLG.WriteLog("Service Deleting " + ServiceName + ", Started");
            // Runs the sc command-line tool with arguments of the form delete "<name>". Quotes are
            // stripped from the name so the argument can't be split, and standard output is
            // redirected, which requires UseShellExecute to be false.
            var startInfo = new ProcessStartInfo("sc") { Arguments = string.Format("delete \"{0}\"", ServiceName.Replace("\"", "")).Trim(), RedirectStandardOutput = true, UseShellExecute = false };
            Process process = Process.Start(startInfo);
            // Waits up to one second for sc and then drains its output. Any non-zero exit code is
            // logged and returned as false.
            process.WaitForExit(1000);
            process.StandardOutput.ReadToEnd();
            if (process.ExitCode != 0)
            {
                wqLG.WriteLog("Service Deleting " + ServiceName + ", ERR");
                return false;
            }
            wqLG.WriteLog("Service Deleting " + ServiceName + ", Done");
            return true;
        }

        /// <summary>
        /// Service Uninstall - ServiceName
        /// </summary>
        /// <param name="ServiceName"></param>
        /// <returns></returns>
        public bool Service_UnInstall(string ServiceName)
        {
            StopLocalLOG = true;
            // As in Service_Delete, the early return resets StopLocalLOG.
            if (!IsServiceExist(ServiceName))
            {
                wqLG.WriteLog("Service Not Found while Service_Delete: " + ServiceName);
                StopLocalLOG = false;
                return false;
            }
            StopLocalLOG = false;
            wqLG.WriteLog("Service Deleting " + ServiceName + ", Started");
            try
            {
                // Uninstalls through a ServiceInstaller that is given only the service name. Any
                // exception from the uninstall is logged and turned into a false result.
                var serviceInstaller = new ServiceInstaller();
                var context = new InstallContext("" , null);
                serviceInstaller.Context = context;
                serviceInstaller.ServiceName = ServiceName;
                serviceInstaller.Uninstall(null);
            }
            catch (Exception ex)
            {
                wqLG.WriteLog("ERR: Service_Delete(" + ServiceName + "): " + ex.Message);
                return false;
            }
            wqLG.WriteLog("Service Deleting " + ServiceName + ", Done");
            return true;
        }


        /// <summary>
        /// Create Short Cut
        /// </summary>
        /// <param name="app"></param>
        /// <param name="appStartMenuPath"></param>
        /// <param name="description"></param>
        public void createShortCut(string app, string appStartMenuPath, string description)
        {
            try
            {
                // Uses the Windows Script Host COM shell. CreateShortcut returns a shortcut object
                // for the .lnk path, and Save writes it out, so calling again with the same path
                // rewrites its target and description.
                var shell = new WshShell();
                

                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(appStartMenuPath);
                shortcut.Description = description;
                                
                shortcut.TargetPath = app;
                shortcut.Save();             
            }
            catch (Exception e)
            {
                // Failures are only logged and callers get no result, so a caller cannot tell
                // whether the shortcut was written.
                wqLG.WriteLog("Err while creating Desktop Shortcut: " + e.ToString() + ": " + e.Message);
            }

        }

        /// <summary>
        /// Create or Update App short cut at Desktop
        /// </summary>
        /// <param name="linkName">Shortcut name, NO EXTENSION</param>
        /// <param name="app">App Name</param>
        public void appShortcutToDesktop(string linkName, string app)
        {
            // Targets the all-users desktop, so a linkName of "Client" gives "<common
            // desktop>\Client.lnk".
            string deskDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), linkName + ".lnk");
            createShortCut(app, deskDir, "Shortcut for DalriRen");
        }

        /// <summary>
        /// Create or Update App short cut at Desktop
        /// </summary>
        /// <param name="linkName">Shortcut name, NO EXTENSION</param>
        /// <param name="pathToExe">Path to the .exe NO NEED TO CHANGE THIS</param>
        public void startMenuShortCut(String linkName, String pathToExe)
        {
            // Targets the current user's Start Menu under its Programs folder, so a linkName of
            // "Client" gives "<Start Menu>\Programs\Client.lnk".
            var shortcutLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", linkName + ".lnk");
            createShortCut(pathToExe, shortcutLocation, "Shortcut for DalriRen");
        }

        /// <summary>
        /// Install Service
        /// </summary>
        /// <param name="ExeFilename"></param>
        public void InstallService(string ExeFilename, bool RetryOnce = true)
        {
            try
            {
                // AssemblyInstaller loads the executable and runs the installer classes it
                // contains. Commit runs only after Install has returned without throwing.
                var installer = new AssemblyInstaller();
                installer.Path = ExeFilename;
                installer.UseNewContext = true;
                installer.Install(null);
                installer.Commit(null);
            }
            catch (Exception ex)
            {
                // Each failure is logged. After the first, the service of this name is uninstalled
                // and the install is retried once.
                wqLG.WriteLog("ERR: InstallService(" + ExeFilename + "): " + ex.Message);
                if (!RetryOnce) return;
                // The retry uninstalls _ServiceName rather than a name taken from ExeFilename, so
                // it only clears a conflict when the executable installs that service. Passing
                // false makes the second failure the last attempt.
                UninstallService(_ServiceName);
                InstallService(ExeFilename, false);
            }
        }

        /// <summary>
        /// Uninstall Service
        /// </summary>
        /// <param name="ServiceName"></param>
        public void UninstallService(string ServiceName)
        {
            //Get the path of the Log
            string TempPath = System.Environment.GetEnvironmentVariable("TEMP") + "\\";
            //Start Uninstalling the Service
            try
            {
                // Any exception is logged and swallowed, so callers cannot tell whether the
                // uninstall succeeded.
                var serviceInstaller = new ServiceInstaller();
                // The uninstall log is written to %TEMP% and named after the service, for example
                // WelvoFen.log.
                var context = new InstallContext(TempPath + ServiceName + ".log", null);
                serviceInstaller.Context = context;
                serviceInstaller.ServiceName = ServiceName;
                serviceInstaller.Uninstall(null);
            }
            catch (Exception ex)
            {
                wqLG.WriteLog("ERRROR while uninstall service: " + ServiceName + ", " + ex.Message);
            }
        }

        /// <summary>
        /// Determines whether [is tap driver installed].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is tap driver installed]; otherwise, <c>false</c>.
        /// </returns>
        public bool isTapDriverInstalled()
        {
            // The initial "." is overwritten by the ref overload, so this overload only returns
            // the bool and drops the adapter id.
            var ret = ".";
            return isTapDriverInstalled(ref ret);
        }

        /// <summary>
        /// Determines whether [is tap driver installed] Tap Driver Attrs,  [GUID] also updates tap_guid.
        /// </summary>
        /// <param name="tap_guid">The tap unique identifier of the device.</param>
        /// <returns>
        ///   <c>true</c> if [is tap driver installed]; otherwise, <c>false</c>.
        /// </returns>
        public bool isTapDriverInstalled(ref string tap_guid)
        {
            var ret = false;
            var retGUID = "not found";
            // Keeps adapters whose description contains the first text but not the longer variant
            // that extends it. Contains is case-sensitive, so the descriptions must match exactly
            // in case.
            var tap = NetworkInterface.GetAllNetworkInterfaces()
                                        .Where(a => a.Description
                                        .Contains("TAP-Windows Adapter V9")).ToList()
                                        .Where(b => !b.Description
                                        .Contains("TAP-Windows Adapter V9 for OpenVPN Connect")).ToList();
            if (tap.Count > 0)
            {
                // When several adapters match, the first one enumerated wins. On Windows, Id is
                // the interface GUID string.
                retGUID = tap[0].Id;
                ret = true;
            }


            // tap_guid is always assigned, and it becomes "not found" when no adapter matches.
            tap_guid = retGUID;
            return ret;
        }

        /// <summary>
        /// Installs the tap driver.
        /// </summary>
        /// <returns></returns>
        public string InstallTAPDriver(bool showMsg)
        {
            // With showMsg set, a blocking message box appears before any check, so the call waits
            // until the user clicks OK.
            if (showMsg)
            {
                MessageBox.Show("Tap Driver is not installed, click OK to install it.");
            }
            // The path is BaseDirectory plus a relative path. A missing file is logged and returns
            // "exe not found" without starting anything.
            string path = AppDomain.CurrentDomain.BaseDirectory + "Resources\\driver\\tap.exe";
            if (!File.Exists(path))
            {
                wqLG.WriteLog("ERR File Not Found: " + path);
                return "exe not found";
            }

            wqLG.WriteLog("Installing TAP driver: " + path);
            try
            {
                Process proc = new Process();
                proc.StartInfo = new ProcessStartInfo();
                proc.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "\\Resources\\driver\\tap.exe";
                proc.Start();
                // Waits with no timeout for the installer to exit, and the exit code is not read.
                // "OK" therefore means only that the process started and ended.
                proc.WaitForExit();
            }
            catch (Exception)
            {
                // A failure to start returns "ERR" without logging, so the possible results are
                // "exe not found", "ERR" and "OK".
                return "ERR";
            }

            return "OK";
        }

        /// <summary>
        /// Places the in startup.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="path">The path.</param>
        public void PlaceInStartup(string name, string path)
        {
            try
            {
                // Writes name=path under the current user's Run key, whose entries Windows starts
                // when that user logs on. An existing value with the same name is replaced. Every
                // exception, including the one from a null key when OpenSubKey finds no key, is
                // swallowed.
                var rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                rk.SetValue(name, path);
            }
            catch { }
        }


        /// <summary>
        /// Checks the C# resources.
        /// </summary>
        /// <returns></returns>
        public List<FileProp> IsResourceFilesAvailable(string AppPath, bool MissingListOnly)
        {
            // All 20 entries are built with IsActive true, so the Where filter keeps them all.
            // Setting IsActive to false on an entry is how it would be skipped. CheckSize and
            // CheckVersion are not read here.
            var resF = new List<FileProp>
            {
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\data\\ca1.ca" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\data\\ca2.ca" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\data\\tcp.tls" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\data\\udp.tls" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\driver\\tap.exe" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\devcon.exe" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\openssl.exe" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\openvpn.exe" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\openvpnserv.exe" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\openvpnserv2.exe" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\tapinstall.exe" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\tapinstallWin32.exe" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\tapinstallWin64.exe" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\libeay32.dll" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\liblzo2-2.dll" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\libpkcs11-helper-1.dll" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\libssl32.dll" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\msvcr100.dll" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\ssleay32.dll" },
                new FileProp { IsActive = true, CheckSize = false, CheckVersion = false, FileName = "Resources\\Setup.Ps1" }
            }.Where(a => a.IsActive).ToList();

            foreach (var item in resF)
            {
                // AppPath and the entry are joined with a backslash, so "C:\App" gives
                // "C:\App\Resources\data\ca1.ca". Only the file's existence is tested.
                item.IsFileExist = File.Exists(AppPath + "\\" + item.FileName);
            }

            if (MissingListOnly)
            {
                // Returns only the missing files, sorted by FileName, and an empty list means
                // every file is present. The full list keeps declaration order.
                return resF.Where(a => a.IsActive == true && a.IsFileExist == false).OrderBy(a => a.FileName).ToList();
            }

            return resF;
        }

        /// <summary>
        /// Dumps all the files from the assembly
        /// </summary>
        /// <param name="ResourceStream">The stream to save.</param>
        /// <param name="FileName">Name of the file.</param>
        /// <param name="SavePath">The save path.</param>
        /// <returns></returns>
        public bool Save_EmbedResource(Stream ResourceStream, string FileName, string SavePath)
        {
            // The stream is logged through its ToString, which is its type name unless the type
            // overrides it, and this happens before the null check.
            wqLG.WriteLog(String.Format("Save_EmbedResource(): {0}, {1}, {2}", ResourceStream, FileName, SavePath));
            if (ResourceStream == null)
            {
                wqLG.WriteLog("Embed file not found: " + FileName);
                return false;
            }

            var SaveFile = "";
            // Adds a separator only when SavePath does not already end in one, so "C:\Out\" and
            // "C:\Out" with "a.dll" both give "C:\Out\a.dll".
            if ((SavePath.LastIndexOf("\\") + 1) == SavePath.Length)
            {
                SaveFile = SavePath + FileName;
            }
            else
            {
                SaveFile = SavePath + "\\" + FileName;
            }

            wqLG.WriteLog("Saving DalriRen '" + FileName + "', Path: " + SavePath);

            // File_DeleteIfExists comes from the static import of FileFolderTools and is called
            // before the file is recreated with FileMode.Create.
            File_DeleteIfExists(SaveFile);
            try
            {
                using (FileStream fileToSave = new FileStream(SaveFile, FileMode.Create))
                {
                    // Copying starts from the stream's current Position. Each pass asks for Length
                    // bytes into a buffer of that size, and the loop ends once Position reaches
                    // Length.
                    while (ResourceStream.Position < ResourceStream.Length)
                    {
                        byte[] buffer = new byte[ResourceStream.Length];
                        ResourceStream.Read(buffer, 0, (int)ResourceStream.Length);
                        fileToSave.Write(buffer, 0, (int)ResourceStream.Length);
                    }
                }
                // The resource stream is closed here only after a successful copy.
                ResourceStream.Close();
            }
            catch (Exception)
            {
                // Only the file name is logged, not the exception text, and false is returned.
                wqLG.WriteLog("ERR: Saving DalriRen file '" + FileName + "'");
                return false;
            }
            wqLG.WriteLog("Saving DalriRen file '" + FileName + "', Done");
            return true;
        }

        /// <summary>
        /// Init Host File Controller
        /// </summary>
        /// <param name="HostFileName"></param>
        /// <returns></returns>
        public static HostFileController HFC_Ready(string HostFileName, ref int cnt)
        {
            // LoadFile receives the caller's cnt, and its return value replaces cnt through ref,
            // so the counter carries across calls. An exception from LoadFile reaches the caller.
            var HFC = new HostFileController();
            try
            {
                cnt = HFC.LoadFile(HostFileName, cnt);
                return HFC;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
    }
}
