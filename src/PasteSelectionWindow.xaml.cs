using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Clippy
{
    /// <summary>
    /// Interaction logic for PasteSelectionWindow.xaml
    /// </summary>
    public partial class PasteSelectionWindow : Window
    {
        public PasteSelectionWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.PositionWindowAtLowerRight();     // Loaded comes after layout, so the window has its size
        }

        private void listboxitem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Paste((ListBoxItem)sender);
        }

        private void listboxitem_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) Paste((ListBoxItem)sender);
        }

        /// <summary>
        /// Puts the item's entry, with all its formats, back on the clipboard and closes the window.
        /// </summary>
        private void Paste(ListBoxItem poListBoxItem)
        {
            ClipboardHelper.SetDataObject((CopiedData)poListBoxItem.DataContext);
            Close();
        }
    }
}
