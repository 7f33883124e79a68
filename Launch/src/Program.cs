using System;
using System.Diagnostics;

namespace Launch
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // The path is passed as the file itself, so spaces need no quotes; BaseDirectory
                // already ends with a separator.
                Process.Start(AppDomain.CurrentDomain.BaseDirectory + "DalriRen.exe");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("DalriRen.exe: " + ex.Message);
                Environment.ExitCode = 1;
            }
        }
    }
}
