// Stand-in for the Bugsnag error-reporting client (Bugsnag.Clients.WPFClient), which the served
// Bugsnag package does not hold. An error-reporting service is not rebuilt: the report goes to
// standard error.
using System;

namespace Bugsnag.Clients
{
    public static class WPFClient
    {
        public static void Notify(Exception error)
        {
            Console.Error.WriteLine("Bugsnag report: " + error);
        }
    }
}
