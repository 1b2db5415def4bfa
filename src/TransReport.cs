/*
 * Builds a fixed-width text report and mirrors it into four files under a path prefix and into two
 * in-memory strings. WriteNewReport starts a report from a TransReport: it overwrites the
 * per-report files DUMP.txt and DUMPo.txt and appends to the cumulative DUMPALL.txt and
 * DUMPALLo.txt. WriteReport then appends formatted rows to the same four files. The "o" files and
 * DumpDataRev hold the text after it has passed through Helper.IsContainDigitsHebReversConverter.
 * LEN_ROW sets the width for all formatting; it comes from the report and may grow while rows are
 * converted.
 */
using System;

using TransModel;
using PRUtility;

namespace TransDAL
{
    /// <summary>
    /// Currency filter choices.
    /// </summary>
    public enum CurrencyOpt
    {
        All,    //Both Shekel + foreign.
        Shekel, //Just Shekel.
        Foreign //Just foreign.
    }
    public class TransReportFile
    {
        //Report file info.
        public string FileName { get { return "DUMP.txt"; } }

        //Internals.
        int LEN_ROW = 24;
        /// <summary>
        /// The prefix is joined directly to each file name, so it must end with its own directory
        /// separator.
        /// </summary>
        string m_FilePath = "";
        string m_RetailerNum_s = "";
        /// <summary>
        /// Set when the instance is created, so the header's date and time show that moment, not
        /// the time of writing.
        /// </summary>
        DateTime m_startBatchDT = DateTime.Now;
        string m_DumpData = "";
        string m_DumpDataRev = "";
        /// <summary>
        /// Becomes true only after WriteNewReport succeeds. While it is false, every WriteReport
        /// call puts a header before its rows.
        /// </summary>
        bool bWriteNewReport;

        public TransReportFile()
        {
        }

        public TransReportFile(string filePath, string RetailerNum_s = "")
        {
            m_FilePath = filePath;
            m_RetailerNum_s = RetailerNum_s;
        }
        public string DumpData { get { return m_DumpData; } }
        public string DumpDataRev { get { return m_DumpDataRev; } }
        public bool WriteNewReport(TransReport transReportData, out string err, bool bDuplicateRun, string sManufIdFromTran = "")
        {
            // A null report leaves the buffers and LEN_ROW as they were.
            if (transReportData == null)
            {
                err = "Transactions report is NULL";
                return false;
            }
            else
                LEN_ROW = transReportData.LEN_ROW;
            m_DumpData = "";
            m_DumpDataRev = "";
            // The version rows are built after LEN_ROW is taken from the report, so they use the
            // report's width.
            string sVersion = FixReportRow("", AddVersionAshEMV(false, sManufIdFromTran)) + Environment.NewLine;
            string sVersionRev = FixReportRow("", AddVersionAshEMV(true, sManufIdFromTran)) + Environment.NewLine;
            err = "";
            // FileName returns the same string literal each time, and literals are interned, so
            // every instance locks the same object.
            lock (FileName)
            {
                try
                {
                    // The buffers are updated before any file write, so they hold the new report
                    // even if a write below fails.
                    m_DumpData = transReportData.data + sVersion;
                    m_DumpDataRev = transReportData.originalData + sVersionRev;

                    // A duplicate run keeps the existing DUMP.txt but still appends to
                    // DUMPALL.txt. Each step stops at the first failed write, with err set by
                    // FileWrite, and later files are not touched.
                    if (!bDuplicateRun && !Utils.Utils.FileWrite(m_FilePath + FileName, false, transReportData.data + sVersion, ref err))
                        return false;
                    if (!Utils.Utils.FileWrite(m_FilePath + "DUMPALL.txt", true, transReportData.data + sVersion, ref err))
                        return false;
                    if (!bDuplicateRun && !Utils.Utils.FileWrite(m_FilePath + "DUMPo.txt", false, transReportData.originalData + sVersionRev, ref err))
                        return false;
                    if (!Utils.Utils.FileWrite(m_FilePath + "DUMPALLo.txt", true, transReportData.originalData + sVersionRev, ref err))
                        return false;
                }
                catch (Exception ex)
                {
                    err = ex.Message;
                    return false;
                }
            }
            bWriteNewReport = true;
            return true;
        }

        /// <summary>
        /// Adds one block to the current report: the text in fixed-width rows, then a dash
        /// separator row. Every write here appends.
        /// </summary>
        public bool WriteReport(string txtData, out string err, bool bDuplicateRun = false)
        {
            err = "";
            lock (FileName)
            {
                // For example, with LEN_ROW 24, "Total" becomes 19 spaces plus "Total", a newline,
                // 24 dashes and a newline.
                string rowData = FixReportRow("", txtData) + Environment.NewLine +
                          "".PadLeft(LEN_ROW, '-') + Environment.NewLine;

                if (!bWriteNewReport)
                    rowData = BuildReportHeader() + rowData;

                try
                {
                    m_DumpData += rowData;

                    // The converted copy is made from the finished block, header included, so the
                    // plain and converted files get matching content.
                    string rowDataRev = ReverseHebString(rowData);
                    m_DumpDataRev += rowDataRev;

                    if (!bDuplicateRun && !Utils.Utils.FileWrite(m_FilePath + FileName, true, rowData, ref err))
                        return false;
                    if (!Utils.Utils.FileWrite(m_FilePath + "DUMPALL.txt", true, rowData, ref err))
                        return false;
                    if (!bDuplicateRun && !Utils.Utils.FileWrite(m_FilePath + "DUMPo.txt", true, rowDataRev, ref err))
                        return false;
                    if (!Utils.Utils.FileWrite(m_FilePath + "DUMPALLo.txt", true, rowDataRev, ref err))
                        return false;
     
                }
                catch (Exception ex)
                {
                    err = ex.Message;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads DUMP.txt line by line and joins the lines with newlines, so the result always ends
        /// in a newline. An empty file yields just one newline, and a missing file throws from the
        /// StreamReader constructor.
        /// </summary>
        public string ReadLastReport()
        {
            string result = "";
            System.IO.StreamReader file = new System.IO.StreamReader(m_FilePath + FileName);

            do
            {
                result += file.ReadLine() + Environment.NewLine;
            }
            while (file.Peek() != -1);
            file.Close();
            return result;
        }
        /// <summary>
        /// Removes only the per-report files; DUMPALL.txt and DUMPALLo.txt are kept. File.Delete
        /// does not throw if a file is already gone.
        /// </summary>
        public bool DeleteDump(out string Err)
        {
            Err = "";
            try
            {
                System.IO.File.Delete(m_FilePath + FileName);
                System.IO.File.Delete(m_FilePath + "DUMPo.txt");
                return true;
            }
            catch(Exception e)
            {
                Err = "Delete file failed with Error : " + e.Message;
                return false;
            }

        }

        /// <summary>
        /// Right-aligns the optional label and each line of text to LEN_ROW, cutting longer lines
        /// to their leftmost LEN_ROW characters. Lines are split on CR or LF and blank lines are
        /// dropped, so empty text with no label returns "".
        /// </summary>
        string FixReportRow(string Label, string Text)
        {
            string result = "";

            //Add label if supplied.
            if(Label.Length > 0)
            {
                if(Label.Length > LEN_ROW)
                    Label = Label.Substring(0, LEN_ROW);
                result = Label.PadLeft(LEN_ROW, ' ') + Environment.NewLine;
            }

            //Fix lines to max row length.
            string[] rows = Text.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            // i counts rows so a newline goes between rows but not after the last one.
            int i = 1;   
            foreach(string line in rows)
            {
                if(line.Length > LEN_ROW)
                    result += line.Substring(0, LEN_ROW);
                else
                    result += line.PadLeft(LEN_ROW, ' ');
                if (i < rows.Length)
                    result += Environment.NewLine;
                i += 1;
            }
                
            return result;
        }

        //Build report header.
        string BuildReportHeader()
        {
            // These four labels are replaced by their formatted rows below.
            string err = "";
            string CompanyName = "";
            string StoreName = "שם מסוף";
            string StoreNumber = "מספר מסוף";
            string Date = "תאריך";
            string Time = "שעה";

            // If the lookup returns null, the terminal-name row holds only padding. The lookup's
            // err is not used.
            Model.ParammClalimInfo parammClalimInfo = (new BLL.ParammClalim()).GetParammClalim(ref err, m_FilePath); 

            if (parammClalimInfo != null)
                CompanyName = parammClalimInfo.terminal_name;

            StoreName = FixReportRow(StoreName, CompanyName);
            StoreNumber = FixReportRow(StoreNumber, m_RetailerNum_s);
            Date = FixReportRow(Date, m_startBatchDT.ToShortDateString());
            Time = FixReportRow(Time, m_startBatchDT.ToShortTimeString());

            string Version = FixReportRow("", AddVersionAshEMV());
            return StoreName + Environment.NewLine +
                StoreNumber + Environment.NewLine +
                Date + Environment.NewLine +
                Time  + Environment.NewLine + Version + Environment.NewLine;

        }

        /// <summary>
        /// Example: ManufUse 123 and sManufIdFromTran "7" give "(7)" followed by the label and
        /// "000123".
        /// </summary>
        public string AddVersionAshEMV(bool revHebrew = false, string sManufIdFromTran = "")
        {
            Model.SoftwareTypeInfo SoftwareTypeInfo = new Model.SoftwareTypeInfo(false);
            string result = "גירסה - " + SoftwareTypeInfo.ManufUse.ToString().PadLeft(6, '0');
            if (!string.IsNullOrEmpty(sManufIdFromTran))
                result = "(" + sManufIdFromTran+ ")" + result;
            if (revHebrew)
                return Helper.IsContainDigitsHebReversConverter(result);                                                                          
            else
                return result;
        }

        private string ReverseHebString(string s)
        {
            // Splitting on the full newline means a block that ends with a newline leaves an empty
            // last piece.
            string[] rows = s.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            string result = "";
            foreach (string row in rows)
            {
                // A wider row widens LEN_ROW for all later formatting on this instance.
                if (row.Length > LEN_ROW)
                    LEN_ROW = row.Length;
                // Empty pieces are skipped, so blank lines are not copied into the converted text.
                if (row.Length > 0)
                    result += Helper.IsContainDigitsHebReversConverter(row) + Environment.NewLine;
            }
            return result;
        }
    }
}
