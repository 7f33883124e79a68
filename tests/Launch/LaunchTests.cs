/*
 * Copies Launch.exe and the main executable into a 'Program Files' folder, whose path holds a
 * space, then runs Launch under mono. The program Launch starts is not awaited, so WaitFor polls
 * the log for up to five seconds until it shows that executable's name.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class LaunchTests
{
    [Fact]
    public void StartsTheMainWindowFromItsOwnFolder()
    {
        string Dir = Path.Combine(TestEnv.NewDir(), "Program Files");
        Directory.CreateDirectory(Dir);
        foreach (string Name in new[] { "Launch.exe", "DalriRen.exe" })
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Name), Path.Combine(Dir, Name));
        string Log = TestEnv.StubLog();

        Process.Start("mono", "\"" + Path.Combine(Dir, "Launch.exe") + "\"").WaitForExit();
        Assert.Equal("DalriRen.exe", TestEnv.WaitFor(Log, "DalriRen.exe").Trim());
    }
}
