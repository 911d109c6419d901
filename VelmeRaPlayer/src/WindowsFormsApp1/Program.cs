/*
 * Entry point that runs the WPF App on an STA thread.
 */
using System;

namespace WindowsFormsApp1
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var myApp = new VelmeRaPlayer.App();
            myApp.Run();
         
        }
    }
}
