/*
 * Drives the session totals end to end. TRAN files of seven-field records are totalled, and
 * sessions are saved to STATIS.xml with the newest kept and the last in Total.xml. Filtered lists
 * are built, and a history is rebuilt from backup TRAN files. Locked files check that failures
 * give false, an empty list or an error text rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TransModel;
using Xunit;

namespace TransDAL.Tests
{
    public class StatisXmlTests : TempFolderTest
    {
        const string Retailer = "0123456";
        /// <summary>
        /// This name sorts after the other TRAN file names in ordinal order, so it is the newest
        /// file and the one the totals read.
        /// </summary>
        const string Current = "TRAN2612141030000000.txt";

        void WriteTran(string name, params string[] records)
        {
            File.WriteAllLines(Path.Combine(Dir, name), records);
        }

        // mti ; processing code ; amount ; currency ; solek
        static string Tran(string mti, string tranType, string amount, string currency, int solek, string retailer = Retailer)
        {
            // Joins the seven fields the TRAN reader expects, with the retailer first and a fixed
            // uid last.
            return string.Join(";", retailer, mti, tranType, amount, currency, solek, "261214103000001");
        }

        static string Totals(IEnumerable<StatisInfo> list)
        {
            // Each entry prints as session:debit count/debit sum/credit count/credit sum, the sums
            // with two decimals.
            return string.Join(" ", list.Select(s => s.SessionNumber + ":" + s.DebitNumRecs + "/" + s.DebitSums.ToString("0.00") + "/" + s.CreditNumRecs + "/" + s.CreditSums.ToString("0.00")));
        }

        static readonly string[] AllTotals = { "All-Debit-Num-Recs", "All-Debit-Sums", "All-Credit-Num-Recs", "All-Credit-Sums" };

        // the numbers of the elements, as numbers, whatever the scale written
        static string Values(IEnumerable<XElement> elements)
        {
            return string.Join(" ", elements.Select(e => decimal.Parse(e.Value, CultureInfo.InvariantCulture).ToString("0.##", CultureInfo.InvariantCulture)));
        }

        static List<string> Sessions(string file)
        {
            return XDocument.Load(file).Descendants(StatisXml.XML_TITLE_STATIS_SESSION_NUM).Select(e => e.Value).ToList();
        }

        [Fact]
        public void TotalOfTheNewestTranFile()
        {
            // The older file's 999.00 must not reach the totals, since only the newest file is
            // read.
            WriteTran("TRAN2612130900000000.txt", Tran("0200", "000000", "000000099900", "376", 2));
            WriteTran(Current,
                Tran("0200", "000000", "000000010050", "376", 2),
                Tran("0200", "000000", "000000005000", "376", 2),
                Tran("0400", "000000", "000000005000", "376", 2),
                Tran("0200", "200000", "000000001000", "376", 2),
                Tran("0200", "000000", "000000002000", "840", 6));
            string err;
            int status;
            XElement node = XElement.Parse(new StatisXml(Dir).GetTotalFromTranFile(Retailer, out err, out status));

            Assert.Equal("", err);
            Assert.Equal(0, status);
            // The 0400 reversal subtracts, so the debit count is 1+1-1+1 = 2 and the debit sum is
            // 100.50+50.00-50.00+20.00 = 120.50. The 200000 refund gives credit 1/10.00.
            Assert.Equal("2 120.5 1 10", Values(AllTotals.Select(n => node.Element(n))));
            // The expected open date is the date and time written in the newest file's name.
            Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), DateTime.Parse(node.Element("File-Open-Date").Value));
            // Each Currency element's grandparent carries the solek id, which keeps solek 2 in 376
            // apart from solek 6 in 840.
            Assert.Equal(new[] { "2 376 1 100.5 1 10", "6 840 1 20 0 0" }, node.Descendants("Currency").Select(c =>
                c.Parent.Parent.Attribute("id").Value + " " + c.Attribute("Code").Value + " " + Values(c.Elements())));
        }

        [Fact]
        public void TotalOfNoOrAnotherRetailersFile()
        {
            string err;
            int status;
            // With no TRAN file the total is empty and the status is -6. A record of another
            // retailer gives -17 and names that retailer in the error.
            Assert.Equal("", new StatisXml(Dir).GetTotalFromTranFile(Retailer, out err, out status));
            Assert.Equal(-6, status);

            WriteTran(Current, Tran("0200", "000000", "000000001000", "376", 2, "7654321"));
            new StatisXml(Dir).GetTotalFromTranFile(Retailer, out err, out status);
            Assert.Equal(-17, status);
            Assert.Contains("7654321", err);
        }

        [Fact]
        public void HistoryKeepsTheNewestSessions()
        {
            StatisXml statis = new StatisXml(Dir);
            List<string> dropped = null;
            string total;
            // Keeping at most 2 sessions, the third write drops session 1 and returns its backup
            // file name. Total.xml holds only the last session.
            for (int i = 1; i <= 3; i++)
                Assert.True(statis.WriteToStatisInfo(new StatisInfo() { Date = new DateTime(2026, 12, i), SessionNumber = i, BackupFileName = "TRAN" + i }, 2, false, out dropped, out total));
            Assert.Equal(new[] { "TRAN1" }, dropped);
            Assert.Equal(new[] { "2", "3" }, Sessions(Path.Combine(Dir, "STATIS.xml")));
            Assert.Equal(new[] { "3" }, Sessions(Path.Combine(Dir, "Total.xml")));

            // With true, the write appends without trimming, returns no dropped list and leaves
            // Total.xml as it was.
            Assert.True(statis.WriteToStatisInfo(new StatisInfo() { Date = new DateTime(2026, 12, 4), SessionNumber = 4, BackupFileName = "TRAN4" }, 2, true, out dropped, out total));
            Assert.Null(dropped);
            Assert.Equal(new[] { "2", "3", "4" }, Sessions(Path.Combine(Dir, "STATIS.xml")));
            Assert.Equal(new[] { "3" }, Sessions(Path.Combine(Dir, "Total.xml")));

            // a file that another reader keeps open is not saved, and that is told
            using (new FileStream(Path.Combine(Dir, "STATIS.xml"), FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.False(statis.WriteToStatisInfo(new StatisInfo() { Date = new DateTime(2026, 12, 5), SessionNumber = 5 }, 2, false, out dropped, out total));
            Assert.Equal(new[] { "2", "3", "4" }, Sessions(Path.Combine(Dir, "STATIS.xml")));
        }

        [Fact]
        public void ListFilteredByDateSessionCurrencyAndSolek()
        {
            StatisInfo first = new StatisInfo() { Date = new DateTime(2026, 12, 12, 9, 0, 0), SessionNumber = 1 };
            // Amounts are in hundredths. Session 1 has solek 2 debits of 100.00 in 376 and 30.00
            // in 978, so 2/130.00.
            first.SetSolek(2, "376", "000000", "000000010000", "0200");
            first.SetSolek(2, "978", "000000", "000000003000", "0200");
            StatisInfo second = new StatisInfo() { Date = new DateTime(2026, 12, 13, 9, 0, 0), SessionNumber = 2 };
            // Session 2 has a solek 6 debit of 40.00 in 124 and a 5.00 refund in 376.
            second.SetSolek(6, "124", "000000", "000000004000", "0200");
            second.SetSolek(6, "376", "200000", "000000000500", "0200");
            List<string> dropped;
            string total;
            new StatisXml(Dir).WriteToStatisInfo(first, 10, false, out dropped, out total);
            new StatisXml(Dir).WriteToStatisInfo(second, 10, false, out dropped, out total);
            // The current TRAN file adds 7.00 in 376 for solek 2, which lists as a session 0
            // entry.
            WriteTran(Current, Tran("0200", "000000", "000000000700", "376", 2));

            List<string> currencies = null;
            List<int> soleks = null;
            string errTran = "";
            // The arguments are from date, a fixed end date, currency filter, solek filter (-1 for
            // all) and session filter (empty for all). The out lists take currencies, soleks and
            // the TRAN error text.
            Func<string, string, int, string, List<StatisInfo>> list = (from, currency, solek, session) =>
                new StatisXml(Dir).GetStatisByParams(DateTime.Parse(from), new DateTime(2026, 12, 13), currency, out currencies, solek, session, out soleks, Retailer, out errTran);

            List<StatisInfo> all = list("2026-12-12", "0", -1, "");
            // The current file's entry comes first with Date MaxValue, then sessions newest first;
            // every entry is padded to soleks 2 and 6.
            Assert.Equal("0:1/7.00/0/0.00 2:1/40.00/1/5.00 1:2/130.00/0/0.00", Totals(all));
            Assert.Equal(DateTime.MaxValue, all[0].Date);
            Assert.Equal(new[] { 2, 6 }, soleks);
            Assert.Equal(new[] { "124" }, currencies);
            Assert.All(all, st => Assert.Equal(new[] { 2, 6 }, st.repeatSolekSums.Select(s => s.Solek)));

            Assert.Equal("0:1/7.00/0/0.00 2:1/40.00/1/5.00", Totals(list("2026-12-13", "0", -1, "")));
            // Filtering on session 1 leaves out the current file's entry.
            Assert.Equal("1:2/130.00/0/0.00", Totals(list("2026-12-12", "0", -1, "1")));
            // By these expected totals, currency 1 keeps only the 376 amounts and 2 keeps the
            // others, while 978 keeps just that code.
            Assert.Equal("0:1/7.00/0/0.00 2:0/0.00/1/5.00 1:1/100.00/0/0.00", Totals(list("2026-12-12", "1", -1, "")));
            Assert.Equal("0:0/0.00/0/0.00 2:1/40.00/0/0.00 1:1/30.00/0/0.00", Totals(list("2026-12-12", "2", -1, "")));
            Assert.Equal("0:0/0.00/0/0.00 2:0/0.00/0/0.00 1:1/30.00/0/0.00", Totals(list("2026-12-12", "978", -1, "")));
            // Solek 6 leaves sessions 0 and 1 with zero totals and narrows the solek list to 6.
            Assert.Equal("0:0/0.00/0/0.00 2:1/40.00/1/5.00 1:0/0.00/0/0.00", Totals(list("2026-12-12", "0", 6, "")));
            Assert.Equal(new[] { 6 }, soleks);

            // a history that a writer keeps locked gives no list, and an error
            using (new FileStream(Path.Combine(Dir, "STATIS.xml"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // With the history locked, the list is empty and pruning with 0 drops nothing.
                Assert.Empty(list("2026-12-12", "0", -1, ""));
                new StatisXml(Dir).DeleteOldStatis(0, out dropped);
                Assert.Empty(dropped);
            }
            Assert.Contains("STATIS.xml", errTran);
        }

        [Fact]
        public void HistoryFromBackupTranFiles()
        {
            WriteTran("TRAN2612120900000000.txt", Tran("0200", "000000", "000000001000", "376", 2));
            WriteTran("TRAN2612130900000000.txt", Tran("0200", "200000", "000000000200", "840", 6), Tran("0200", "000000", "000000000300", "840", 6));
            List<string> called = new List<string>();
            string err;
            // Each backup file name is passed to the callback as that file is read.
            Assert.True(new StatisXml(Dir).CreateStatisFromTransFile(new List<string>() { "TRAN2612120900000000.txt", "TRAN2612130900000000.txt" }, Retailer, out err, called.Add));

            Assert.Equal("", err);
            Assert.Equal(new[] { "TRAN2612120900000000.txt", "TRAN2612130900000000.txt" }, called);
            XDocument doc = XDocument.Load(Path.Combine(Dir, "STATIS.xml"));
            // Each file gets one entry, dated from its name. The second file nets debit 1/3.00 and
            // credit 1/2.00 from the 840 refund.
            Assert.Equal(new[] { "TRAN2612120900000000.txt 2026-12-12 1 10 0 0", "TRAN2612130900000000.txt 2026-12-13 1 3 1 2" },
                doc.Descendants("staticObj").Select(st => st.Element("Backup-File-Name").Value + " " + DateTime.Parse(st.Element("Date").Value).ToString("yyyy-MM-dd") + " " +
                    Values(AllTotals.Select(n => st.Element(n)))));
        }

        [Fact]
        public void HistoryFromBackupFilesWithErrors()
        {
            WriteTran("TRAN2612120900000000.txt", Tran("0200", "000000", "000000001000", "376", 2));
            WriteTran("TRAN2612121000000000.txt", "not a record");
            WriteTran("TRAN2612121100000000.txt", Tran("0200", "000000", "000000001000", "376", 2, "7654321"));
            List<string> called = new List<string>();
            string err;
            // The bad record, the other retailer's record and the repeated name still end in true,
            // with the general error text in err.
            Assert.True(new StatisXml(Dir).CreateStatisFromTransFile(new List<string>() { "TRAN2612121000000000.txt", "TRAN2612120900000000.txt", "TRAN2612121100000000.txt", "TRAN2612120900000000.txt" }, Retailer, out err, called.Add));

            Assert.Equal("ארעו שגיאות במהלך קריאת קבצי tran", err);
            // The repeated name reaches the callback once, in order of first appearance.
            Assert.Equal(new[] { "TRAN2612121000000000.txt", "TRAN2612120900000000.txt", "TRAN2612121100000000.txt" }, called);
            // One entry is saved, with session number 0.
            Assert.Equal(new[] { "0" }, Sessions(Path.Combine(Dir, "STATIS.xml")));

            // an entry that can't be saved is an error too
            using (new FileStream(Path.Combine(Dir, "STATIS.xml"), FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.True(new StatisXml(Dir).CreateStatisFromTransFile(new List<string>() { "TRAN2612120900000000.txt" }, Retailer, out err));
            // The save blocked by the read-only open sets the same error text, though the call
            // still returns true.
            Assert.Equal("ארעו שגיאות במהלך קריאת קבצי tran", err);
        }
    }
}
