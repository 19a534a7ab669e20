/*
 * Starts the app only when no other process with the same name is running, and shows the message
 * and stack trace of any unhandled exception in a message box.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace Clippy
{

    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            // Subscribed before the instance check and startup, so exceptions raised from that
            // point on reach the message box.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            var process = Process.GetCurrentProcess();
            // The returned list includes this process, so a count above one means another instance
            // is already running.
            if (Process.GetProcessesByName(process.ProcessName).Length > 1)
            {
                MessageBox.Show("Clippy is already running.", "Already Running");
                Application.Current.Shutdown();
            }
            else ClippyApplication.Instance.Startup();
        }

        void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message + " - " + e.Exception.StackTrace);
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = (System.Exception)e.ExceptionObject;
            MessageBox.Show(exception.Message + " - " + exception.StackTrace);
        }
    }
}
