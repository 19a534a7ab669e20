using Organizer;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Clippy
{
    /// <summary>
    /// The program's controller, one instance for the run: it puts up the tray window, listens to
    /// the clipboard, keeps the history and opens the other windows.
    /// </summary>
    public class ClippyApplication
    {
        private const int WM_CLIPBOARDUPDATE = 0x031D;

        [DllImport("user32.dll")]
        private static extern bool AddClipboardFormatListener(IntPtr phWnd);

        [DllImport("user32.dll")]
        private static extern bool RemoveClipboardFormatListener(IntPtr phWnd);

        private static readonly ClippyApplication moInstance = new ClippyApplication();

        private ClipboardHistory moHistory = new ClipboardHistory();
        private HwndSource moHwndSource;
        private OptionsWindow moOptionsWindow;
        private PasteSelectionWindow moPasteSelectionWindow;

        public static ClippyApplication Instance { get { return moInstance; } }

        public ClipboardHistory History { get { return moHistory; } }

        /// <summary>
        /// Raised for each copy, real or emulated.
        /// </summary>
        public event EventHandler<CopiedSomethingEventArgs> CopiedSomething;

        private ClippyApplication()
        {
            CopiedSomething += (oSender, e) => moHistory.Add(e.Data);
        }

        public void Startup()
        {
            var oTaskbarIconWindow = new TaskbarIconWindow();
            oTaskbarIconWindow.Show();
            // The window's handle exists once it is shown; Windows then sends it WM_CLIPBOARDUPDATE.
            moHwndSource = HwndSource.FromHwnd(new WindowInteropHelper(oTaskbarIconWindow).Handle);
            moHwndSource.AddHook(WndProc);
            AddClipboardFormatListener(moHwndSource.Handle);
        }

        public void ShutDown()
        {
            RemoveClipboardFormatListener(moHwndSource.Handle);
            // Closes the windows, so TaskbarIconWindow.OnClosed removes the tray icon.
            Application.Current.Shutdown();
        }

        public void ShowOptions()
        {
            moOptionsWindow = ShowSingle(moOptionsWindow);
        }

        public void ShowPasteSelection()
        {
            moPasteSelectionWindow = ShowSingle(moPasteSelectionWindow);
        }

        public void ShowAbout()
        {
            AssemblyName oAssemblyName = Assembly.GetExecutingAssembly().GetName();
            MessageBox.Show(oAssemblyName.Name + " " + oAssemblyName.Version, "About");
        }

        /// <summary>
        /// Raises the copy event with the text, leaving the system clipboard as it is.
        /// </summary>
        public void DEBUG_EmulateCopy(string psText)
        {
            FireCopiedSomethingEvent(CopiedData.From(psText));
        }

        /// <summary>
        /// Brings the window to the front while it is open; a closed one can't be shown again, so
        /// a new one takes its place.
        /// </summary>
        private static T ShowSingle<T>(T poWindow) where T : Window, new()
        {
            if (poWindow == null || !poWindow.IsVisible) poWindow = new T();
            poWindow.Show();
            poWindow.Activate();
            return poWindow;
        }

        private IntPtr WndProc(IntPtr phWnd, int pnMessage, IntPtr pwParam, IntPtr plParam, ref bool pbHandled)
        {
            if (pnMessage == WM_CLIPBOARDUPDATE)
                FireCopiedSomethingEvent(CopiedData.From(ClipboardHelper.GetDataObject()));
            return IntPtr.Zero;
        }

        void FireCopiedSomethingEvent(CopiedData poData)
        {
            if (CopiedSomething != null)
            {
                CopiedSomething(this, new CopiedSomethingEventArgs(poData));
            }
        }
    }
}
