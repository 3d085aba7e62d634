/*
 * Starts the WPF application by hand: Main creates the App, sets Window1.xaml as the startup
 * window, then runs the message loop on an STA thread.
 */
using System;
using System.Windows;

namespace XpsToImage
{
    public class App : System.Windows.Application
    {
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            this.StartupUri = new System.Uri("Window1.xaml", System.UriKind.Relative);
        }

        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public static void Main()
        {
            XpsToImage.App app = new XpsToImage.App();
            // This must come before Run, because Run opens the first window from StartupUri, which
            // this call sets.
            app.InitializeComponent();
            app.Run();
        }
    }
}
