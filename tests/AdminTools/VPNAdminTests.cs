/*
 * Builds VPNAdmin over a per-test AppData folder and checks how it reads the installer's registry
 * key and pauses its log. TestEnv.SetRegistry writes or removes that key in the Mono registry
 * before VPNAdmin reads it.
 */
using System;
using System.IO;
using AdminTools;
using Microsoft.Win32;
using Xunit;

public class VPNAdminTests
{
    readonly string Dir = TestEnv.NewDir();

    VPNAdmin NewAdmin() => new VPNAdmin(Path.Combine(Dir, "AppData", "service.log"), true, false, Path.Combine(Dir, "AppData"));

    [Fact]
    public void ReadsTheInstallersRegistryValuesIntoItsLog()
    {
        TestEnv.SetRegistry("/opt/DalriRen", Dir + "/AppData", Dir + "/AppData/NIC.xml");
        var Admin = NewAdmin();
        // With all three values present, ReadRegistry returns true with no error message and fills
        // the fields. CurrentInstallPath is the running base folder, not the registry value.
        Assert.True(Admin.RegInfo.ReadRegistry(true, RegistryView.Default, true));
        Assert.Null(Admin.RegInfo.RegErrMsg);
        Assert.Equal("/opt/DalriRen", Admin.RegInfo.reg_InstallLocation);
        Assert.Equal(Dir + "/AppData/NIC.xml", Admin.RegInfo.reg_NIC_xml);
        Assert.Equal(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'), Admin.RegInfo.CurrentInstallPath);

        Admin.RegInfo.LogRegistryData();
        Assert.True(Admin.NICmgr.AddNIC());
        Assert.True(Admin.NICmgr.SaveDS(Dir + "/AppData/NIC.xml"));
        string Log = File.ReadAllText(Admin.wqLG.LogFileName);
        Assert.Contains("reg_InstallLocation: /opt/DalriRen", Log);
        Assert.Contains("NIC Found: ", Log);
    }

    [Fact]
    public void PauseLogWritingPausesTheLog()
    {
        try
        {
            // With the third argument true, a write creates no log file. PAUSELOG is static, so
            // the finally block resets it to keep later tests logging.
            var Admin = new VPNAdmin(Path.Combine(Dir, "paused.log"), true, true, Dir);
            Admin.wqLG.WriteLog("paused");
            Assert.False(File.Exists(Admin.wqLG.LogFileName));
        }
        finally { wqLog.PAUSELOG = false; }
    }

    [Fact]
    public void MissingRegistryValuesAreReported()
    {
        TestEnv.SetRegistry(null);
        var Admin = NewAdmin();
        // Without the key, ReadRegistry returns false, the message names the key, and no field is
        // filled.
        Assert.False(Admin.RegInfo.ReadRegistry(FillInStruct: true));
        Assert.Contains(RegistryInfo.KeyName, Admin.RegInfo.RegErrMsg);
        Assert.Null(Admin.RegInfo.reg_InstallLocation);

        TestEnv.SetRegistry("/opt/DalriRen");
        Registry.LocalMachine.OpenSubKey(RegistryInfo.KeyName, true).DeleteValue("NIC_xml");
        // With one value deleted, the message names that value, and with FillInStruct false,
        // reg_InstallLocation stays null even though it is present.
        Assert.False(Admin.RegInfo.ReadRegistry(FillInStruct: false));
        Assert.Contains("NIC_xml", Admin.RegInfo.RegErrMsg);
        Assert.Null(Admin.RegInfo.reg_InstallLocation);
    }
}
