/*
 * Collects task listings from several web task sites for each comma-separated keyword, writes them
 * to a timestamped CSV file, and then opens that file. Run drives the work: it clears the log,
 * marks the shared Default browser available, opens the CSV writer and, for each keyword stored in
 * _Profile, calls six site processors in a fixed order. Each processor navigates Default, waits
 * for the page, walks the listing nodes, skips entries by their status text, and writes a name, a
 * time or budget text and a link through the shared _SaveData writer. Browsers, Logger and Default
 * must be assigned before Run or GetText is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using Zendarel.Controls;
using Zendarel.Helpers;

using BRIDAVAN.Products.SpiderStudio.DML;

namespace BRIDAVAN.Products.SpiderShell
{
    public class SpiderDMLCore
    {
        /// <summary>
        /// Scratch node handles shared by the processors; each loop iteration overwrites them, so
        /// they carry no meaning from one call to the next.
        /// </summary>
        private JQueryContext pContext;
        private JQueryContext aContext;
        private JQueryContext hContext;
        private JQueryContext lContext;
        private JQueryContext sContext;
        private List<JQueryContext> cList;

        /// <summary>
        /// Per-row values overwritten before each CSV write; _Url holds the time or budget text
        /// taken from the page, and _Address holds the title link's href.
        /// </summary>
        private string _Name = string.Empty;
        private string _Profile = string.Empty;
        private string _Url = string.Empty;
        /// <summary>
        /// Assigned only inside Run's using block, so the processors write rows only while Run has
        /// the file open.
        /// </summary>
        private CSVFile _SaveData;
        private string _Address = string.Empty;
        /// <summary>
        /// Wait limit the keyword processors pass to Ready; ProcessTopicDetails uses its own
        /// literal of 20 instead.
        /// </summary>
        private int _MaxWaitTime = 60;
        /// <summary>
        /// Built once in the constructor, so every Run on the same instance targets the same path.
        /// </summary>
        private string _SavePath;

        /// <summary>
        /// Named browsers looked up or created by ProcessTopicDetails.
        /// </summary>
        private IBrowserManager _Browsers;
        private ILogger _Logger;
        private IResultManager _Result;
        /// <summary>
        /// Browser shared by all six keyword processors; its Available flag gates each of them.
        /// </summary>
        private JQueryBrowser _Default;

        /// <summary>
        /// Win32 entry point that sets the minimum and maximum working set size of a process.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "SetProcessWorkingSetSize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern bool SetProcessWorkingSetSize(IntPtr pProcess, int dwMinimumWorkingSetSize, int dwMaximumWorkingSetSize);

        /// <summary>
        /// Returns a pseudo-handle for the calling process, usable as the first argument of
        /// SetProcessWorkingSetSize.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetCurrentProcess", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr GetCurrentProcess();


        public IBrowserManager Browsers
        {
            get { return this._Browsers; }
            set { this._Browsers = value; }
        }
        public ILogger Logger
        {
            get { return this._Logger; }
            set { this._Logger = value; }
        }
        public IResultManager Result
        {
            get { return _Result; }
            set { _Result = value; }
        }
        public JQueryBrowser Default
        {
            get { return _Default; }
            set { _Default = value; }
        }

        public SpiderDMLCore()
        {
            // The yyyyMMdd_HHmmss stamp has one-second resolution, so two instances created in the
            // same second get the same file name.
            this._SavePath = "威客任务_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv";
        }

        /// <summary>
        /// Downloads the page, extracts its text through HtmlHelper with the "content" key, and
        /// logs the URL; any exception is logged and turned into an empty string, so callers cannot
        /// tell a failure from an empty page.
        /// </summary>
        public string GetText(string url)
        {
            try
            {
                string html = WebHelper.Download(url);
                string content = HtmlHelper.GetTextFromHtml(html, "content");
                this.Logger.Log(string.Format("文件下载：{0}", url), LogType.Info);
                return content;
            }
            catch (Exception ex)
            {
                this.Logger.Log(ex.Message, LogType.Info);
                return string.Empty;
            }
        }


        public void Run(string pKey)
        {
            this.Logger.ClearAll();
            this.Default.Available = true;
            // Split keeps empty entries and surrounding spaces, so "a,,b" also runs every
            // processor with an empty keyword.
            string[] keyArray = pKey.Split(',');
            // The header row is written once even when no listings follow; disposal at the end of
            // the block happens before Process.Start opens the file.
            using (this._SaveData = new CSVFile(_SavePath))
            {
                this._SaveData.Write(new string[] { "Id", "Date", "State" });

                foreach (string item in keyArray)
                {
                    this._Profile = item;
                    // Each processor returns at once when Default.Available is false, so once the
                    // flag drops, the later processors and keywords write nothing. Exceptions
                    // inside a processor are logged and do not stop the loop.
                    this.Default_Processor();
                    this.MEWOK_Processor();
                    this.YIQIFA_Processor();
                    this.ABQ_Processor();
                    this.ZBJSearch_Processor();
                    this.ZBJ_Processor();
                }
            }
            // Starting a file path opens it with the application associated with its extension.
            Process.Start(this._SavePath);
        }

        /// <summary>
        /// Same page layout as Default_Processor and ABQ_Processor, but also skips entries whose
        /// status text is empty.
        /// </summary>
        private void YIQIFA_Processor()
        {
            try
            {
                if (this.Default.Available == false) return;
                this.Logger.Log("", LogType.Info);
                this.Logger.Log("执行关键字:" + this._Profile + "，采集数据：亿企发", LogType.Info);

                // The keyword is sent as GB2312 bytes in percent-encoded form produced by
                // GetEncode.
                this.Default.Navigate("http://task.yiqifa.com//search/search_wkr?query_type=new&keywords=" + this.GetEncode(this._Profile));
                this.Default.Ready(this._MaxWaitTime);

                this.cList = this.Default.SelectNodes("//div[@class='sumx_main']");
                foreach (var item in this.cList)
                {
                    // The title link supplies both the row name and the link; an entry without one
                    // is skipped.
                    this.pContext = item.SelectSingleNode("//h3[@class='sumx_title fl']//a");
                    if (this.pContext.IsEmpty()) continue;

                    this.hContext = item.SelectSingleNode("//div[@class='sumx_task fl']//span[@class='sumx_task_right_div_span_ptext']");
                    // Entries whose status says recruitment is finished are left out of the CSV.
                    if (this.hContext.Text().Contains("已招到") || string.IsNullOrEmpty(this.hContext.Text()))
                    {
                        continue;
                    }

                    this.sContext = item.SelectSingleNode("//div[@class='sumx_time fl']//p[1]");

                    this._Name = this.pContext.Text();
                    this._Name = ReplaceComma(this._Name);
                    this._Address = this.pContext.Attr("href");
                    // Removes the literal "</br>" text from the time paragraph before it is
                    // stored.
                    this._Url = this.sContext.Text().Replace("</br>", "");

                    this.Logger.Log(this._Name + ":" + this._Url, LogType.Info);

                    this._SaveData.Write(new string[] { this._Name, this._Url, this._Address });
                }
            }
            catch (Exception ex)
            {
                this.Logger.Log(ex.Message, LogType.Info);
            }
        }

        private void ABQ_Processor()
        {
            try
            {
                if (this.Default.Available == false) return;
                this.Logger.Log("", LogType.Info);
                this.Logger.Log("执行关键字:" + this._Profile + "，采集数据：A币", LogType.Info);

                // Same query path and selectors as the other listing-search processors, only the
                // host differs.
                this.Default.Navigate("http://task.abiquan.com/search/search_wkr?query_type=new&keywords=" + this.GetEncode(this._Profile));
                this.Default.Ready(this._MaxWaitTime);

                this.cList = this.Default.SelectNodes("//div[@class='sumx_main']");
                foreach (var item in this.cList)
                {
                    this.pContext = item.SelectSingleNode("//h3[@class='sumx_title fl']//a");
                    if (this.pContext.IsEmpty()) continue;

                    this.hContext = item.SelectSingleNode("//div[@class='sumx_task fl']//span[@class='sumx_task_right_div_span_ptext']");
                    if (this.hContext.Text().Contains("已招到"))
                    {
                        continue;
                    }

                    this.sContext = item.SelectSingleNode("//div[@class='sumx_time fl']//p[1]");

                    this._Name = this.pContext.Text();
                    this._Name = ReplaceComma(this._Name);
                    this._Address = this.pContext.Attr("href");
                    this._Url = this.sContext.Text().Replace("</br>", "");
                    this.Logger.Log(this._Name + ":" + this._Url, LogType.Info);

                    this._SaveData.Write(new string[] { this._Name, this._Url, this._Address });
                }
            }
            catch (Exception ex)
            {
                this.Logger.Log(ex.Message, LogType.Info);
            }
        }
        /// <summary>
        /// Waits for the listing div to appear rather than for plain readiness, and takes the
        /// status from the sibling after the budget paragraph.
        /// </summary>
        private void MEWOK_Processor()
        {
            try
            {
                if (this.Default.Available == false) return;
                this.Logger.Log("", LogType.Info);
                this.Logger.Log("执行关键字:" + this._Profile + "，采集数据：猫窝", LogType.Info);

                // GetEncode turns a '%' byte (0x25) into "%25"; this replacement turns every "%25"
                // back into a bare percent sign.
                this.Default.Navigate("http://task.42mewo.com//search/search_wkr?query_type=new&keywords=" + this.GetEncode(this._Profile).Replace("%25", "%"));
                this.Default.Ready("div[@class='sumx_main']", this._MaxWaitTime);

                this.cList = this.Default.SelectNodes("//div[@class='sumx_main']");
                foreach (var item in this.cList)
                {
                    this.pContext = item.SelectSingleNode("//h3[@class='sumx_title fl']//a");
                    if (this.pContext.IsEmpty()) continue;

                    this.sContext = item.SelectSingleNode("//div[@class='sumx_budget fl']//p[1]");
                    this.hContext = this.sContext.Next();
                    // Skips entries whose status still waits for sign-ups or for the escrowed
                    // stage, keeping the rest.
                    if (this.hContext.Text().Contains("待服务商报名") || this.hContext.Text().Contains("已托管，待"))
                    {
                        continue;
                    }

                    this._Name = this.pContext.Text();
                    this._Name = ReplaceComma(this._Name);
                    this._Address = this.pContext.Attr("href");
                    // Strips the budget label so only the budget value goes into the date column.
                    this._Url = this.sContext.Text().Replace("项目预算：", "");

                    this.Logger.Log(this._Name + ":" + this._Url, LogType.Info);

                    this._SaveData.Write(new string[] { this._Name, this._Url, this._Address });
                }
            }
            catch (Exception ex)
            {
                this.Logger.Log(ex.Message, LogType.Info);
            }
        }

        /// <summary>
        /// Searches through the site's form instead of a query string: it writes the keyword into
        /// the input's value, clicks submit when a submit button exists, and waits for the
        /// sort-type span of the result page.
        /// </summary>
        private void ZBJSearch_Processor()
        {
            try
            {
                if (this.Default.Available == false) return;
                this.Logger.Log("", LogType.Info);
                this.Logger.Log("执行关键字:" + this._Profile + "，采集数据：猪八戒", LogType.Info);

                this.Default.Navigate("http://task.zbj.com/t-ssgj8/sskfw1.html");
                this.Default.Ready(this._MaxWaitTime);

                this.aContext = this.Default.SelectSingleNode("//div[@id='J-search-name']//input[@id='inputKey']");
                // The two-argument Attr sets the attribute rather than reading it.
                this.aContext.Attr("value", this._Profile);

                this.lContext = this.Default.SelectSingleNode("//input[@type='submit']");
                if (!this.lContext.IsEmpty()) this.lContext.Click();

                this.Default.Ready("//div[@id='J-sort-subsection']//span[@class='type J-choose-type']", this._MaxWaitTime);

                this.cList = this.Default.SelectNodes("//div[@class='JS_ser_tasklist Data-list']");
                foreach (var item in this.cList)
                {
                    this.pContext = item.SelectSingleNode("//div[@class='tasklist-r-tit']//a[@title]");
                    if (this.pContext.IsEmpty()) continue;

                    this.hContext = item.SelectSingleNode("//div[@class='col-task-status']//strong");
                    // Skips two statuses, while ZBJ_Processor skips only the first of them.
                    if (this.hContext.Text().Contains("报名中") || this.hContext.Text().Contains("交易中"))
                    {
                        continue;
                    }

                    this.sContext = item.SelectSingleNode("//div[@class='col-task-btn']//p");

                    this._Name = this.pContext.Text();
                    this._Name = ReplaceComma(this._Name);
                    this._Address = this.pContext.Attr("href");
                    // Removes the status word from the button paragraph, leaving the remaining
                    // text.
                    this._Url = this.sContext.Text().Replace("交易中", "");
                    this.Logger.Log(this._Name + ":" + this._Url, LogType.Info);

                    this._SaveData.Write(new string[] { this._Name, this._Url, this._Address });
                }
            }
            catch (Exception ex)
            {
                this.Logger.Log(ex.Message, LogType.Info);
            }
        }

        private void Default_Processor()
        {
            try
            {
                if (this.Default.Available == false) return;
                this.Logger.Log("", LogType.Info);
                this.Logger.Log("执行关键字:" + this._Profile + "，采集数据：威客", LogType.Info);

                this.Default.Navigate("http://task.witkey.com//search/search_wkr?query_type=new&keywords=" + GetEncode(this._Profile));
                this.Default.Ready(this._MaxWaitTime);

                this.cList = this.Default.SelectNodes("//div[@class='sumx_main']");
                foreach (var item in this.cList)
                {
                    this.pContext = item.SelectSingleNode("//h3[@class='sumx_title fl']//a");
                    if (this.pContext.IsEmpty()) continue;

                    this.hContext = item.SelectSingleNode("//div[@class='sumx_task fl']//span[@class='sumx_task_right_div_span_ptext']");
                    if (this.hContext.Text().Contains("已招到"))
                    {
                        continue;
                    }

                    this.sContext = item.SelectSingleNode("//div[@class='sumx_time fl']//p[1]");

                    this._Name = this.pContext.Text();
                    this._Name = ReplaceComma(this._Name);
                    this._Address = this.pContext.Attr("href");
                    this._Url = this.sContext.Text().Replace("</br>", "");
                    this.Logger.Log(this._Name + ":" + this._Url, LogType.Info);

                    this._SaveData.Write(new string[] { this._Name, this._Url, this._Address });
                }
            }
            catch (Exception ex)
            {
                this.Logger.Log(ex.Message, LogType.Info);
            }
        }
        /// <summary>
        /// Puts the encoded keyword in the kw query parameter and skips only entries still taking
        /// sign-ups.
        /// </summary>
        private void ZBJ_Processor()
        {
            try
            {
                if (this.Default.Available == false) return;
                this.Logger.Log("", LogType.Info);
                this.Logger.Log("执行关键字:" + this._Profile + "，采集数据：猪八戒", LogType.Info);

                this.Default.Navigate("http://task.zbj.com/t-ssgj8/sskfw1.html?kw=" + this.GetEncode(this._Profile));
                this.Default.Ready(this._MaxWaitTime);

                this.cList = this.Default.SelectNodes("//div[@class='JS_ser_tasklist Data-list']");
                foreach (var item in this.cList)
                {
                    this.pContext = item.SelectSingleNode("//div[@class='tasklist-r-tit']//a[@title]");
                    if (this.pContext.IsEmpty()) continue;

                    this.hContext = item.SelectSingleNode("//div[@class='col-task-status']//strong");
                    if (this.hContext.Text().Contains("报名中"))
                    {
                        continue;
                    }

                    this.sContext = item.SelectSingleNode("//div[@class='col-task-btn']//p");

                    this._Name = this.pContext.Text();
                    this._Name = ReplaceComma(this._Name);
                    this._Address = this.pContext.Attr("href");
                    this._Url = this.sContext.Text().Replace("交易中", "");
                    this.Logger.Log(this._Name + ":" + this._Url, LogType.Info);

                    this._SaveData.Write(new string[] { this._Name, this._Url, this._Address });
                }
            }
            catch (Exception ex)
            {
                this.Logger.Log(ex.Message, LogType.Info);
            }
        }

        /// <summary>
        /// Keeps a value inside one CSV cell: commas become periods and CR and LF become spaces, so
        /// "a,b\r\nc" becomes "a.b  c". Null or empty input returns an empty string.
        /// </summary>
        private string ReplaceComma(string a)
        {
            if (string.IsNullOrEmpty(a)) 
            {
                return string.Empty;
            }
            return a.Replace(',', '.').Replace('\r', ' ').Replace('\n', ' ');
        }

        /// <summary>
        /// Encodes each GB2312 byte as "%" followed by lowercase hex, e.g. the letter 'a' (byte
        /// 0x61) becomes "%61"; a two-byte Chinese character yields two such groups.
        /// </summary>
        private string GetEncode(string a)
        {
            byte[] arr = Encoding.GetEncoding("gb2312").GetBytes(a);

            string s = "";
            foreach (byte b in arr)
            {
                s += string.Format("%{0:x}", b);
            }
            return s;
        }


        /// <summary>
        /// Walks a paginated page in a browser named "Tarena", appending the text of the
        /// current-page div on each page, and stops when no next link exists or the browser becomes
        /// unavailable.
        /// </summary>
        public string ProcessTopicDetails(string url)
        {
            StringBuilder sb = new StringBuilder();

            // Reuses the registered browser of that name or creates one; the local variable
            // shadows the Default property, so the keyword browser is left untouched.
            JQueryBrowser Default = Browsers.Has("Tarena") ? Browsers.Get("Tarena") : Browsers.Create("Tarena", "Tarena");

            Default.Navigate(url);
            Default.Ready(20);

            do
            {
                var cur = Default.SelectSingleNode("//div[@class='cur']");
                // The next link is looked up from the pagination list; an empty result ends the
                // loop after the current page's text is added.
                var next = Default.SelectSingleNode("//ul[@class='pagination']").SelectSingleNode("//li[@class='next']//a");

                sb.AppendLine(cur.Text());
                if (next.IsEmpty())
                {
                    break;
                }

                next.Click();
                Default.Ready(20);
            }
            while (Default.Available);
            // Returns at most the first 10 characters: 25 collected characters yield the first 10,
            // while 7 are returned whole.
            return sb.Length > 10 ? sb.ToString().Substring(0, 10) : sb.ToString();
        }
    }

}
