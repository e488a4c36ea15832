/*
 * Entry point that runs the WPF App on an STA thread and returns its exit code.
 */
using System;

namespace Installer.Core
{
    internal class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            App app = new App();
            return app.Run();
        }
    }
}
