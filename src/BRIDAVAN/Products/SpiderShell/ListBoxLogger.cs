using System.Windows.Forms;
using BRIDAVAN.Products.SpiderStudio.DML;

namespace BRIDAVAN.Products.SpiderShell
{
    /// <summary>
    /// Shows a script's log as the lines of a list box; used on the UI thread.
    /// </summary>
    public class ListBoxLogger : ILogger
    {
        private readonly ListBox m_List;

        public ListBoxLogger(ListBox list)
        {
            m_List = list;
        }

        public void Log(string message, LogType type)
        {
            m_List.Items.Add(message);
            m_List.TopIndex = m_List.Items.Count - 1;
        }

        public void ClearAll()
        {
            m_List.Items.Clear();
        }
    }
}
