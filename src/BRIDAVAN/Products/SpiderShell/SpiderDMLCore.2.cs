/*
 * Searches several web sites for each comma-separated keyword through one shared browser, drops
 * result entries by their date text, and writes title, time and link rows into a single Excel XML
 * worksheet that is saved and opened at the end. Run sets the order: it resets the browser's
 * Available flag, builds the header rows with InitWorkBook, then calls six selector methods for
 * each keyword. Each selector navigates, selects result nodes and passes the entries it keeps to
 * AppendRow. The selectors share the node, title, time and link fields as scratch state and read
 * the keyword field as input, so they run one after another. GetText and ProcessTopicDetails read
 * page text without touching the workbook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using BRIDAVAN;
using CarlosAg.ExcelXmlWriter;

namespace BRIDAVAN.Products.SpiderShell
{
    public class SpiderDMLCore
    {

        [DllImport("KERNEL32.DLL", EntryPoint = "SetProcessWorkingSetSize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern bool SetProcessWorkingSetSize(IntPtr pProcess, int dwMinimumWorkingSetSize, int dwMaximumWorkingSetSize);
        
        [DllImport("KERNEL32.DLL", EntryPoint = "GetCurrentProcess", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// Registry of named browsers; ProcessTopicDetails gets or creates one here instead of
        /// using Default.
        /// </summary>
        public BRIDAVAN.Products.SpiderStudio.DML.IBrowserManager Browsers
        {
            get;
            set;
        }

        /// <summary>
        /// Every method here writes its progress and exception messages through this logger, so it
        /// must be assigned before Run or GetText is called.
        /// </summary>
        public BRIDAVAN.Products.SpiderStudio.DML.ILogger Logger
        {
            get;
            set;
        }

        public BRIDAVAN.Products.SpiderStudio.DML.IResultManager Result
        {
            get;
            set;
        }

        /// <summary>
        /// Browser shared by all six selectors; Run and every selector read its Available flag, so
        /// it must be assigned before Run.
        /// </summary>
        public Zendarel.Controls.JQueryBrowser Default
        {
            get;
            set;
        }

        /// <summary>
        /// Created once in the constructor, so every Run on the same instance adds its styles,
        /// sheet and rows to this same workbook.
        /// </summary>
        Workbook workbook;
        /// <summary>
        /// Set by InitWorkBook; AppendRow and the column loop in Run fail until InitWorkBook has
        /// run.
        /// </summary>
        Worksheet worksheet;
        WorksheetRow row;
        WorksheetCell cell;

        /// <summary>
        /// Scratch nodes that each selector overwrites for every result item; their values do not
        /// carry over between items.
        /// </summary>
        Zendarel.Controls.JQueryContext linkNode;
        Zendarel.Controls.JQueryContext inputNode;
        Zendarel.Controls.JQueryContext buttonNode;
        Zendarel.Controls.JQueryContext dateNode;
        Zendarel.Controls.JQueryContext checkNode;

        /// <summary>
        /// Result items of the page the current selector is reading; replaced by each selector.
        /// </summary>
        List<Zendarel.Controls.JQueryContext> nodes;

        string title;
        string time;
        string link;
        /// <summary>
        /// Current search term; Run sets it before the selectors run, and each selector builds its
        /// request URL from it.
        /// </summary>
        string keyword;

        /// <summary>
        /// Passed to Ready by the selectors as the wait limit after navigation; the chinabidding
        /// selector uses a literal 5 for its first wait.
        /// </summary>
        int timeout;
        string outputPath;

        /// <summary>
        /// Initializes a new instance of the SpiderDMLCore class.
        /// </summary>
        public SpiderDMLCore()
        {
            workbook = new Workbook();

            this.title = string.Empty;
            this.time = string.Empty;
            this.link = string.Empty;
            this.keyword = string.Empty;
            this.timeout = 8;

            // The timestamp down to ten-thousandths of a second is fixed at construction, so two
            // instances rarely collide, but repeated Run calls on one instance save to the same
            // file.
            this.outputPath = AppDomain.CurrentDomain.BaseDirectory + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-ffff") + ".xls";
        }

        /// <summary>
        /// 不分析，采集主页文本内容
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string GetText(string url)
        {
            try
            {
                // Any failure in the download or parse falls to the catch, which logs it and
                // returns an empty string, so callers cannot tell a failed fetch from a page with
                // no text.
                var context = Zendarel.Helpers.WebHelper.Download(url);
                // The tags named are left out with their content: leaving out the head keeps the body's text.
                var text = Zendarel.Helpers.HtmlHelper.GetTextFromHtml(context, "head");

                Logger.Log(string.Format("download:{0}", url), BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);

                return text;
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
                return string.Empty;
            }
        }

        /// <summary>
        /// 根据关键词循环采集各网站内容
        /// </summary>
        /// <param name="pKey"></param>
        public void Run(string pKey)
        {
            // Clears the previous run's log so the log shows only this run.
            this.Logger.ClearAll();

            // Each selector returns at once while Available is false, so the flag is reset before
            // the first keyword.
            Default.Available = true;

            // Entries are neither trimmed nor filtered: "a, b" searches for "a" and " b", and
            // "a,,b" also searches for an empty keyword.
            var keys = pKey.Split(new char[] { ',' });

            // Must come before the loop, because AppendRow writes into the worksheet created here.
            InitWorkBook();

            foreach (var key in keys)
            {
                keyword = key;

                // The selectors run in this fixed order for every keyword, so rows are grouped by
                // keyword and then by site in that order.
                LxxSelector();
                ChinaBiddingSelector();
                BDSelector();
                Chk365Selector();
                Cie88Selector();
                CaimwSelector();
            }

            // Widths are auto-fitted only after every row is added, so the fit covers all
            // collected data.
            for (int i = 0; i < worksheet.Table.Columns.Count; i++)
            {
                worksheet.Table.Columns[i].AutoFitWidth = true;
            }

            workbook.Save(outputPath);
            // The file is opened only after a successful save; an exception from Save ends Run
            // before this line.
            System.Diagnostics.Process.Start(outputPath);
        }

        /// <summary>
        /// 初始创建
        /// </summary>
        private void InitWorkBook()
        {
            //添加样式
            WorksheetStyle titleStyle = workbook.Styles.Add("Title");
            // Style IDs added here ("Title", "Red", "Bold") are the names that the cells below and
            // AppendRow refer to.
            titleStyle.Font.Color = "#b36862";

            WorksheetStyle redStyle = workbook.Styles.Add("Red");
            redStyle.Font.Color = "#FF0000";

            WorksheetStyle boldStyle = workbook.Styles.Add("Bold");
            boldStyle.Font.Bold = true;

            worksheet = workbook.Worksheets.Add("Table1");
            row = new WorksheetRow();

            worksheet.Table.Columns.Add(new WorksheetColumn(280));
            worksheet.Table.Columns.Add(new WorksheetColumn(100));
            worksheet.Table.Columns.Add(new WorksheetColumn(250));

            // The first row holds only the "标题" cell; the second row carries the three column
            // headers for the data rows AppendRow adds later.
            row = worksheet.Table.Rows.Add();
            cell = row.Cells.Add("标题");
            cell.StyleID = "Title";

            row = worksheet.Table.Rows.Add();
            cell = row.Cells.Add("链接");
            cell.StyleID = "Bold";

            cell = row.Cells.Add("时间");
            cell.StyleID = "Bold";

            cell = row.Cells.Add("原始链接");
            cell.StyleID = "Bold";
        }

        /// <summary>
        /// 连接写入数据
        /// </summary>
        /// <param name="msg"></param>
        private void AppendRow(params string[] msg)
        {
            // Each call adds exactly one row, with one cell per argument in argument order.
            row = worksheet.Table.Rows.Add();
            foreach (var item in msg)
            {
                if (item.StartsWith("http"))
                {
                    cell = row.Cells.Add();
                    cell.Data.Text = item;
                    cell.HRef = item;
                    cell.StyleID = "Red";
                }
                else
                {
                    row.Cells.Add(item);
                }
            }
        }

        /// <summary>
        /// 百度搜索采集
        /// </summary>
        private void BDSelector()
        {
            try
            {
                // A false Available flag skips this site for the current keyword without logging.
                if (!Default.Available) return;

                Logger.Log(string.Empty, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
                Logger.Log("正在采集" + keyword + "百度搜索内容", BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);

                // The query declares gb2312, matching the GB2312 byte encoding that ToHex
                // produces.
                Default.Navigate("https://www.baidu.com/s?ie=gb2312&wd=" + ToHex(keyword) + "&pn=0");
                Default.Ready(timeout);

                nodes = Default.SelectNodes("#content_left .c-container");
                foreach (var item in nodes)
                {
                    linkNode = item.SelectSingleNode(".t>a");
                    if (!linkNode.IsEmpty())
                    {
                        checkNode = item.SelectSingleNode(@".newTimeFactor_before_abs");

                        // An item is kept only when its marker text is non-empty and does not
                        // contain "忽略"; items with no marker text are dropped.
                        if ((!checkNode.Text().Contains("忽略")) && !String.IsNullOrEmpty(checkNode.Text()))
                        {
                            dateNode = item.SelectSingleNode(@".newTimeFactor_before_abs b");

                            title = linkNode.Text();
                            title = FormatString(title);
                            link = linkNode.Attr("href");

                            // Dashes are removed from the date, so "a-b-c" is stored as "abc".
                            time = dateNode.Text().Replace("-", "");

                            Logger.Log(title + " -------- " + time, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
                            AppendRow(title, time, link);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so one failing site does not stop the
                // remaining selectors or the save.
                Logger.Log(ex.Message, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
            }
        }

        /// <summary>
        /// 好好查网
        /// </summary>
        private void Chk365Selector()
        {
            try
            {
                if (!Default.Available) return;

                Logger.Log(string.Empty, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
                Logger.Log("正在采集好好查网www.365chk.com -- " + keyword + "的内容", BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);

                Default.Navigate("http://365chk.jsqyxy.com/search_1.html?qy=" + ToHex(keyword) + "&pct=TAB_QYXX");
                Default.Ready(timeout);

                nodes = Default.SelectNodes(".site_result .res_line");
                foreach (var item in nodes)
                {
                    linkNode = item.SelectSingleNode(".news_list a");
                    if (!linkNode.IsEmpty())
                    {
                        checkNode = item.SelectSingleNode(".metatip .time a");


                        // Entries whose time link text contains "18:" are skipped; all others are
                        // kept.
                        if (!checkNode.Text().Contains("18:"))
                        {
                            dateNode = item.SelectSingleNode(@".metatip .time");

                            title = linkNode.Text();
                            title = FormatString(title);
                            link = linkNode.Attr("href");

                            // Removes the "时间:" label so only the time value goes into the time
                            // column.
                            time = dateNode.Text().Replace("时间:", "");

                            Logger.Log(title + " -------- " + time, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
                            AppendRow(title, time, link);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
            }
        }

        /// <summary>
        /// 超正点
        /// </summary>
        private void Cie88Selector()
        {
            try
            {
                if (!Default.Available) return;

                Logger.Log(string.Empty, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
                Logger.Log("正在采集超正点www.cie88.com -- " + keyword + "的内容", BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);

                Default.Navigate("http://www.cie88.com");
                Default.Ready(timeout);

                // This site is searched through its form: the keyword is written into the value
                // attribute of the #ss input, then the #btn-ss button is clicked if it exists.
                inputNode = Default.SelectSingleNode("#ss");
                inputNode.Attr("value", keyword);

                buttonNode = Default.SelectSingleNode("#btn-ss");
                if (!buttonNode.IsEmpty())
                {
                    buttonNode.Click();
                }

                // Waits on the ".card" selector, since the results come from the button click
                // rather than from a navigation to a search URL.
                Default.Ready(".card", timeout);

                nodes = Default.SelectNodes(".qs-content>.content>.card");
                foreach (var item in nodes)
                {
                    linkNode = item.SelectSingleNode(".__bubble.title a");
                    if (!linkNode.IsEmpty())
                    {
                        checkNode = item.SelectSingleNode(@".__bubble.title .date");

                        // Entries whose date text contains "小时前" or "小时之前" are dropped.
                        if ((!checkNode.Text().Contains("小时前")) && !checkNode.Text().Contains("小时之前"))
                        {
                            dateNode = item.SelectSingleNode(@".__bubble.intro");

                            title = linkNode.Text();
                            title = FormatString(title);
                            link = linkNode.Attr("href");

                            time = dateNode.Text().Replace("招标时间:", "");

                            Logger.Log(title + " -------- " + time, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
                            AppendRow(title, time, link);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
            }
        }

        /// <summary>
        /// 采脉网
        /// </summary>
        private void CaimwSelector()
        {
            try
            {
                if (!Default.Available) return;

                Logger.Log(string.Empty, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
                Logger.Log("正在采脉网www.caimw.com -- " + keyword + "的内容", BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);

                Default.Navigate("http://www.caimw.com/search.wmt?keyword=" + ToHex(keyword));
                Default.Ready(timeout);

                nodes = Default.SelectNodes("#company_con .company_xx");
                foreach (var item in nodes)
                {
                    linkNode = item.SelectSingleNode(".company_jj a");
                    if (!linkNode.IsEmpty())
                    {
                        checkNode = item.SelectSingleNode(@".company_jj span:last-child");

                        // Entries whose last span contains "小时前" or "昨 天" are dropped.
                        if ((!checkNode.Text().Contains("小时前")) && !checkNode.Text().Contains("昨 天"))
                        {
                            dateNode = item.SelectSingleNode(".d_gqss>span");

                            title = linkNode.Text();
                            title = FormatString(title);
                            link = linkNode.Attr("href");

                            time = dateNode.Text().Replace("发布时间：", "");

                            Logger.Log(title + " -------- " + time, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
                            AppendRow(title, time, link);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
            }
        }

        /// <summary>
        /// 企之翼网站
        /// </summary>
        private void LxxSelector()
        {
            try
            {
                if (!Default.Available) return;

                Logger.Log(string.Empty, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
                Logger.Log("正在采集企之翼（欢迎注册示范公司账号：<account> / <password>）www.lxx365.com -- " + keyword + "的内容", BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);

                Default.Navigate("http://www.lxx365.com/wanning/search?keyboard=" + ToHex(keyword));
                Default.Ready(timeout);

                nodes = Default.SelectNodes(".searchprolist .cur");
                foreach (var item in nodes)
                {
                    linkNode = item.SelectSingleNode(".pronmae>a");
                    if (!linkNode.IsEmpty())
                    {
                        checkNode = item.SelectSingleNode(@".seapdate");

                        // Entries whose .seapdate text contains "首页" are dropped.
                        if (!checkNode.Text().Contains("首页"))
                        {
                            dateNode = item.SelectSingleNode(@".sptwos");

                            title = linkNode.Text();
                            title = FormatString(title);
                            link = linkNode.Attr("href");

                            time = dateNode.Text().Replace("发布时间：", "");

                            Logger.Log(title + " -------- " + time, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
                            AppendRow(title, time, link);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
            }
        }

        /// <summary>
        /// 采购与招标网
        /// </summary>
        private void ChinaBiddingSelector()
        {
            try
            {
                if (!Default.Available) return;

                Logger.Log(string.Empty, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
                Logger.Log("正在采集采购与招标网www.chinabidding.com -- " + keyword + "的内容", BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);

                // The same URL is kept in a local so the navigation can be repeated below; the
                // local is later reused to hold each entry's link.
                string url = "http://search.chinabidding.com/search.html?q=" + ToHex(keyword).Replace("+", "%2B") + "&t=1";
                Default.Navigate(url);
                Default.Ready(5);
                // If the first navigation ends on a page whose URL lacks "search.chinabidding",
                // the search URL is requested once more before waiting for result items.
                if (!Default.Url.ToString().Contains("search.chinabidding"))
                {
                    Default.Navigate(url);
                }
                Default.Ready(".list-content .item", timeout);

                nodes = Default.SelectNodes(".list-content .item>h4");
                foreach (var item in nodes)
                {
                    linkNode = item.SelectSingleNode(".name>.bold");
                    if (!linkNode.IsEmpty())
                    {
                        
                        dateNode = item.SelectSingleNode(@".date");
                        // The recency marker is the element following the date, not a child of the
                        // item; an item without one is kept.
                        checkNode = dateNode.Next();
                        // Unlike the other selectors, a missing marker node keeps the entry;
                        // otherwise entries marked "小时前" or "小时之前" are dropped.
                        if (checkNode == null || ((!checkNode.Text().Contains("小时前")) && !checkNode.Text().Contains("小时之前")))
                        {

                            title = linkNode.Text();
                            title = FormatString(title);
                            url = linkNode.Attr("href");

                            time = dateNode.Text().Replace("发布时间：", "");

                            Logger.Log(title + " -------- " + time, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
                            AppendRow(title, time, url);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, BRIDAVAN.Products.SpiderStudio.DML.LogType.Info);
            }
        }

        #region 私有方法群

        /// <summary>
        /// 内容文本处理
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private string FormatString(string a)
        {
            // Null and empty input both give an empty string, so callers never receive null.
            if (string.IsNullOrEmpty(a))
            {
                return string.Empty;
            }

            // Commas become periods and CR and LF become spaces, so "a,b\r\nc" becomes "a.b  c", a
            // single line with no commas.
            return a.Replace(',', '.').Replace('\r', ' ').Replace('\n', ' ');
        }

        /// <summary>
        /// 提交表单请求HTML 16进制编码
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private string ToHex(string a)
        {
            // Every byte is percent-encoded, ASCII letters included: "A" becomes "%41", and each
            // GB2312 double-byte character becomes two "%XX" groups.
            byte[] data = Encoding.GetEncoding("GB2312").GetBytes(a);

            string x = "";
            foreach (byte item in data)
            {
                // X2 gives two uppercase hex digits per byte, with a leading zero below 0x10.
                x += string.Format("%{0:X2}", item);
            }

            return x;
        }

        #endregion

        #region 其他页面处理

        public string ProcessTopicDetails(string url)
        {
            StringBuilder sbd = new StringBuilder();

            // Reuses the browser registered as "test2" if one exists, so repeated calls share one
            // browser instead of creating a new one each time.
            Zendarel.Controls.JQueryBrowser browser = Browsers.Has("test2") ? Browsers.Get("test2") : Browsers.Create("test2", "404");
            browser.Navigate(url);
            browser.Ready(20);

            do
            {
                var content = browser.SelectSingleNode(".post-message");
                // Looked up before the click, so the button found always belongs to the page whose
                // text was just appended.
                var nextButton = browser.SelectSingleNode(".mod-page").SelectSingleNode(".page-row .page-next");
                sbd.AppendLine(content.Text());

                // An empty next-page node marks the last page and ends the loop; the loop also
                // ends once the browser reports it is no longer available.
                if (nextButton.IsEmpty())
                    break;

                nextButton.Click();
                browser.Ready(20);

            } while (browser.Available);

            // The result is at most 10 characters, counting the line breaks that AppendLine added:
            // a 25-character collection returns its first 10, and 8 characters return all 8.
            if (sbd.Length <= 10)
            {
                return sbd.ToString();
            }
            else
            {
                return sbd.ToString().Substring(0, 10);
            }
        }

        #endregion
    }
}
