using System;

namespace Connecter
{
    // The program's start. Until Connecter.Core builds, App is a plain WPF application; it becomes
    // App : EvleVolication (issue: the program's start).
    public class App : System.Windows.Application
    {
        [STAThread]
        public static void Main()
        {
            new App().Run();
        }
    }
}
