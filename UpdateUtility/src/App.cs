using System;
using System.Windows;

namespace UpdateUtility
{
    /// <summary>
    /// Started as UpdateUtility.exe &lt;msi url&gt;; the window starts the download once it is
    /// loaded.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main(string[] args)
        {
            new App().Run(new UpdateWindow(args[0]));
        }
    }
}
