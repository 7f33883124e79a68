/*
 * Keeps a saved URL list in IPList.xml, held in memory in the static FileFolderTools.LIST_URLs,
 * and writes those URLs into or strips them from a hosts file in the test folder.
 */
using System.IO;
using AdminTools;
using Xunit;

public class SplitTunnelingTests
{
    readonly string Dir = TestEnv.NewDir();
    readonly SplitTunnelingController STC;

    public SplitTunnelingTests()
    {
        SplitTunnelingController.LG = TestEnv.Log();
        // LIST_URLs is static, so it is cleared here and before each reload; otherwise
        // LoadSavedURLs could see a list left from an earlier call instead of the file.
        FileFolderTools.LIST_URLs = null;
        STC = new SplitTunnelingController(Path.Combine(Dir, "IPList.xml")) { HostFileName = Path.Combine(Dir, "hosts") };
        File.WriteAllLines(STC.HostFileName, new[] { "# hosts", "10.0.0.1 intranet.local" });
    }

    [Fact]
    public void SavedURLsListPersistsAcrossLoads()
    {
        STC.URL_Add("localhost");
        STC.URL_Add("shop.example");
        // Adding the same URL twice keeps a single entry, so the reload counts 2.
        STC.URL_Add("shop.example");
        FileFolderTools.LIST_URLs = null;
        STC.LoadSavedURLs();
        Assert.Equal(2, FileFolderTools.LIST_URLs.Count);

        STC.RemoveURL("shop.example");
        FileFolderTools.LIST_URLs = null;
        STC.LoadSavedURLs();
        Assert.Equal(new[] { "localhost" }, FileFolderTools.LIST_URLs.Keys);
    }

    [Fact]
    public void SavedURLsGoIntoTheHostsFileAndComeOutAgain()
    {
        STC.URL_Add("localhost");
        STC.URL_Add("no-such-host.invalid");
        STC.HostFile_AddSavedURLs();
        // Only the name that resolves gets a line, with its address and a marker comment; the
        // .invalid name is skipped, and the existing lines stay first.
        Assert.Equal(new[] { "# hosts", "10.0.0.1 intranet.local", "127.0.0.1 localhost  # QUARIRIX 1" }, File.ReadAllLines(STC.HostFileName));

        STC.HostFile_Clear();
        Assert.Equal(new[] { "# hosts", "10.0.0.1 intranet.local" }, File.ReadAllLines(STC.HostFileName));
    }

    [Fact]
    public void NoSavedFileGivesAnEmptyList()
    {
        STC.LoadSavedURLs();
        // With no IPList.xml the list is empty rather than null, and the hosts file keeps its two
        // lines.
        Assert.Empty(FileFolderTools.LIST_URLs);
        STC.HostFile_AddSavedURLs();
        Assert.Equal(2, File.ReadAllLines(STC.HostFileName).Length);
    }
}
