/*
 * Runs Velopack's startup handling with a shared logger, then creates the WPF application, loads
 * its resources and starts its message loop.
 */
using System;
using Velopack;

namespace SymeRio
{
    internal class Program
    {
        public static VelopackLogger VeloLog { get; } = new VelopackLogger();

        [STAThread]
        public static void Main(string[] args)
        {
            VelopackApp.Build()
                .SetLogger(VeloLog).Run();

            var app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
