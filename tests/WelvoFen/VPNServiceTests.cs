/*
 * Runs VPNService in the test process against the test environment's hosts file, registry and
 * command stub, with no WCF host. The constructor restores the hosts file, deletes the saved
 * IPList.xml and clears the static LIST_URLs, because those persist between tests and would leak
 * state. Commands the service starts are recorded in the stub log, which the tests read to see
 * which routes, firewall rules and tools were called. The tests cover hosts-file edits, routes,
 * saving and loading, the split tunnel list, statuses, firewall commands, registry keys and
 * logging.
 */
using System;
using System.IO;
using System.Linq;
using AdminTools;
using Microsoft.Win32;
using PelreLix;
using WelvoFen.WCF;
using Xunit;

public class VPNServiceTests
{
    /// <summary>
    /// Folder under the test root where the service keeps IPList.xml.
    /// </summary>
    static readonly string AppData = TestEnv.Root + "/drive/Users/" + Environment.UserName + "/AppData/Local/DalriRen";
    /// <summary>
    /// Stub log read back through TestEnv.Text and TestEnv.WaitFor.
    /// </summary>
    readonly string Log = TestEnv.StubLog();
    readonly VPNService Service;

    public VPNServiceTests()
    {
        TestEnv.ResetServiceHosts();
        File.Delete(AppData + "/IPList.xml");
        FileFolderTools.LIST_URLs = null;
        Service = new VPNService();
    }

    static string[] Hosts() => File.ReadAllLines(TestEnv.ServiceHosts);

    [Fact]
    public void AddsNamesAndAddressesToTheHostsFileWithTheirRoutes()
    {
        Service.SetDefaultGateWay("10.0.0.254");
        // A name is resolved and its addresses returned; an IP literal returns null but is still
        // written, as both address and name.
        Assert.Equal(new[] { "127.0.0.1" }, Service.AddURLToHostFile("localhost", false));
        Assert.Null(Service.AddURLToHostFile("1.2.3.4", false));
        Assert.Equal(TestEnv.TestHosts.Concat(new[] { "127.0.0.1 localhost  # QUARIRIX 1", "127.0.0.1 www.localhost  # QUARIRIX", "1.2.3.4 1.2.3.4  # QUARIRIX" }), Hosts());
        // Waits until the last route appears; each address gets a single-host route through the
        // gateway set above.
        string Routes = TestEnv.WaitFor(Log, "route add 1.2.3.4");
        Assert.Contains("cmd.exe /c route add 127.0.0.1 mask 255.255.255.255 10.0.0.254", Routes);
        Assert.Contains("cmd.exe /c route add 1.2.3.4 mask 255.255.255.255 10.0.0.254", Routes);
        Assert.Equal((true, 2, "ERR"), Service.IsURLAvailableInHost("localhost"));
        Assert.True(Service.IsValidURL("localhost"));
    }

    [Fact]
    public void ChangesRemovesAndClearsEntries()
    {
        Service.AddURLToHostFile("1.2.3.4", false);
        Service.ChangeURL("1.2.3.4", "5.6.7.8", false);
        Assert.Equal(TestEnv.TestHosts.Concat(new[] { "5.6.7.8 5.6.7.8  # QUARIRIX" }), Hosts());
        Assert.True(Service.RemoveURLFromHostFile("5.6.7.8"));
        Assert.Equal(TestEnv.TestHosts, Hosts());
        Service.AddURLToHostFile("localhost", false);
        Service.ClearQUARIRIXEntries("");
        Assert.Equal(TestEnv.TestHosts, Hosts());
    }

    [Fact]
    public void SavesTheIPListAndLoadsItIntoAnotherService()
    {
        Service.AddURLToHostFile("localhost", false);
        Service.SaveIPList();
        // Resetting the hosts file means the fresh service can get its records only from
        // IPList.xml.
        TestEnv.ResetServiceHosts();
        var Fresh = new VPNService();
        Fresh.LoadIPList();
        Assert.Equal("localhost", Fresh.GetHostRec().Select("Remarks = '# QUARIRIX 1'").Single()["URL"]);
        // The hosts-file object shares the service's own table rather than holding a copy.
        Assert.Same(Fresh.GetHostRec(), Fresh.GetHFC_Object().GetHostRec());
    }

    [Fact]
    public void SplitTunnelListGoesThroughTheHostsFile()
    {
        Service.URL_Add("localhost");
        Service.URL_Add("shop.example");
        Service.RemoveURL("shop.example");
        // Clearing the static list makes LoadSavedURLs read from disk, where only localhost
        // survives the removal.
        FileFolderTools.LIST_URLs = null;
        Service.LoadSavedURLs();
        Assert.Equal(new[] { "localhost" }, FileFolderTools.LIST_URLs.Keys);
        Service.HostFile_AddSavedURLs();
        Assert.Equal(TestEnv.TestHosts.Concat(new[] { "127.0.0.1 localhost  # QUARIRIX 1" }), Hosts());
        Service.HostFile_Clear();
        Assert.Equal(TestEnv.TestHosts, Hosts());
    }

    [Fact]
    public void SplitTunnelingStatusesAreKept()
    {
        // Before any SET, the status reads as null.
        Assert.Null(Service.SplitTunnelingStatus_GET());
        Service.SplitTunnelingStatus_SET(true);
        Service.SplitTunnelingByPassStatus_SET(false);
        Assert.True(Service.SplitTunnelingStatus_GET());
        Assert.False(Service.SplitTunnelingByPassStatus_GET());
    }

    [Fact]
    public void FirewallKillSwitchAndCommandsReachTheirPrograms()
    {
        Service.closeInternet();
        Assert.True(Service.iscloseInternet());
        Service.allowdalriren();
        Assert.True(Service.isallowdalriren());
        Service.openVPN();
        Service.closetcpudp();
        Service.opentcpudp();
        Service.openInternet();
        Assert.False(Service.iscloseInternet());
        // A random suffix keeps the name from matching an unrelated process.
        string Name = "svckill" + new Random().Next(1000, 9999);
        var Sleeper = TestEnv.StartSleeper(TestEnv.NewDir(), Name);
        Service.killProcess(Name);
        // killProcess ends a real process, not the stub.
        Assert.True(Sleeper.WaitForExit(5000));
        Service.netsh("interface show interface");
        Service.netsh("wlan show interfaces");
        Service.shell("tapinstall.exe remove tap0901");
        string Lines = TestEnv.Text(Log);
        foreach (string Line in new[] { "blockinbound,blockoutbound", "openvpn.exe", "name=DalriRen TCP dir=out action=block",
            "delete rule name=DalriRen UDP", "blockinbound,allowoutbound", "netsh.exe interface show interface" })
            Assert.Contains(Line, Lines);
        // The allow rule must appear exactly once, even though later calls open and close the
        // firewall again.
        Assert.Single(Lines.Split('\n'), L => L.Contains("name=DalriRen dir=out action=allow"));
        Assert.DoesNotContain("wlan", Lines);
        // shell logs the command unchanged as a whole line, while netsh calls are logged with
        // netsh.exe in front.
        Assert.Contains("tapinstall.exe remove tap0901", Lines.Split('\n'));
    }

    [Fact]
    public void SetsTheWireGuardKeyAndPreparesTheTapDriver()
    {
        TestEnv.SetRegistry("/opt/DalriRen");
        Service.RegKeyWG();
        // The registry value is written as the integer 1.
        Assert.Equal(1, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WireGuard", "DangerousScriptExecution", null));
        TestEnv.PlaceDeviceTool("Resources/driver/tap.exe");
        Service.PrepareTapDriver();
        // The whole log must be the single tap.exe entry, so nothing else is started.
        Assert.Equal("tap.exe", TestEnv.Text(Log).Trim());
    }

    [Fact]
    public void ReportsItsStatusAndClearsItsLog()
    {
        Assert.Equal("Connected", Service.Status());
        Assert.True(Service.LogSericeStatus());
        Assert.True(Service.Connect(new Server()));
        Assert.True(Service.Disconnect());
        string LogFile = Service.GetLogFileName();
        // The root uses forward slashes but the rest of the path uses backslashes, so the
        // assertion compares the exact string.
        Assert.Equal(TestEnv.Root + "/drive\\Users\\" + Environment.UserName + "\\AppData\\Local\\DalriRen\\QUARIRIX_Service.LOG", LogFile);
        Assert.Contains("SERVICE: GetLogFileName", File.ReadAllText(LogFile));
        Service.LogClear();
        Assert.Equal("", File.ReadAllText(LogFile));
    }

    [Fact]
    public void UnknownNamesBadGatewaysAndAMissingHostsFileAreHandled()
    {
        // An unresolvable name returns null and, unlike an IP literal, writes nothing.
        Assert.Null(Service.AddURLToHostFile("no-such-host.invalid", false));
        Assert.False(Service.IsValidURL("no-such-host.invalid"));
        Assert.Equal(TestEnv.TestHosts, Hosts());

        Service.SetDefaultGateWay("10.0.0.254");
        // A gateway that is not an address is ignored, so routes still use 10.0.0.254.
        Service.SetDefaultGateWay("gateway.example");
        Service.AddURLToHostFile("1.2.3.4", false);
        Assert.Contains("route add 1.2.3.4 mask 255.255.255.255 10.0.0.254", TestEnv.WaitFor(Log, "route add"));

        // Without a hosts file, lookups report not found and adding creates a file that holds only
        // the new lines.
        File.Delete(TestEnv.ServiceHosts);
        var Fresh = new VPNService();
        Assert.False(Fresh.IsURLAvailableInHost("localhost").Item1);
        Fresh.AddURLToHostFile("localhost", false);
        Assert.Equal(new[] { "127.0.0.1 localhost  # QUARIRIX 1", "127.0.0.1 www.localhost  # QUARIRIX" }, Hosts());
    }
}
