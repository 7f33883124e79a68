/*
 * Runs SystemTools' helpers for files, processes, registry, shortcuts, services and the hosts file
 * under Mono, where each effect can be read back. Files are written in a per-test folder,
 * processes start from copies of sleep, registry values sit in the Mono registry under
 * TestEnv.Root, and errors go to wqLG's log file.
 */
using System;
using System.IO;
using System.Linq;
using AdminTools;
using Microsoft.Win32;
using Xunit;

public class SystemToolsTests
{
    readonly string Dir = TestEnv.NewDir();
    readonly SystemTools ST = new SystemTools { wqLG = TestEnv.Log() };

    [Fact]
    public void ListsTheResourceFilesThatAreMissing()
    {
        Directory.CreateDirectory(Path.Combine(Dir, "Resources", "driver"));
        File.WriteAllText(Path.Combine(Dir, "Resources", "driver", "tap.exe"), "");
        // With only tap.exe present, the full list has 20 entries and marks that one as existing.
        // The missing-only list has 19 entries, sorted by name and written with backslashes.
        var All = ST.IsResourceFilesAvailable(Dir, false);
        Assert.Equal(20, All.Count);
        Assert.True(All.Single(f => f.FileName == "Resources\\driver\\tap.exe").IsFileExist);
        var Missing = ST.IsResourceFilesAvailable(Dir, true).Select(f => f.FileName).ToList();
        Assert.Equal(19, Missing.Count);
        Assert.DoesNotContain("Resources\\driver\\tap.exe", Missing);
        Assert.Equal(Missing.OrderBy(n => n), Missing);
    }

    [Fact]
    public void SavesAnEmbeddedResourceStream()
    {
        Assert.True(ST.Save_EmbedResource(new MemoryStream(new byte[] { 1, 2, 3 }), "a.bin", Dir));
        // A folder given with a trailing backslash gives the same file as a bare folder path.
        Assert.True(ST.Save_EmbedResource(new MemoryStream(new byte[] { 4 }), "b.bin", Dir + "\\"));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Dir, "a.bin")));
        Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(Path.Combine(Dir, "b.bin")));
        // A null stream returns false and creates no file, and a folder that does not exist also
        // returns false.
        Assert.False(ST.Save_EmbedResource(null, "c.bin", Dir));
        Assert.False(File.Exists(Path.Combine(Dir, "c.bin")));
        Assert.False(ST.Save_EmbedResource(new MemoryStream(new byte[] { 5 }), "d.bin", Path.Combine(Dir, "missing")));
    }

    [Fact]
    public void KillsProcessesByName()
    {
        string Name = "killme" + new Random().Next(1000, 9999);
        var First = TestEnv.StartSleeper(Dir, Name);
        // No process has the suffixed name, so the call returns false and the sleeper keeps
        // running.
        Assert.False(ST.KillProcess_ByName(Name + "x"));
        Assert.False(First.HasExited);
        Assert.True(ST.KillProcess_ByName(Name));
        Assert.True(First.WaitForExit(5000));

        var Second = TestEnv.StartSleeper(Dir, Name + "b");
        ST.KillAllProcessByName(Name + "b");
        Assert.True(Second.WaitForExit(5000));
    }

    [Fact]
    public void PlacesTheAppInStartupAndMakesShortcuts()
    {
        const string Run = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Close();
        // The name becomes the value name under HKCU Run and the path becomes its data; the test
        // deletes the value afterwards.
        ST.PlaceInStartup("DalriRenTest", "/opt/DalriRen.exe");
        Assert.Equal("/opt/DalriRen.exe", Registry.GetValue(Run, "DalriRenTest", null));
        Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true).DeleteValue("DalriRenTest");

        // Mono has no desktop or start menu folder, so the shortcuts land under the working folder.
        Directory.CreateDirectory(Path.Combine(Dir, "Programs"));
        TestEnv.InDir(Dir, () =>
        {
            ST.appShortcutToDesktop("Desk", "/opt/DalriRen.exe");
            ST.startMenuShortCut("Menu", "/opt/DalriRen.exe");
        });
        // The desktop shortcut is a text file with a TargetPath line and a fixed description line.
        Assert.Equal(new[] { "TargetPath=/opt/DalriRen.exe", "Description=Shortcut for DalriRen" }, File.ReadAllLines(Path.Combine(Dir, "Desk.lnk")));
        Assert.Contains("TargetPath=/opt/DalriRen.exe", File.ReadAllText(Path.Combine(Dir, "Programs", "Menu.lnk")));
    }

    [Fact]
    public void AFailedServiceInstallIsRetriedOnce()
    {
        ST.InstallService(Path.Combine(Dir, "WelvoFen.exe"));
        // The executable does not exist, so installing fails. Two InstallService errors plus an
        // uninstall attempt in the log show one retry.
        Assert.Equal(2, File.ReadAllLines(ST.wqLG.LogFileName).Count(L => L.Contains("ERR: InstallService")));
        Assert.Contains("uninstall service: WelvoFen,", TestEnv.Text(ST.wqLG.LogFileName));
    }

    [Fact]
    public void FindsNoTapDriverHere()
    {
        string Guid = "";
        Assert.False(ST.isTapDriverInstalled(ref Guid));
        // When no driver is found, the ref argument is set to 'not found'.
        Assert.Equal("not found", Guid);
    }

    [Fact]
    public void ReadiesAHostFileControllerWithinTheLineLimit()
    {
        HostFileController.LG = TestEnv.Log();
        string Hosts = Path.Combine(Dir, "hosts");
        File.WriteAllLines(Hosts, new[] { "127.0.0.1 localhost", "10.0.0.1 a.example" });
        int Count = 0;
        // A Count of 0 passed in lets both lines load and comes back positive. Passing 1, fewer
        // than the file's two lines, yields no rows and a negative Count.
        Assert.True(SystemTools.HFC_Ready(Hosts, ref Count).IsURLAvailableInHost("a.example").found);
        Assert.True(Count > 0);
        Count = 1;
        Assert.Equal(0, SystemTools.HFC_Ready(Hosts, ref Count).GetHostRec().Rows.Count);
        Assert.True(Count < 0);
    }
}
