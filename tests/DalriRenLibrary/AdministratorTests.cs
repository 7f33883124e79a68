/*
 * Calls Administrator's static firewall, shell and process helpers and the vpn adapter and marker
 * checks, then compares the command lines they issue with the log that TestEnv.StubLog names.
 * vADMIN is static, so the constructor gives each test a fresh VPNAdmin. The Log field initializer
 * runs before that, so each test reads a log file of its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AdminTools;
using DalriRenLibrary;
using DalriRenLibrary.Library.DalriRen;
using Xunit;

public class AdministratorTests
{
    readonly string Dir = TestEnv.NewDir();
    readonly string Log = TestEnv.StubLog();
    /// <summary>
    /// Any trailing slash is trimmed, so the expected program paths join folder and file with one
    /// backslash.
    /// </summary>
    static readonly string Here = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');

    public AdministratorTests()
    {
        Administrator.vADMIN = new VPNAdmin(Path.Combine(Dir, "service.log"), true, false, Dir);
    }

    /// <summary>
    /// Lines are trimmed and empty ones dropped, so line endings and trailing blanks don't affect
    /// comparisons.
    /// </summary>
    string[] StubLines() => TestEnv.Text(Log).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).ToArray();

    [Fact]
    public void KillSwitchAndAllowRulesReachTheFirewall()
    {
        // iscloseInternet reads the firewall state and turns false again only after openInternet,
        // which puts allow-outbound back as the last command.
        Administrator.closeInternet();
        Assert.True(Administrator.iscloseInternet());
        Administrator.allowdalriren();
        Assert.True(Administrator.isallowdalriren());
        Administrator.openVPN();
        Administrator.openInternet();
        Assert.False(Administrator.iscloseInternet());
        Assert.Equal(new[] {
            "netsh.exe advfirewall set allprofiles firewallpolicy blockinbound,blockoutbound",
            "netsh.exe advfirewall firewall add rule name=DalriRen dir=out action=allow program=" + Here + "\\DalriRen.exe enable=yes",
            "netsh.exe advfirewall firewall add rule name=DalriRen VPN dir=out action=allow program=" + Here + "\\Resources\\openvpn.exe enable=yes",
            "netsh.exe advfirewall firewall add rule name=DalriRen VPN dir=out action=allow program=" + Here + "\\Resources\\openvpnserv.exe enable=yes",
            "netsh.exe advfirewall set allprofiles firewallpolicy blockinbound,allowoutbound" }, StubLines());
    }

    [Fact]
    public void TcpAndUdpAreBlockedAndOpenedAgain()
    {
        // Closing adds one outbound block rule per protocol, and opening deletes the rules by the
        // same names.
        Administrator.closetcpudp();
        Administrator.opentcpudp();
        Assert.Equal(new[] {
            "netsh.exe advfirewall firewall add rule name=DalriRen TCP dir=out action=block protocol=TCP",
            "netsh.exe advfirewall firewall add rule name=DalriRen UDP dir=out action=block protocol=UDP",
            "netsh.exe advfirewall firewall delete rule name=DalriRen TCP",
            "netsh.exe advfirewall firewall delete rule name=DalriRen UDP" }, StubLines());
    }

    [Fact]
    public void CommandsRunThroughNetshAndTheirOwnProgram()
    {
        string Tool = Path.Combine(Dir, "Program Files", "tapinstall.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(Tool));
        // The tool's path holds a space and is passed quoted; the log records the program's file
        // name followed by its arguments.
        File.Copy(Path.Combine(Here, "tapinstall.exe"), Tool);
        Administrator.netsh("interface show interface");
        Administrator.shell("\"" + Tool + "\" remove tap0901");
        Assert.Equal(new[] { "netsh.exe interface show interface", "tapinstall.exe remove tap0901" }, StubLines());
    }

    [Fact]
    public void KillProcessEndsProcessesOfThatName()
    {
        string Name = "dalrikill" + new Random().Next(1000, 9999);
        var P = TestEnv.StartSleeper(Dir, Name);
        Administrator.killProcess(Name);
        Assert.True(P.WaitForExit(5000));
    }

    [Fact]
    public void TapDriverInstallerRunsWhenNoDriverIsThere()
    {
        TestEnv.PlaceDeviceTool("Resources/driver/tap.exe");
        // With no TAP driver found, PrepareTapDriver runs the placed tap.exe once.
        Administrator.PrepareTapDriver();
        Assert.Equal(new[] { "tap.exe" }, StubLines());
    }

    [Fact]
    public void TunnelAdapterIsRemovedWithTheShippedTool()
    {
        // Before the tool is placed, DelNIC_VPN runs nothing.
        vpn.DelNIC_VPN();
        Assert.Empty(StubLines());
        // Only where the base is joined with a separator: the test host's, like mono-service's, has none.
        string[] Tools = TestEnv.PlaceDeviceTool("Resources/tapinstall.exe");
        // The copy at the path joined without a separator is deleted first, so the logged command
        // comes from the Path.Combine location.
        File.Delete(Tools[0]);
        vpn.DelNIC_VPN();
        File.Delete(Tools[1]);
        Assert.Equal(new[] { "tapinstall.exe remove tap0901" }, StubLines());
    }

    [Fact]
    public void SelmeVikMarksTheTunnelUp()
    {
        // The marker lives under XDG_DATA_HOME, which TestEnv points at Root/data.
        string Marker = Path.Combine(TestEnv.Root, "data", "DalriRen", "wgtextfile.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(Marker));
        File.Delete(Marker);
        Assert.False(vpn.isConnected());

        // Empty or Down arguments leave no marker, while Up creates an empty file that makes
        // isConnected true.
        RunSelmeVik("");
        RunSelmeVik("Down");
        Assert.False(File.Exists(Marker));
        RunSelmeVik("Up");
        Assert.Equal(0, new FileInfo(Marker).Length);
        Assert.True(vpn.isConnected());
        File.Delete(Marker);
    }

    static void RunSelmeVik(string Args)
    {
        // Runs SelmeVik.exe from the test's base folder under mono and waits for it; a nonzero
        // exit fails the test.
        var P = Process.Start("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelmeVik.exe") + "\" " + Args);
        P.WaitForExit();
        Assert.Equal(0, P.ExitCode);
    }
}
