/*
 * Runs as a Windows service that builds a VPNAdmin object for logging, registry and NIC work, then
 * hosts the QUARIRIX WCF service over HTTP and net.tcp on localhost. The constructor picks the
 * install folder, which becomes FilePath. Shutdown and dispose both run NIC.bat from that folder.
 * Every method relies on vADMIN, which only the constructor creates.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Timers;

using DalriRenLibrary;
using AdminTools;
using Microsoft.Win32;

namespace WelvoFen
{
	public class WelvoFen : ServiceBase
	{
		private ServiceHost m_svcHost = null;
		private Timer statusChecker = new Timer();

		public AdminTools.VPNAdmin vADMIN;
		private string BinPath;
		private bool PauseLogWrite = false;

		const string QUARIRIXPipeName = "QUARIRIXPipe";     //pipe name must be same in service and app

		private System.ComponentModel.IContainer components;

		private string AppDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)+ "\\DalriRen";
		private string FilePath = "";
		private string MachineName = "";
		private string MachineUserName ="";
		private string OSDriveLetter = "";

		public WelvoFen()
		{
			MachineName = OSTools.MachineName(true);
			MachineUserName = OSTools.MachineUserName(false);
			// The system's drive, e.g. "C:"; a run under Mono points SystemDrive at a folder of its own.
			OSDriveLetter = System.Environment.GetEnvironmentVariable("SystemDrive");

			AppDataFolder = OSDriveLetter+ "\\Users\\"+MachineUserName +"\\AppData\\Local\\DalriRen";

			string LogFile = AppDataFolder + "\\QUARIRIX_ServiceBG.LOG";

			if (vADMIN == null)
			{
				vADMIN = new VPNAdmin(LogFile, true, PauseLogWrite, AppDataFolder);
			}

			vADMIN.wqLG.WriteLog("SERVICE: Background Process Before Initialize (Start)");
			vADMIN.wqLG.WriteLog("Registry Read, Start.");
			// A failed registry read is logged and reported, but construction goes on, so the
			// install path below may fall back.
			if (!vADMIN.RegInfo.ReadRegistry(true, RegistryView.Default, true))
			{
				   vADMIN.wqLG.WriteLog(vADMIN.RegInfo.RegErrMsg ?? "");
					vADMIN.wqLG.LogBugSnag(vADMIN.RegInfo.RegErrMsg);
			}
			else
			{
				vADMIN.wqLG.WriteLog("Registry Read, Done.");

				vADMIN.wqLG.WriteLog("Machine Name: '" + MachineName + "', UserID: '" + MachineUserName +"'");
				vADMIN.RegInfo.LogRegistryData();
				DirectoryInfo info = new System.IO.DirectoryInfo(AppDataFolder);
				vADMIN.wqLG.WriteLog(string.Format("AppDataPath-1: {0}: {1}",AppDataFolder, info.Exists));
				vADMIN.wqLG.WriteLog("AppDataPath-2: " + vADMIN.RegInfo.reg_AppData);
			}

			vADMIN.wqLG.WriteLog("Windows Path: " + System.Environment.SystemDirectory);

			// A null or empty registry install location falls back to CurrentInstallPath. The
			// result also becomes FilePath, the folder holding the NIC.bat that shutdown and
			// dispose run.
			if (vADMIN.RegInfo.reg_InstallLocation != null && vADMIN.RegInfo.reg_InstallLocation != "")
			{
				BinPath = vADMIN.RegInfo.reg_InstallLocation;
			}
			else
			{
				BinPath = vADMIN.RegInfo.CurrentInstallPath;
			}
			vADMIN.wqLG.WriteLog("SERVICE: Background Process Before Initialize (Done)" + System.Environment.NewLine);

			   // Gives the NIC manager the same logger, so its messages go to the same log file.
			   vADMIN.NICmgr.LGnic = vADMIN.wqLG;

			   FilePath = BinPath;

			vADMIN.wqLG.WriteLog("SERVICE: Background Process Initialize (start)");
			// This must come after vADMIN exists, since it logs through it. It also creates
			// components, which Dispose checks before doing its cleanup.
			InitializeComponent();

			vADMIN.wqLG.WriteLog("SERVICE: Background Process Initialize (done)");
			vADMIN.wqLG.WriteLog("%LINE-%");

		}


		protected override void OnStart(string[] args)
		{
			vADMIN.wqLG.WriteLog("OnStart(): Start");

			vADMIN.NICmgr.DNS_UnProtect(false);

			// The interval is 600000 ms (ten minutes), but the timer is left disabled, so
			// OnElapsedTime does not fire unless something enables it.
			statusChecker.Elapsed += new ElapsedEventHandler(OnElapsedTime);
			statusChecker.Interval = 600000; //number in milisecinds
			statusChecker.Enabled = false;

			// A host left over from an earlier start is closed before a new one claims the same
			// ports.
			if (m_svcHost != null)
			{
				m_svcHost.Close();
			}

			string TCPPath = "net.tcp://localhost:24802/QUARIRIXService"; // If use "net.tcp" then can NOT Call Enpoints with "http://"
			string HTTPPath = "http://localhost:24803/QUARIRIXService"; // This is udes for browsers accessing service

			// There is one base address per scheme, and each endpoint below is added with a full
			// address that matches one of them.
			Uri[] baseAddress = new Uri[] { new Uri(HTTPPath), new Uri(TCPPath) };
			m_svcHost = new ServiceHost(typeof(global::WelvoFen.WCF.VPNService), baseAddress);

			ServiceMetadataBehavior metadataBehavior = new ServiceMetadataBehavior();
			m_svcHost.Description.Behaviors.Add(metadataBehavior);

			BasicHttpBinding binding1 = new BasicHttpBinding();
			m_svcHost.AddServiceEndpoint(typeof(global::WelvoFen.WCF.QUARIRIXService), binding1, HTTPPath);
			m_svcHost.AddServiceEndpoint(typeof(IMetadataExchange), MetadataExchangeBindings.CreateMexHttpBinding(), "mex");

			NetTcpBinding binding2 = new NetTcpBinding();
			m_svcHost.AddServiceEndpoint(typeof(global::WelvoFen.WCF.QUARIRIXService), binding2, TCPPath);
			// Mono's net.tcp has no port sharing, so there a second listener on the same port fails.
			if (Type.GetType("Mono.Runtime") == null)
				m_svcHost.AddServiceEndpoint(typeof(IMetadataExchange), MetadataExchangeBindings.CreateMexTcpBinding(), "mex");

			// Opening starts the listeners on both ports; if this throws, OnStart does not
			// complete.
			m_svcHost.Open();
			vADMIN.wqLG.WriteLog("OnStart(): done");
			vADMIN.wqLG.WriteLog("%LINE-%");

		}

		protected override void OnStop()
		{
			vADMIN.wqLG.WriteLog("OnStop(): Start");
			if (m_svcHost != null)
			{
				m_svcHost.Close();
				// Clearing the field means a later OnStart finds no host to close.
				m_svcHost = null;
			}

			vADMIN.wqLG.WriteLog("OnStop(): done");
			vADMIN.wqLG.WriteLog("%LINE-%");
		}

		protected override void OnShutdown()
		{
			vADMIN.wqLG.WriteLog("07: OnShutdown() : "+FilePath);

			// Runs FilePath\NIC.bat at system shutdown, before the base class handles the
			// shutdown.
			vADMIN.NICmgr.RunCommand(FilePath + "\\NIC.bat",false);

			base.OnShutdown();
			vADMIN.wqLG.WriteLog("%LINE-%");
		}

		private void OnElapsedTime(object sender, ElapsedEventArgs e)
		{
			statusCheck();
		}

		private void statusCheck()
		{
			DalriRenLibrary.vpn.isConnected();
		}

		protected override void Dispose(bool disposing)
		{
			// The cleanup runs only on a managed dispose, and only after InitializeComponent has
			// created components.
			if (disposing && (components != null))
			{
				vADMIN.wqLG.WriteLog("Services Dispose(): "+ FilePath);
				// This must come before DeleteXML. MakeEndScript returns early when the NIC XML
				// file is missing, and DeleteXML removes that file.
				MakeEndScript(FilePath);

				DeleteXML(FilePath);
				vADMIN.NICmgr.RunCommand(FilePath + "\\NIC.bat", false);
				components.Dispose();
			}

			base.Dispose(disposing);
			vADMIN.wqLG.WriteLog("%LINE=%");
		}


		#region Service Code Generated
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.ServiceName = "WelvoFen";
			vADMIN.wqLG.WriteLog("    WelvoFen.Designer.cs: InitializeComponent; START");
		}
		#endregion

		//************** NIC/VPN C2 SCRIPT ACTIONS *******************
		private void DeleteXML(string xmlFileName)
		{
			string xmlPath = vADMIN.RegInfo.reg_NIC_xml;

			vADMIN.wqLG.WriteLog("05-B: DeleteXML(): " + xmlPath);
			// The file is deleted only if present, but DelNIC_VPN is called either way.
			if (File.Exists(xmlPath))
			{
				File.Delete(xmlPath);
			}
			DalriRenLibrary.vpn.DelNIC_VPN();
		}

		private void MakeEndScript(string FilePath)
		{
			string xmlPath = vADMIN.RegInfo.reg_NIC_xml;
			vADMIN.wqLG.WriteLog("06:  MakeEndScript()");
			if (!File.Exists(xmlPath))
			{
				vADMIN.wqLG.WriteLog("   NIC.xml File NOT found: " + xmlPath);
				return;
			}
			vADMIN.wqLG.WriteLog("   NIC.xml File Found: " + xmlPath);

			vADMIN.NICmgr.LoadDS(xmlPath??"");     // Load the NIC.DNS from in XML file

			vADMIN.NICmgr.LogNIC(vADMIN.wqLG);  // log just be called after loadDS method

			// The script targets FilePath\NIC.bat, the same file that OnShutdown and Dispose run.
			vADMIN.NICmgr.Script_UnProtectDNS(FilePath + "\\NIC.bat", true);
		}

	}
}
