/*
 * Starts WelvoFen as a Windows service run by the service control manager.
 */
using System.ServiceProcess;

namespace WelvoFen
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new WelvoFen());
        }
    }
}
