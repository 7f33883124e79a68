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
                // Quotes keep a path with spaces whole; BaseDirectory already ends with a
                // separator.
                Process.Start("\"" + AppDomain.CurrentDomain.BaseDirectory + "DalriRen.exe\"");
            }
            catch
            {
            }
        }
    }
}
