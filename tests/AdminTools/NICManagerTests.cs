/*
 * Loads adapter and DNS data into NICManager from XML, either TestEnv.NICXml's single adapter or
 * TwoAdapters' pair. It then checks the script files, netsh command lines and log lines built from
 * that data, and the round trip through SaveDS and LoadDS. netsh calls are read back from the file
 * TestEnv.StubLog names, so StubLog is called before the DNS_ method under test.
 */
using System.IO;
using System.Linq;
using AdminTools;
using Xunit;

public class NICManagerTests
{
    readonly string Dir = TestEnv.NewDir();
    readonly NICManager NIC = new NICManager { wqLG = TestEnv.Log() };

    string SavedNIC(string FirstDNS = "8.8.8.8")
    {
        string FileName = Path.Combine(Dir, "NIC.xml");
        File.WriteAllText(FileName, TestEnv.NICXml(FirstDNS));
        return FileName;
    }

    /// <summary>Wi-Fi and Ethernet 2, each with two DNS servers numbered from 1, as AddNIC saves them.</summary>
    string TwoAdapters(string EthernetFirstDNS)
    {
        string Master(string ID, string Name) => "<dtNICMaster><ID>" + ID + "</ID><Name>" + Name + "</Name><Description>Card</Description><IsProtected>false</IsProtected><IsDNSAuto>true</IsDNSAuto></dtNICMaster>";
        string Detail(string ID, int Index, string DNS) => "<dtNICDetail><ID>" + ID + "</ID><DNSIndex>" + Index + "</DNSIndex><DNSValue>" + DNS + "</DNSValue></dtNICDetail>";
        string FileName = Path.Combine(Dir, "NIC2.xml");
        // Ethernet 2 numbers its servers from 1 again, which lets
        // EachAdapterNumbersItsDnsServersFromOne check that index=1 and index=2 are used per
        // adapter.
        File.WriteAllText(FileName, "<NICDS>" + Master("a1", "Wi-Fi") + Master("a2", "Ethernet 2")
            + Detail("a1", 1, "192.0.2.53") + Detail("a1", 2, "198.51.100.53") + Detail("a2", 1, EthernetFirstDNS) + Detail("a2", 2, "203.0.113.2") + "</NICDS>");
        return FileName;
    }

    [Fact]
    public void ReadsThisMachinesAdaptersAndSavesThemForLater()
    {
        Assert.True(NIC.AddNIC());
        Assert.NotEmpty(NIC.dtNICMaster.Rows);
        var Found = NIC.dtNICDetail.Select().Select(r => r["DNSValue"].ToString()).ToList();
        // AddNIC reads this machine's real adapters, so the expected server is the second
        // space-separated field of the first nameserver line in /etc/resolv.conf.
        Assert.Contains(File.ReadAllLines("/etc/resolv.conf").First(l => l.StartsWith("nameserver")).Split(' ')[1], Found);

        string FileName = Path.Combine(Dir, "NIC.xml");
        Assert.True(NIC.SaveDS(FileName));
        // A fresh manager reads the saved file back, and the test compares its row count and its
        // DNS values, in order, with the originals.
        var Loaded = new NICManager();
        Loaded.LoadDS(FileName);
        Assert.Equal(NIC.dtNICMaster.Rows.Count, Loaded.dtNICMaster.Rows.Count);
        Assert.Equal(Found, Loaded.dtNICDetail.Select().Select(r => r["DNSValue"].ToString()));

        var LG = TestEnv.Log();
        Loaded.LogNIC(LG);
        Assert.Contains("DNS-1: " + Found.First(), TestEnv.Text(LG.LogFileName));
    }

    [Fact]
    public void SaveFallsBackToTheTempFolder()
    {
        // The folder 'missing' does not exist, yet SaveDS returns true: it saves the same file
        // name in the temp folder and records that path in the static NICListXMLFileName.
        Assert.True(NIC.SaveDS(Path.Combine(Dir, "missing", "nic-fallback.xml")));
        Assert.Equal(Path.GetTempPath() + "nic-fallback.xml", NICManager.NICListXMLFileName);
        Assert.True(File.Exists(NICManager.NICListXMLFileName));
        File.Delete(NICManager.NICListXMLFileName);
    }

    [Fact]
    public void ScriptsHoldTheDnsCommands()
    {
        NIC.LoadDS(SavedNIC());
        string Clear = Path.Combine(Dir, "clear.txt"), Protect = Path.Combine(Dir, "protect.txt"), UnProtect = Path.Combine(Dir, "NIC.bat");

        NIC.Script_ClearDNS(Clear, true);
        // The call with false keeps the first call's line and adds its own, so the file ends up
        // with two identical lines.
        NIC.Script_ClearDNS(Clear, false);
        Assert.Equal(new[] { "interface ip delete dns name=\"Wi-Fi\" address=all", "interface ip delete dns name=\"Wi-Fi\" address=all" }, File.ReadAllLines(Clear));

        NIC.Script_ProtectDNS("", Protect, true);
        Assert.Equal(new[] { "interface ip delete dns name=\"Wi-Fi\" address=all", "", "interface ip add dns name=\"Wi-Fi\" addr=10.8.8.8 index=1" }, File.ReadAllLines(Protect));

        // The batch file loops on a label with a 2-second timeout and restores the servers in
        // index order, even though the XML stores index 2 first. It ends by deleting itself.
        NIC.Script_UnProtectDNS(UnProtect, true);
        Assert.Equal(new[] { ":Loop", "timeout 2",
            "netsh interface ip delete dns name=\"Wi-Fi\" address=all",
            "netsh interface ip add dns name=\"Wi-Fi\" addr=8.8.8.8 index=1",
            "netsh interface ip add dns name=\"Wi-Fi\" addr=8.8.4.4 index=2",
            "Del \"" + UnProtect + "\"" }, File.ReadAllLines(UnProtect));
    }

    [Fact]
    public void EachAdapterNumbersItsDnsServersFromOne()
    {
        NIC.LoadDS(TwoAdapters("203.0.113.1"));
        string Bat = Path.Combine(Dir, "NIC.bat"), Log = TestEnv.StubLog();
        var LG = TestEnv.Log();
        NIC.Script_UnProtectDNS(Bat, true);
        NIC.DNS_UnProtect(true);
        NIC.LogNIC(LG);
        Assert.Contains("netsh interface ip add dns name=\"Ethernet 2\" addr=203.0.113.2 index=2", File.ReadAllLines(Bat));
        // The netsh command line in the log shows the adapter name unquoted, while the batch file
        // quotes it.
        Assert.Contains("netsh.exe interface ip add dns name=Ethernet 2 addr=203.0.113.1 index=1", File.ReadAllLines(Log));
        Assert.Contains("DNS-2: 203.0.113.2", TestEnv.Text(LG.LogFileName));

        var Protected = new NICManager();
        Protected.LoadDS(TwoAdapters("10.8.8.8"));
        Assert.True(Protected.DNS_CheckTen());
    }

    [Fact]
    public void DnsChangesReachNetsh()
    {
        NIC.LoadDS(SavedNIC());
        string Log = TestEnv.StubLog();
        NIC.DNS_Protect("1.1.1.1", true);
        NIC.DNS_UnProtect(true);
        NIC.DNS_Clear(true);
        // Protect clears the adapter and then adds the given server, unprotect clears it and
        // re-adds the saved servers by index, and clear only deletes.
        Assert.Equal(new[] {
            "netsh.exe interface ip delete dns name=Wi-Fi address=all",
            "netsh.exe interface ip add dns name=Wi-Fi addr=1.1.1.1 index=1",
            "netsh.exe interface ip delete dns name=Wi-Fi address=all",
            "netsh.exe interface ip add dns name=Wi-Fi addr=8.8.8.8 index=1",
            "netsh.exe interface ip add dns name=Wi-Fi addr=8.8.4.4 index=2",
            "netsh.exe interface ip delete dns name=Wi-Fi address=all" }, File.ReadAllLines(Log));
    }

    [Fact]
    public void ProtectionShowsAsTheFirstDnsServer()
    {
        NIC.LoadDS(SavedNIC());
        Assert.False(NIC.DNS_CheckTen());
        var Protected = new NICManager();
        Protected.LoadDS(SavedNIC("10.8.8.8"));
        Assert.True(Protected.DNS_CheckTen());
    }
}
