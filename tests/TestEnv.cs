using System;
using System.IO;
using System.Threading;
using AdminTools;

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

    public static wqLog Log() => new wqLog(Path.Combine(NewDir(), "test.log"), false);

    public static string Text(string FileName) => File.Exists(FileName) ? File.ReadAllText(FileName) : "";

    /// <summary>Points the stand-ins in stubs/bin at a new log file and gives its name.</summary>
    public static string StubLog()
    {
        string FileName = Path.Combine(NewDir(), "stub.log");
        Environment.SetEnvironmentVariable("STUB_LOG", FileName);
        return FileName;
    }

    /// <summary>Waits up to five seconds for a process that was not awaited to write its line.</summary>
    public static string WaitFor(string FileName, string Text)
    {
        for (int i = 0; i < 50 && !TestEnv.Text(FileName).Contains(Text); i++) Thread.Sleep(100);
        return TestEnv.Text(FileName);
    }
}
