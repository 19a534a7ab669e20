using Clippy;
using System.Collections.ObjectModel;

namespace Organizer
{
    /// <summary>
    /// The copied entries, newest first. An entry equal to a held one moves the held one to the
    /// top; beyond MaxCount the oldest unpinned entries are dropped, pinned ones never.
    /// </summary>
    public class ClipboardHistory
    {
        private ObservableCollection<CopiedData> moItems = new ObservableCollection<CopiedData>();
        private int mnMaxCount = 20;

        public ObservableCollection<CopiedData> Items { get { return moItems; } }

        public int MaxCount
        {
            get { return mnMaxCount; }
            set
            {
                mnMaxCount = value;
                Trim();
            }
        }

        public void Add(CopiedData poData)
        {
            int nIndex = moItems.IndexOf(poData);
            if (nIndex < 0) moItems.Insert(0, poData);
            else moItems.Move(nIndex, 0);
            Trim();
        }

        private void Trim()
        {
            for (int i = moItems.Count - 1; i >= 0 && moItems.Count > mnMaxCount; i--)
            {
                if (!moItems[i].IsPinned) moItems.RemoveAt(i);
            }
        }
    }
}
