/*
 * Tests wqLog's line format, marker expansion, pausing and file placement, and the string
 * extension helpers, by reading back what each one writes or returns.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using AdminTools;
using Xunit;

public class LogAndStringTests
{
    readonly wqLog LG = TestEnv.Log();

    string[] Lines() => File.ReadAllLines(LG.LogFileName);

    [Fact]
    public void LogLinesCarryATimeStampAndMarkersExpand()
    {
        // A line starts with a quote, the date and the time to milliseconds, then " : ". That
        // prefix is 1+10+1+12+3 = 27 characters, the width the markers pad to.
        LG.WriteLog("hello");
        // %LINE-% gives 127 dashes, the 27 plus 100. %LINE =% gives 27 spaces and then 100 '='.
        // %SPACE% gives the 27 spaces alone, and "!`a`b" gives a, 27 spaces, then b.
        LG.WriteLog("%LINE-%");
        LG.WriteLog("%LINE =%");
        LG.WriteLog("%SPACE%");
        LG.WriteLog("!`a`b");
        // Without the date, the prefix is still written as 27 spaces.
        LG.PrintDateTime = false;
        LG.WriteLog("plain");

        var L = Lines();
        Assert.Matches(new Regex(@"^'\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\.\d{3} : hello$"), L[0]);
        Assert.Equal(new string('-', 127), L[1]);
        Assert.Equal(new string(' ', 27) + new string('=', 100), L[2]);
        Assert.Equal(new string(' ', 27), L[3]);
        Assert.Equal("a" + new string(' ', 27) + "b", L[4]);
        Assert.Equal(new string(' ', 27) + "plain", L[5]);
    }

    [Fact]
    public void PauseStopsWritingUnlessForced()
    {
        string Other = Path.Combine(TestEnv.NewDir(), "other.log");
        try
        {
            // PAUSELOG and ForceLog are static, so the finally block resets them or later tests
            // would run paused.
            wqLog.PAUSELOG = true;
            LG.WriteLog("paused");
            LG.WriteLogS("paused");
            // Both WriteLog and WriteLogS are silenced, and the log file is not even created.
            Assert.False(File.Exists(LG.LogFileName));
            wqLog.ForceLog = true;
            LG.WriteLog("forced");
            // ForceLog also covers the overload that names another file.
            LG.WriteLog(Other, "elsewhere");
        }
        finally { wqLog.PAUSELOG = false; wqLog.ForceLog = false; }
        Assert.EndsWith(" : forced", Lines()[0]);
        Assert.Single(Lines());
        Assert.EndsWith(" : elsewhere", File.ReadAllText(Other).Trim());
    }

    [Fact]
    public void ABareFileNameLogsIntoTheWorkingFolder()
    {
        string Dir = TestEnv.NewDir();
        // Bare names resolve against the working folder the test switches to, both the log's own
        // name and one passed to WriteLog.
        TestEnv.InDir(Dir, () =>
        {
            var Bare = new wqLog("bare.log", false);
            Bare.WriteLog("first");
            Bare.WriteLog("other.log", "second");
        });
        Assert.EndsWith(" : first", File.ReadAllText(Path.Combine(Dir, "bare.log")).Trim());
        Assert.EndsWith(" : second", File.ReadAllText(Path.Combine(Dir, "other.log")).Trim());
    }

    [Fact]
    public void ANewLogCanReplaceTheOldFile()
    {
        LG.WriteLog("old");
        // Passing true deletes the existing file at once.
        var Fresh = new wqLog(LG.LogFileName, true);
        Assert.False(File.Exists(LG.LogFileName));
        // After an empty assignment, LogFileName still reads as the earlier path.
        Fresh.LogFileName = "";
        Assert.Equal(LG.LogFileName, Fresh.LogFileName);
    }

    [Fact]
    public void StringHelpersFollowTheirRules()
    {
        // Repeat gives "" for null and throws on a negative count.
        Assert.Equal("ababab", "ab".Repeat(3));
        Assert.Equal("", ((string)null).Repeat(3));
        Assert.Throws<ArgumentOutOfRangeException>(() => "a".Repeat(-1));
        // "12.345" gives "34" and ".5" gives "5".
        Assert.Equal("34", "12.345".wqAfterDecimal());
        Assert.Equal("5", ".5".wqAfterDecimal());
        Assert.Equal("aXcd", "abcd".wqReplacePosChar('X', 1));
        // An index past the end gives "*" instead of throwing.
        Assert.Equal("*", "abcd".wqReplacePosChar('X', 4));
        // wqLeft and wqRight trim first, and a count over the trimmed length returns the whole
        // trimmed text.
        Assert.Equal("ab", "  abc".wqLeft(2));
        Assert.Equal("abc", " abc ".wqLeft(5));
        Assert.Equal("cd", "  abcd ".wqRight(2));
        // wqTrimRight drops that many characters from the end, so 3 of "abc" leaves "".
        Assert.Equal("abc", "abcde".wqTrimRight(2));
        Assert.Equal("", "abc".wqTrimRight(3));
        Assert.Equal("cba", "abc".wqReverse());
        // Text of only spaces reverses to "".
        Assert.Equal("", "   ".wqReverse());
        Assert.True("42".IsInt32_WQ());
        // 4000000000 exceeds Int32's 2147483647 but fits in Int64.
        Assert.False("4000000000".IsInt32_WQ());
        Assert.True("4000000000".IsInt64_WQ());
        Assert.True("2.5".IsDouble_WQ() && "2.5".IsFloat_WQ() && "2.5".IsDecimal_WQ());
        Assert.False("x".IsDecimal_WQ());
        Assert.True("2026-12-13".IsDateTime_WQ());
        Assert.False("not a date".IsDateTime_WQ());
    }
}
