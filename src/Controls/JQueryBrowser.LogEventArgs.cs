/*
 * Carries one log message and the local time the message was created, for passing to handlers of a
 * browser log event.
 */
using System;

namespace Zendarel.Controls
{
    public class JQueryBrowserLogEventArgs : EventArgs
    {
        private String text;
        private DateTime time;

        public JQueryBrowserLogEventArgs(String logText)
        {
            this.LogText = logText;
            // The timestamp is taken at construction; the LogTime setter can overwrite it later.
            this.LogTime = DateTime.Now;
        }

        public String LogText
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        public DateTime LogTime
        {
            get
            {
                return time;
            }
            set
            {
                time = value;
            }
        }
    }
}
