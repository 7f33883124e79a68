/*
 * Tests HostFileController on small hosts files written for each test. It covers loading into its
 * record table, adding, finding, renaming and removing entries, the line limit, the XML list of
 * saved URLs, name lookup and clearing "# QUARIRIX" lines.
 */
using System.IO;
using System.Linq;
using AdminTools;
using Xunit;

public class HostFileControllerTests
{
    readonly string Dir = TestEnv.NewDir();
    readonly HostFileController HFC = new HostFileController();

    /// <summary>
    /// LG is static, so it is set again for each new instance xUnit builds.
    /// </summary>
    public HostFileControllerTests() { HostFileController.LG = TestEnv.Log(); }

    string Hosts(params string[] Lines)
    {
        string FileName = Path.Combine(Dir, "hosts");
        File.WriteAllLines(FileName, Lines);
        return FileName;
    }

    /// <summary>
    /// DataTable.Select() with no arguments leaves out rows marked deleted, so this counts only
    /// live entries.
    /// </summary>
    int Rows => HFC.GetHostRec().Select().Length;

    [Fact]
    public void LoadsEditsAndSavesTheHostsFile()
    {
        // Four lines give 3 rows: the comment line becomes a row and is written back later, while
        // the blank line gives no row.
        string FileName = Hosts("# comment", "127.0.0.1 localhost", "", "10.0.0.1 intranet.local # office");
        Assert.True(HFC.LoadFile(FileName, -1) > 0);
        Assert.Equal(3, Rows);
        // Trailing "# " text is kept apart as Remarks and is not part of the URL.
        Assert.Equal("# office", HFC.GetHostRec().Select("URL = 'intranet.local'")[0]["Remarks"]);

        HFC.RawLineAdd("10.0.0.2 shop.example # QUARIRIX");
        HFC.Rec_Add("10.0.0.3", "mail.example", "", "10.0.0.3 mail.example", false, true, false);
        Assert.Equal((true, 1, "ERR"), HFC.IsURLAvailableInHost("shop.example"));
        Assert.Equal((false, 0, "OK"), HFC.IsURLAvailableInHost("nothere.example"));

        // RemoveByURL matches part of a name, so "intranet" removes intranet.local. RemoveByURL2
        // is given the full name.
        HFC.RemoveByURL("intranet");
        HFC.RemoveByURL2("mail.example");
        HFC.SaveHostFile(false);
        // The blank line and the two removed entries are not written back, and the added raw line
        // comes last.
        Assert.Equal(new[] { "# comment", "127.0.0.1 localhost", "10.0.0.2 shop.example # QUARIRIX" }, File.ReadAllLines(FileName));

        HFC.ChangeURL("shop.example", "store.example");
        Assert.True(HFC.IsURLAvailableInHost("store.example").found);
        Assert.False(HFC.IsURLAvailableInHost("shop.example").found);

        // ChangeURL accepted the rows, so a removal now only marks them deleted.
        HFC.RemoveByURL("localhost");
        HFC.PrintList();
        // PrintList logs each row with its fields separated by "; ", which the test finds in the
        // log file.
        Assert.Contains("; 10.0.0.2; store.example; ", TestEnv.Text(HostFileController.LG.LogFileName));
    }

    [Fact]
    public void DuplicatesAreKeptWhileLoadingAndSkippedAfterwards()
    {
        // Loading keeps a repeated line as a second row, and a limit of 0 still loads both lines.
        // After loading, RawLineAdd skips the line already present, so only b.example is added and
        // the count goes from 2 to 3.
        HFC.LoadFile(Hosts("10.0.0.1 a.example", "10.0.0.1 a.example"), 0);
        Assert.Equal(2, Rows);
        HFC.RawLineAdd("10.0.0.1 a.example");
        HFC.RawLineAdd("10.0.0.1 b.example");
        Assert.Equal(3, Rows);
    }

    [Fact]
    public void AFileOfTheLineLimitLoadsAndOneOverIsNot()
    {
        string FileName = Hosts("10.0.0.1 a", "10.0.0.2 b", "10.0.0.3 c");
        // Over the limit, LoadFile returns the line count negated (here -3) and loads nothing. At
        // the limit it returns 3.
        Assert.Equal(-3, HFC.LoadFile(FileName, 2));
        Assert.Equal(0, Rows);
        Assert.Equal(3, HFC.LoadFile(FileName, 3));
        Assert.Equal(3, Rows);
    }

    [Fact]
    public void MissingFilesLeaveTheTableEmpty()
    {
        // A missing hosts file or XML list leaves zero rows and throws nothing.
        HFC.LoadFile(Path.Combine(Dir, "none"), -1);
        HFC.LoadIPList(Path.Combine(Dir, "none.xml"));
        Assert.Equal(0, Rows);
    }

    [Fact]
    public void SearchTextIsMatchedLiterally()
    {
        // The search text is matched as a literal part of the URL: * and % are not wildcards and a
        // quote needs no escaping. Once a name really holds a*b, it is found once.
        HFC.Rec_Add("10.0.0.1", "axb.example", "", "", false, true, false);
        HFC.Rec_Add("10.0.0.2", "o'k.example", "", "", false, true, false);
        Assert.False(HFC.IsURLAvailableInHost("a*b").found);
        Assert.False(HFC.IsURLAvailableInHost("a%b").found);
        Assert.True(HFC.IsURLAvailableInHost("o'k").found);
        HFC.Rec_Add("10.0.0.3", "a*b.example", "", "", false, true, false);
        Assert.Equal(1, HFC.IsURLAvailableInHost("a*b").FoundRecords);
    }

    [Fact]
    public void SavedIPListKeepsOnlyFirstTaggedEntriesAndLoadsBack()
    {
        string XML = Path.Combine(Dir, "IPList.xml");
        // Only rows tagged "# QUARIRIX 1" are saved. The second address of keep.example and the
        // untagged other.example are dropped, and every saved row comes back with 0.0.0.0.
        HFC.RawLineAdd("10.0.0.1 keep.example  # QUARIRIX 1");
        HFC.RawLineAdd("10.0.0.2 keep.example  # QUARIRIX 2");
        HFC.RawLineAdd("10.0.0.3 other.example");
        HFC.RawLineAdd("10.0.0.4 also.example  # QUARIRIX 1");
        // A rename to the same name leaves this row accepted, and it must still be saved.
        HFC.ChangeURL("also.example", "also.example");
        HFC.SaveIPList(XML);

        var Loaded = new HostFileController();
        Loaded.LoadIPList(XML);
        var Rows = Loaded.GetHostRec().Select();
        Assert.Equal(new[] { "keep.example", "also.example" }, Rows.Select(r => r["URL"]));
        Assert.All(Rows, r => Assert.Equal("0.0.0.0", r["IPAddr"]));
    }

    [Fact]
    public void ResolvesNamesThisMachineKnows()
    {
        // These checks go through the machine's own name lookup. The .invalid domain is reserved
        // and never resolves.
        Assert.Contains("127.0.0.1", HFC.IPListOfURL("localhost"));
        Assert.True(HFC.IsValidURL("localhost"));
        Assert.False(HFC.IsValidURL("no-such-host.invalid"));
    }

    [Fact]
    public void ClearQUARIRIXEntriesRemovesWhatTheServiceWrites()
    {
        // The lines carry three forms of the tag: numbered, bare, and with an address used as its
        // own name.
        string FileName = Hosts("127.0.0.1 localhost", "1.2.3.4 a.example  # QUARIRIX 1", "1.2.3.4 www.a.example  # QUARIRIX", "5.6.7.8 5.6.7.8  # QUARIRIX");
        HFC.LoadFile(FileName, -1);
        // SaveHostFile(true) leaves the tagged lines out of the file but keeps them in the table,
        // so SaveHostFile(false) writes all 4 back.
        HFC.SaveHostFile(true);
        Assert.Equal(new[] { "127.0.0.1 localhost" }, File.ReadAllLines(FileName));
        HFC.SaveHostFile(false);
        Assert.Equal(4, File.ReadAllLines(FileName).Length);

        // ClearQUARIRIXEntries both rewrites the file and drops the tagged rows, leaving 1.
        HFC.ClearQUARIRIXEntries();
        Assert.Equal(new[] { "127.0.0.1 localhost" }, File.ReadAllLines(FileName));
        Assert.Equal(1, Rows);
    }
}
