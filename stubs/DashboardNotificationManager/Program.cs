// Stand-in for the Dashboard's notification manager program (not in this repo):
// it prints the arguments it was started with and exits.
using System;

class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("DashboardNotificationManager " + string.Join(" ", args));
    }
}
