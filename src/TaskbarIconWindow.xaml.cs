using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Forms;
using Forms = System.Windows.Forms;

namespace Clippy
{
    /// <summary>
    /// Interaction logic for TaskbarIconWindow.xaml
    /// </summary>
    public partial class TaskbarIconWindow : Window
    {
        private NotifyIcon moNotifyIcon;
        private ClippyApplication Application { get { return ClippyApplication.Instance; } }


        // Used for the DEBUG_EmulateCopy function, ensures each time you click you get a unique string (which is recognized as a legit "change" in the clipboard by our event handlers) --- for debugging only ...
        private int DEBUG_buttonEmulateCopy_ClickCount = 10;

        public TaskbarIconWindow()
        {
            InitializeComponent();
        }




        private void menuitemOptions_Click(object sender, RoutedEventArgs e)
        {
            Application.ShowOptions();     // Invoke our "Options" window
        }




        private void menuitemAbout_Click(object sender, RoutedEventArgs e)
        {
            Application.ShowAbout();   // Invoke our "About" screen
        }



        /// <summary>
        /// The Shutdown button.  Fully shutdown the program.
        /// </summary>
        private void menuitemShutdown_Click(object sender, RoutedEventArgs e)
        {
            Application.ShutDown();
        }





        /// <summary>
        /// For debugging only, this buttons "emulates" the copying of text into the clipboard (even if it wasn't explicitly copied there) ...
        /// </summary>
        private void menuitemEmulateCopy_Click(object sender, RoutedEventArgs e)
        {
            // The counter makes each emulated copy a different string, so change detection sees it
            // as new clipboard content.
            Application.DEBUG_EmulateCopy("TEST COPY" + DEBUG_buttonEmulateCopy_ClickCount++);      // Emulate copying data (for debugging)
        }



        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            Application.ShowOptions();     // Bring up the options dialog
        }





        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Created in Loaded rather than the constructor, so the tray icon exists only once the
            // window has loaded; OnClosed disposes it.
            moNotifyIcon = new NotifyIcon();                  // RELEASED AT PROGRAM END OR WINDOW CLOSE!
            // Loaded from the program's own folder, whatever the working directory.
            moNotifyIcon.Icon = new System.Drawing.Icon(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icon16.ico"));
            moNotifyIcon.Visible = true;
            // A single click on the tray icon opens options, the same as the Options menu item.
            moNotifyIcon.Click += new EventHandler(NotifyIcon_Click);     // If user clicks, treat the same as clicking menu-> options!
        }


        private void TaskbarIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            Application.ShowOptions();
        }


        private void menuitemViewPasteSelection_Click(object sender, RoutedEventArgs e)
        {
            Application.ShowPasteSelection();
        }

        protected override void OnClosed(EventArgs e)
        {
            // If the window closes before Loaded has run, moNotifyIcon is still null and this line
            // throws.
            moNotifyIcon.Dispose();         // NOTE: You MUST call this!  Otherwise the SYstem.Tray icon will not disappear (until the user makes it disappear by hovering their mouse over it)
            base.OnClosed(e);
        }
    }
}
