/*
 * Exercises a report writer that keeps running dump files (DUMP.txt, DUMPo.txt) beside cumulative
 * ones (DUMPALL.txt, DUMPALLo.txt) in each test's temporary folder. The "o" files hold each line
 * with its characters in reverse order. The tests cover new reports, header rows, deletion, a null
 * report and the terminal name read from ParammClalim.xml.
 */
using System;
using System.IO;
using System.Linq;
using TransModel;
using Xunit;

namespace TransDAL.Tests
{
    public class TransReportFileTests : TempFolderTest
    {
        static readonly string NL = Environment.NewLine;
        /// <summary>
        /// Footer that follows every report: the version line right-aligned to 24 characters.
        /// VersionRev is the same text reversed character by character, as the "o" files store it.
        /// </summary>
        static readonly string Version = "גירסה - 010000".PadLeft(24) + NL;
        static readonly string VersionRev = "010000 - הסריג".PadLeft(24) + NL;

        string Read(string name)
        {
            return File.ReadAllText(Path.Combine(Dir, name));
        }

        [Fact]
        public void NewReportWritesTheRunningAndCumulativeFiles()
        {
            // The folder is passed with a trailing backslash, and the file names are appended to
            // it.
            TransReportFile report = new TransReportFile(Dir + "\\", "0123456");
            string err;
            Assert.True(report.WriteNewReport(new TransReport() { data = "first" + NL, originalData = "tsrif" + NL }, out err, false));
            // Passing true keeps DUMP.txt at the first report, as the asserts below show, while
            // both reports are still appended to DUMPALL.txt.
            Assert.True(report.WriteNewReport(new TransReport() { data = "again" + NL, originalData = "niaga" + NL }, out err, true));

            Assert.Equal("first" + NL + Version, Read("DUMP.txt"));
            Assert.Equal("tsrif" + NL + VersionRev, Read("DUMPo.txt"));
            Assert.Equal("first" + NL + Version + "again" + NL + Version, Read("DUMPALL.txt"));
            Assert.Equal("tsrif" + NL + VersionRev + "niaga" + NL + VersionRev, Read("DUMPALLo.txt"));
            Assert.Equal(Read("DUMP.txt"), report.ReadLastReport());

            // Deleting the dump removes only the running pair; the cumulative pair must survive.
            Assert.True(report.DeleteDump(out err));
            Assert.False(File.Exists(Path.Combine(Dir, "DUMP.txt")) || File.Exists(Path.Combine(Dir, "DUMPo.txt")));
            Assert.True(File.Exists(Path.Combine(Dir, "DUMPALL.txt")) && File.Exists(Path.Combine(Dir, "DUMPALLo.txt")));

            Assert.False(report.WriteNewReport(null, out err, false));
            Assert.Equal("Transactions report is NULL", err);
        }

        [Fact]
        public void RowsBeforeANewReportGetTheHeader()
        {
            File.WriteAllText(Path.Combine(Dir, "ParammClalim.xml"), "<ParammClalim><terminal_name>חנות</terminal_name></ParammClalim>");
            TransReportFile report = new TransReportFile(Dir + "\\", "0123456");
            string err;
            // No new report has been written yet, so this row is preceded by the header block.
            Assert.True(report.WriteReport("סכום 12/14/2026", out err));

            string[] lines = Read("DUMP.txt").Split(new[] { NL }, StringSplitOptions.None);
            // Header layout: label/value pairs for the terminal name, the terminal number, the
            // date and the time, then the version, the row, a 24-dash separator and an empty piece
            // after the final newline.
            Assert.Equal(new[] { "שם מסוף", "חנות", "מספר מסוף", "0123456", "תאריך", "שעה", "גירסה - 010000", "סכום 12/14/2026", "" },
                new[] { lines[0], lines[1], lines[2], lines[3], lines[4], lines[6], lines[8], lines[9], lines[11] }.Select(l => l.Trim()));
            // The date and time values change on each run, so they are parsed together and checked
            // against the last two minutes.
            Assert.InRange(DateTime.Parse(lines[5].Trim() + " " + lines[7].Trim()), DateTime.Now.AddMinutes(-2), DateTime.Now);
            Assert.Equal("".PadLeft(24, '-'), lines[10]);
            Assert.Equal(Read("DUMP.txt"), Read("DUMPALL.txt"));

            string[] rev = Read("DUMPo.txt").Split(new[] { NL }, StringSplitOptions.None);
            // In the reversed file, lines are padded on the right to 24 characters instead of on
            // the left.
            Assert.Equal("ףוסמ םש".PadRight(24), rev[0]);
            Assert.Equal("12/14/2026 םוכס".PadRight(24), rev[9]);
            Assert.Equal(Read("DUMPo.txt"), Read("DUMPALLo.txt"));

            // once a new report is written, rows come without the header
            Assert.True(report.WriteNewReport(new TransReport(), out err, false));
            Assert.True(report.WriteReport("row", out err));
            Assert.Equal(Version + "row".PadLeft(24) + NL + "".PadLeft(24, '-') + NL, Read("DUMP.txt"));

            // a broken ParammClalim.xml leaves the name out
            File.WriteAllText(Path.Combine(Dir, "ParammClalim.xml"), "<ParammClalim>");
            Assert.True(report.DeleteDump(out err));
            // A fresh instance is used so that the header is written again.
            Assert.True(new TransReportFile(Dir + "\\", "0123456").WriteReport("row", out err));
            Assert.Equal("", Read("DUMP.txt").Split(new[] { NL }, StringSplitOptions.None)[1]);
        }
    }
}
