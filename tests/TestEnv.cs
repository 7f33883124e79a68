using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AdminTools;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One temp folder for the whole run. Mono's registry, the data folder and the system drive point
/// into it before any test touches them, and child processes inherit the same settings.
/// </summary>
static class TestEnv
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "wp-tests-" + Guid.NewGuid().ToString("N"));

    static TestEnv()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Root + "/registry");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root + "/data");
        Environment.SetEnvironmentVariable("SystemDrive", Root + "/drive");
    }

    public static string NewDir()
    {
        string Dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Dir);
        return Dir;
    }

    /// <summary>Runs Job with Dir as the working folder, where the tools put bare file names.</summary>
    public static void InDir(string Dir, Action Job)
    {
        string Old = Environment.CurrentDirectory;
        Environment.CurrentDirectory = Dir;
        try { Job(); } finally { Environment.CurrentDirectory = Old; }
    }

    public static wqLog Log() => new wqLog(Path.Combine(NewDir(), "test.log"), false);

    public static string Text(string FileName) => File.Exists(FileName) ? File.ReadAllText(FileName) : "";

    /// <summary>Points the stand-ins in stubs/bin at a new log file and gives its name.</summary>
    public static string StubLog()
    {
        string FileName = Path.Combine(NewDir(), "stub.log");
        Environment.SetEnvironmentVariable("STUB_LOG", FileName);
        return FileName;
    }

    /// <summary>
    /// Starts a copy of sleep under Name, so the process can be found and ended by that name.
    /// </summary>
    public static Process StartSleeper(string Dir, string Name)
    {
        File.Copy("/bin/sleep", Path.Combine(Dir, Name));
        return Process.Start(Path.Combine(Dir, Name), "60");
    }

    /// <summary>
    /// Puts the stand-in of RelPath's name (the TAP installer or the device tool) where the code
    /// looks for RelPath beside the running program. The test host's BaseDirectory has no trailing
    /// separator under Mono, and SystemTools joins it both with and without one, so both places get
    /// it: the first is the join without one.
    /// </summary>
    public static string[] PlaceDeviceTool(string RelPath)
    {
        string Base = AppDomain.CurrentDomain.BaseDirectory;
        string[] Targets = { Base + RelPath, Path.Combine(Base, RelPath) };
        foreach (string Target in Targets)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Target));
            File.Copy(Path.Combine(Base, Path.GetFileName(RelPath)), Target, true);
        }
        return Targets;
    }

    /// <summary>Writes the values the installer leaves in the registry; null removes the key.</summary>
    public static void SetRegistry(string InstallLocation, string AppData = "", string NIC_xml = "")
    {
        Registry.LocalMachine.DeleteSubKeyTree(RegistryInfo.KeyName, false);
        if (InstallLocation == null) return;
        using (var Key = Registry.LocalMachine.CreateSubKey(RegistryInfo.KeyName))
        {
            Key.SetValue("InstallLocation", InstallLocation);
            Key.SetValue("AppData", AppData);
            Key.SetValue("NIC_xml", NIC_xml);
        }
    }

    /// <summary>One adapter with two DNS servers, stored out of order, as NICManager.SaveDS writes it.</summary>
    public static string NICXml(string FirstDNS = "8.8.8.8") => "<NICDS>"
        + "<dtNICMaster><ID>a1</ID><Name>Wi-Fi</Name><Description>Card</Description><IsProtected>false</IsProtected><IsDNSAuto>true</IsDNSAuto></dtNICMaster>"
        + "<dtNICDetail><ID>a1</ID><DNSIndex>2</DNSIndex><DNSValue>8.8.4.4</DNSValue></dtNICDetail>"
        + "<dtNICDetail><ID>a1</ID><DNSIndex>1</DNSIndex><DNSValue>" + FirstDNS + "</DNSValue></dtNICDetail></NICDS>";

    /// <summary>
    /// The service's hosts file, SystemDirectory + \drivers\etc\hosts, is /drivers/etc/hosts under
    /// Mono; Windows always has it, so a test through the service writes it first.
    /// </summary>
    public const string ServiceHosts = "/drivers/etc/hosts";

    public static readonly string[] TestHosts = { "# test hosts", "10.0.0.1 intranet.local" };

    public static void ResetServiceHosts()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ServiceHosts));
        File.WriteAllLines(ServiceHosts, TestHosts);
    }

    /// <summary>Waits up to five seconds for a process that was not awaited to write its line.</summary>
    public static string WaitFor(string FileName, string Text)
    {
        for (int i = 0; i < 50 && !TestEnv.Text(FileName).Contains(Text); i++) Thread.Sleep(100);
        return TestEnv.Text(FileName);
    }
}
