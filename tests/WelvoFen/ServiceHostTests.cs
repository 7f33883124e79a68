/*
 * Starts the built service executable as a separate mono-service process, after writing a NIC XML
 * file and registry values into a fresh directory, then waits until its HTTP endpoint answers. It
 * calls one contract through a basic HTTP channel and a net.tcp channel, covering status, connect,
 * disconnect and hosts lookups. It then stops the host with SIGTERM and checks that both endpoints
 * refuse calls, that the service wrote a NIC.bat holding a netsh DNS command, and that it removed
 * NIC.xml.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using PelreLix;
using WelvoFen.WCF;
using Xunit;

public class ServiceHostTests
{
    const string HttpPath = "http://localhost:24803/QUARIRIXService", TCPPath = "net.tcp://localhost:24802/QUARIRIXService";

    static QUARIRIXService Http() => ChannelFactory<QUARIRIXService>.CreateChannel(new BasicHttpBinding(), new EndpointAddress(HttpPath));
    static QUARIRIXService Tcp() => ChannelFactory<QUARIRIXService>.CreateChannel(new NetTcpBinding(), new EndpointAddress(TCPPath));

    [Fact]
    public void RunsUnderMonoServiceAnswersOnBothEndpointsAndLeavesTheEndScript()
    {
        string Dir = TestEnv.NewDir(), NICxml = Path.Combine(Dir, "NIC.xml");
        TestEnv.ResetServiceHosts();
        File.WriteAllText(NICxml, TestEnv.NICXml());
        TestEnv.SetRegistry(Dir, Dir, NICxml);
        AdminTools.HostFileController.LG = TestEnv.Log();
        string WelvoFenExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WelvoFen.exe");
        // --no-daemon keeps the service in the foreground, so Host.Id is the process that the
        // finally block signals; the lock file goes into the test directory.
        var Host = Process.Start(new ProcessStartInfo("mono-service", "--no-daemon -l:" + Dir + "/lock \"" + WelvoFenExe + "\"") { UseShellExecute = false });
        try
        {
            // Polls at most 60 times with 500 ms sleeps, about 30 seconds, and stops as soon as
            // Status returns without an exception; if the host never comes up, the calls below
            // throw.
            for (int i = 0; i < 60 && Record.Exception(() => Http().Status()) != null; i++) Thread.Sleep(500);
            // One channel a binding: Mono's net.tcp can stall when a new session opens for each call.
            QUARIRIXService HttpClient = Http(), TcpClient = Tcp();
            Assert.Equal("Connected", HttpClient.Status());
            Assert.Equal("Connected", TcpClient.Status());
            Assert.True(HttpClient.Connect(new Server { id = 7, flag = "https://dalriren.com/flags/de.png" }));
            Assert.True(TcpClient.Disconnect());
            // The count 1 comes from the NIC data set up above, not from anything this test adds.
            Assert.Equal((true, 1, "ERR"), HttpClient.IsURLAvailableInHost("intranet.local"));
            Assert.Equal("10.0.0.1", HttpClient.GetHostRec().Select("URL = 'intranet.local'")[0]["IPAddr"]);
            Assert.True(TcpClient.GetHFC_Object().IsURLAvailableInHost("intranet.local").found);
        }
        finally
        {
            // The finally block stops the host even when an assertion fails; it waits for kill
            // itself, then gives the service up to 30 seconds to exit.
            Process.Start("kill", "-TERM " + Host.Id).WaitForExit();
            Assert.True(Host.WaitForExit(30000));
        }
        // Once stopped, HTTP must fail with a CommunicationException; for net.tcp, any exception
        // is accepted.
        Assert.ThrowsAny<CommunicationException>(() => Http().Status());
        Assert.NotNull(Record.Exception(() => Tcp().Status()));
        Assert.Contains("netsh interface ip add dns name=\"Wi-Fi\" addr=8.8.8.8 index=1", File.ReadAllText(Path.Combine(Dir, "NIC.bat")));
        Assert.False(File.Exists(NICxml));
    }
}
