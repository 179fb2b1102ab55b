/*
 * Maps script-chosen names to browsers and gives each new browser its own tab page; Create
 * registers a browser, and Has and Get look it up.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using BRIDAVAN.Products.SpiderStudio.DML;
using Zendarel.Controls;

namespace BRIDAVAN.Products.SpiderShell
{
    /// <summary>
    /// Keeps the browsers a script creates by name, each on a tab page of the main form.
    /// </summary>
    public class BrowserManager : IBrowserManager
    {
        private readonly Dictionary<string, JQueryBrowser> m_Browsers = new Dictionary<string, JQueryBrowser>();
        private readonly TabControl m_Tabs;

        public BrowserManager(TabControl tabs)
        {
            m_Tabs = tabs;
        }

        public bool Has(string name)
        {
            return m_Browsers.ContainsKey(name);
        }

        public JQueryBrowser Get(string name)
        {
            // An unknown name throws KeyNotFoundException, so callers check Has first.
            return m_Browsers[name];
        }

        public JQueryBrowser Create(string name, string caption)
        {
            // Dock Fill makes the browser cover the whole tab page.
            var browser = new JQueryBrowser { Dock = DockStyle.Fill };
            var page = new TabPage(caption);
            page.Controls.Add(browser);
            m_Tabs.TabPages.Add(page);
            // Names are unique keys: a repeated name makes Add throw ArgumentException.
            m_Browsers.Add(name, browser);
            return browser;
        }
    }
}
