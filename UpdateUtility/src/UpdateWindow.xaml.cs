/*
 * Downloads an MSI installer from the URL passed to the constructor into a folder under the temp
 * directory, shows its progress, then removes an installed product and launches the downloaded
 * installer. Loading the grid starts the download. The download's completion event calls
 * UpdateBuild, which runs the uninstall and then the install. The static DownloadPath and FileName
 * are shared between DownloadUpdate, which sets FileName, and InstallCommand, which reads both.
 * Execute is a separate helper that runs a program hidden and collects its standard output, with a
 * time limit.
 */
namespace UpdateUtility
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
    using System.Net;
    using System.Text;
    using System.Windows;
    using Microsoft.VisualBasic;

    public partial class UpdateWindow : Window
	{
		private string downloadurl; 
        /// <summary>
        /// GetTempPath ends with a separator, so plain concatenation gives a folder directly inside
        /// temp. DownloadUpdate creates the folder if it is missing.
        /// </summary>
        public static string DownloadPath { get; set; } = Path.GetTempPath() + "DalriRen";
        
        /// <summary>
        /// Only DownloadUpdate sets this, so InstallCommand depends on a download having been
        /// started first.
        /// </summary>
        public static string FileName { get; set; } 
        
        private static string DownloadUrl { get; set; } 


        public string Url { get; set; }

		 

		/// <summary>
		/// The URL is only stored here. DownloadUpdate parses it, and a malformed URL throws there
		/// and ends up as the status text.
		/// </summary>
		public UpdateWindow(string downloadurl)
		{
			this.InitializeComponent();
			this.downloadurl = downloadurl;
		}
		 
		public void DownloadUpdate()
		{
			try
			{
				if (!Directory.Exists(DownloadPath))
				{
					Directory.CreateDirectory(DownloadPath);
				}

				FileName = "dalriren.msi";
				WebClient wb = new WebClient();
				this.LblStatus.Text = "Downloading Update...";
                wb.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Wb_DownloadProgressChanged);
                wb.DownloadFileCompleted += new AsyncCompletedEventHandler(Wb_DownloadFileCompleted);
				// These settings apply to the whole process and are set before the request starts,
				// so the HTTPS connection uses TLS 1.2.
				ServicePointManager.Expect100Continue = true;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // This call returns at once. WebClient raises the progress and completion events
                // on the captured UI context, which lets the handlers update the controls.
                wb.DownloadFileAsync(new Uri(this.downloadurl), Path.Combine(DownloadPath, FileName));
                   
            } 
			catch (Exception exception)
			{
				this.LblStatus.Text = "Download failed: " + exception.Message;
			}
		} 
		 
		private void Wb_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			try
			{
				this.PrgUpdating.Value = e.ProgressPercentage;
                // Integer division truncates to whole megabytes, so 5,500,000 bytes shows as 5 MB.
                // An unknown total length (-1) shows as 0 MB.
                this.LblProgress.Text = string.Format("{0} Downloaded {1} MB of {2} MB {3} % complete...", e.UserState, e.BytesReceived / 1024 / 1024, e.TotalBytesToReceive / 1024 / 1024, e.ProgressPercentage);
                
            } 
			catch (Exception)
			{
				
			}
		} 
		 
		private void Wb_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			try
			{
				// A failed or cancelled download leaves the installed version in place.
				if (e.Error != null || e.Cancelled)
				{
					this.LblStatus.Text = "Download failed: " + (e.Error?.Message ?? "cancelled");
					return;
				}
				// The last progress event may report less than 100, so the bar is set to 100
				// explicitly.
				this.PrgUpdating.Value = 100;
				this.LblStatus.Text = "Successfully Downloaded Update.";
				this.UpdateBuild();
			} 
			catch (Exception)
			{
				
			}
		} 
		 
		private void UpdateBuild()
		{
			this.LblStatus.Text = "Installing Downloaded File.";
			// UninstallCommand waits for msiexec to exit before the installer starts. The
			// installer is not awaited, so the final status can appear while it is still running.
			UpdateWindow.UninstallCommand();
			UpdateWindow.InstallCommand();
			this.LblStatus.Text = "Installed Downloaded File.";
		} 
		 
		private static void UninstallCommand()
		{
			try
			{
				// Runs msiexec through cmd to quietly remove the product with this code, without
				// restarting.
				var start = new ProcessStartInfo("cmd.exe", "/c msiexec /x {F8A44D04-F3DE-47D1-AD58-49BD19E28400} /quiet /norestart")
				{
					CreateNoWindow = true,
					UseShellExecute = false,
					RedirectStandardError = true,
					RedirectStandardOutput = true
				};
				Process process = Process.Start(start);
				if (process != null)
				{
					process.WaitForExit();

                    // The output is read only to drain it and is then discarded.
                    process.StandardOutput.ReadToEnd();
					process.StandardError.ReadToEnd();

					process.Close();
				}
			}
			catch (Exception)
			{
				
			}
		} 
		 
		private static void InstallCommand()
		{
			try
            {
                // The installer's path is quoted, so a space in it stays part of the path; cmd /c strips
                // the outer pair of quotes around the whole line.
                string path = "\"" + Path.Combine(DownloadPath, FileName) + "\" /q /norestart";
                AppWinStyle windowstyle = AppWinStyle.Hide;
                string commandfile = "cmd.exe /c \"" + path + "\"";
                // With Wait false, Shell returns as soon as the process starts.
                Interaction.Shell(commandfile, windowstyle, false, -1);
            }
            catch (Exception)
            {


            }
		} 

        /// <summary>
        /// Returns true only if the process exits within maxMilliseconds, 30 seconds by default.
        /// Standard error is redirected but never read. If starting the process throws, result
        /// stays null.
        /// </summary>
        public static bool Execute(string filename, string arguments, out string result, int maxMilliseconds = 30000)
        {
            bool isExited = false;
            result = null;
            try
            {
                ProcessStartInfo start = new ProcessStartInfo
                {
                    FileName = filename,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true
                };
                StringBuilder standardOut = new StringBuilder();
                using (Process p = Process.Start(start))
                {
                    if (p != null)
                    {
                        p.OutputDataReceived +=
                            delegate (object s, DataReceivedEventArgs d)
                            {
                                // This runs on a background thread. The final callback has null
                                // Data, which adds an empty line.
                                standardOut.AppendLine(d.Data);
                            };
                        p.BeginOutputReadLine();

                        if (!isExited)
                        {
                            
                            isExited = p.WaitForExit(maxMilliseconds);
                                

                        }
                    }
                }
                result = standardOut.ToString();
            }
            catch (Exception)
            {
               
            }
            return isExited;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Because the download starts here, showing the window is all a caller has to do to
            // start the update.
            DownloadUpdate();
        }
    }
}
