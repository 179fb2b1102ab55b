/*
 * Event data carrying one line of log text, stamped with the local time when the object is built.
 */
using System;

namespace Zendarel.Controls
{
    public class JQueryBrowserLogEventArgs : EventArgs
    {
        public JQueryBrowserLogEventArgs(string logText)
        {
            LogText = logText;
            // Taken from the local clock at construction, though the setter lets callers replace
            // it.
            LogTime = DateTime.Now;
        }

        private string _LogText;
        public string LogText
        {
            get { return _LogText; }
            set { _LogText = value; }
        }

        private DateTime _LogTime;
        public DateTime LogTime
        {
            get { return _LogTime; }
            set { _LogTime = value; }
        }

    }
}
