/*
 * Exercises the spider's main window and its CSV helper on the WinForms thread. One test starts a
 * run on two keywords, lets a one-second timer press Stop, then checks the run's length, its log
 * and the single new .xls sheet, which must hold only its title and header rows. Another writes
 * CSV rows, reads them back and checks that the file is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using BRIDAVAN.Products.SpiderShell;
using Xunit;

namespace Zendarel.Tests.Spider
{
    /// <summary>
    /// Sharing the "WinForms" collection with GetTextTests keeps xUnit from running these tests in
    /// parallel with each other or with that class.
    /// </summary>
    [Collection("WinForms")]
    public class SpiderShellTests
    {
        [Fact]
        public void TheWindowOpensWithBrowserKeywordBoxButtonsAndLog()
        {
            using (var form = new MainForm())
            {
                form.Show();
                Application.DoEvents();
                Assert.True(form.browser.Visible && form.keywordBox.Visible && form.runButton.Visible
                    && form.stopButton.Visible && form.logList.Visible);
            }
        }

        [Fact]
        public void RunEndsSoonAfterStopAndSavesTheSheetWithTitleAndHeaderRows()
        {
            // The script puts the file name right after the base directory, which a test host gives
            // without a trailing separator.
            string pattern = AppDomain.CurrentDomain.BaseDirectory + "*.xls";
            Func<string[]> files = () => Directory.GetFiles(Path.GetDirectoryName(pattern), Path.GetFileName(pattern));
            // Files present beforehand are recorded so the run's new sheet can be found afterwards
            // and deleted.
            var before = new HashSet<string>(files());
            using (var form = new MainForm())
            using (var timer = new Timer { Interval = 1000 })
            {
                form.Show();
                form.keywordBox.Text = "alpha,beta";
                // A Windows Forms timer ticks through the message loop, so the stop click can only
                // happen if the run keeps pumping messages while PerformClick is still running.
                timer.Tick += delegate { timer.Stop(); form.stopButton.PerformClick(); };
                timer.Start();
                var watch = Stopwatch.StartNew();
                form.runButton.PerformClick();

                // The run must last until about the one-second stop and end within a few seconds
                // of it; the log must show that the first keyword was searched and the second
                // never was.
                Assert.InRange(watch.Elapsed.TotalSeconds, 0.9, 5);
                var log = form.logList.Items.Cast<string>().ToList();
                Assert.Contains(log, line => line.Contains("www.lxx365.com -- alpha"));
                Assert.DoesNotContain(log, line => line.Contains("beta"));
            }

            string file = files().Single(path => !before.Contains(path));
            try
            {
                XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
                var rows = XDocument.Load(file).Descendants(ss + "Row")
                    .Select(row => string.Join("|", row.Descendants(ss + "Data").Select(data => data.Value)));
                Assert.Equal(new[] { "标题", "链接|时间|原始链接" }, rows);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CsvFileWritesRowsAndReadsThemBack()
        {
            string path = Path.GetTempFileName();
            try
            {
                using (var csv = new CSVFile(path))
                {
                    csv.Write("a", "标题");
                    csv.Write("b", "c", "d");
                }
                byte[] written = File.ReadAllBytes(path);
                // 0xEF is the first byte of the UTF-8 byte order mark.
                Assert.Equal(0xEF, written[0]);
                using (var csv = new CSVFile(path))
                {
                    Assert.Equal(new[] { "a", "标题" }, csv.Read());
                    Assert.Equal(new[] { "b", "c", "d" }, csv.Read());
                    Assert.Null(csv.Read());
                }
                Assert.Equal(written, File.ReadAllBytes(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
