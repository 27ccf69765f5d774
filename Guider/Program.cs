/*
 * Starts the WPF application with its main window and records the first command-line argument
 * ending in .sh as the path to load.
 */
using System;
using System.Linq;

namespace Guider
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            var app = new App();
            app.InitializeComponent();
            var window = new MainWindow();
            app.MainWindow = window;
            // The extension check ignores case.
            var files = args.ToList().FindAll(f => f.Split('.').Last().ToLower() == "sh");
            if (files.Count > 0)
            {
                StartUrl.LoadPath = files.First();
            }
            app.Run(window);            
        }
    }
    public static class StartUrl
    {
        /// <summary>
        /// Stays null when no .sh argument is given.
        /// </summary>
        public static string LoadPath;
    }
}
