/*
 * Keeps a history of per-session transaction totals in an XML file in the working directory, and
 * builds new entries by reading transaction files. A transaction file is read record by record
 * through the EmvTran reader into a StatisInfo. CreateNode turns that StatisInfo into an XML entry
 * with per-solek and per-currency sums. WriteToStatisInfo appends such an entry to STATIS.xml
 * under an exclusive file lock, trims the oldest entries and writes the new entry alone to
 * Total.xml. GetStatisByParams reads the history back, filtered by date, session, solek and
 * currency, with the live transaction file added as the first row. The loaded history is cached in
 * m_StatisDoc, and methods that need a fresh read clear that cache first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using EmvTran;
using System.Threading;
using System.Configuration;
using PRUtility;
using System.Globalization;
using Utils;
using TransModel;

namespace TransDAL
{
    public class StatisXml
    {
        #region workings Members
        /// <summary>
        /// Root element of both STATIS.xml and Total.xml; it holds one staticObj element per saved
        /// entry, in the order they were appended.
        /// </summary>
        public static readonly string XML_TITLE_STATIS_LIST = "Statis-history";

        public static readonly string XML_TITLE_STATIS_OBJ = "staticObj";
        //<Date>...</Date> are under statisObj
        public static readonly string XML_TITLE_STATIS_DATE = "Date";
        public static readonly string XML_TITLE_STATIS_SESSION_NUM = "Session-Number";
        public static readonly string XML_TITLE_STATIS_FILE_NUM = "File-Number";
        public static readonly string XML_TITLE_STATIS_FILE_OPEN_DT = "File-Open-Date";
        public static readonly string XML_TITLE_STATIS_BACKUP_FILE_NAME = "Backup-File-Name";
        public static readonly string XML_TITLE_STATIS_ALL_DEBIT_NUM = "All-Debit-Num-Recs";
        public static readonly string XML_TITLE_STATIS_ALL_DEBIT_SUMS = "All-Debit-Sums";
        public static readonly string XML_TITLE_STATIS_ALL_CREDIT_NUM = "All-Credit-Num-Recs";
        public static readonly string XML_TITLE_STATIS_ALL_CREDIT_SUMS = "All-Credit-Sums";

        /// <summary>
        /// Each entry's Solek-List holds one Solek element per solek, keyed by its id attribute,
        /// and each Solek holds its own Currency-Sums-List.
        /// </summary>
        public static readonly string XML_TITLE_SOLEK_LIST = "Solek-List";
        public static readonly string XML_TITLE_SOLEK_OBJ = "Solek";
        public static readonly string XML_TITLE_SOLEK_OBJ_ID = "id";
        







        /// <summary>
        /// Each Currency element is keyed by its Code attribute and holds the four debit and credit
        /// counts and sums for that solek in that currency.
        /// </summary>
        public static readonly string XML_TITLE_CURRENCY_LIST = "Currency-Sums-List";
        public static readonly string XML_TITLE_CURRENCY_OBJ = "Currency";
        public static readonly string XML_TITLE_CURRENCY_OBJ_CODE = "Code";

        public static readonly string XML_TITLE_CURRENCY_DEBIT_NUM = "Debit-Num-Recs";
        public static readonly string XML_TITLE_CURRENCY_DEBIT_SUMS = "Debit-Sums";
        public static readonly string XML_TITLE_CURRENCY_CREDIT_NUM = "Credit-Num-Recs";
        public static readonly string XML_TITLE_CURRENCY_CREDIT_SUMS = "Credit-Sums";



        /// <summary>
        /// Both file names are joined to the working directory, so with an empty working directory
        /// they resolve against the process's current directory.
        /// </summary>
        public static readonly string STATIS_FILE = "STATIS.xml";
        public static readonly string TOTAL_FILE = "Total.xml";
        #endregion
        /// <summary>
        /// Full paths built once in the constructor from the working directory and the two file
        /// names above.
        /// </summary>
        private string FILE_PATH;
        private string FILE_PATH_TOTAL;
        private string WorkingDirectory;

        /// <summary>
        /// Name of the transaction file to read; when empty, clsTran is left to use its own file
        /// name. CreateStatisFromTransFile overwrites it for each file it processes.
        /// </summary>
        private string TranFile;
        /// <summary>
        /// Cached history document, filled on first use by GetStatisDoc and reused until a method
        /// sets it back to null to force a reread.
        /// </summary>
        private XDocument m_StatisDoc;

        /// <summary>
        /// Static, so every constructor call overwrites the codes for all instances; they are
        /// compared as strings against the Code attributes.
        /// </summary>
        public static string ShekelCode;
        public static string DollarCode;
        public static string EuroCode;

        /// <summary>
        /// Set by AddNodeFromTrans when the reader returns a code from -22 to -17;
        /// CreateStatisFromTransFile stops processing further files when it is set.
        /// </summary>
        public bool m_isGenralError;

        /// <summary>
        /// Empty means nothing is logged; every logging call checks this first.
        /// </summary>
        public string m_logFile = "";

        #region ctor
        /// <summary>
        /// The working directory comes from the WD argument, else from the WorkingDirectory app
        /// setting, else stays empty.
        /// </summary>
        public StatisXml(string WD = "", string tranFile = "")
        {
            if (string.IsNullOrEmpty(WD))
            {
                string sWorkingDir;
                try
                {
                    sWorkingDir = ConfigurationManager.AppSettings["WorkingDirectory"];
                    if (string.IsNullOrEmpty(sWorkingDir))
                        sWorkingDir = "";
                }
                catch
                {
                    sWorkingDir = "";
                }

                WD = sWorkingDir;
            }
            // Appends a trailing backslash so the file names can be joined by plain concatenation;
            // for example, "C:\\work" becomes "C:\\work\\".
            if (WD != "")
            {
                if (WD.Substring(WD.Length - 1, 1) != "\\")
                    WD += "\\";
            }
            WorkingDirectory = WD;
            TranFile = tranFile;
            
            FILE_PATH = WD + STATIS_FILE;
            FILE_PATH_TOTAL = WD + TOTAL_FILE;

            // The fallback codes apply when a key is missing or reading the configuration fails.
            try
            {
                ShekelCode = ConfigurationManager.AppSettings["ShekelCode"] ?? "376";
            }
            catch
            {
                ShekelCode = "376";
            }
          
            try
            {
                DollarCode = ConfigurationManager.AppSettings["DollarCode"] ?? "840";
            }
            catch
            {
                DollarCode = "840";
            }
            try
            {
                EuroCode = ConfigurationManager.AppSettings["EuroCode"] ?? "978";
            }
            catch
            {
                EuroCode = "978";
            }
        }

        public void SetLogFile(string logFile)
        {
            this.m_logFile = logFile;
        }
        #endregion

        public StatisInfo GetStatisInfo(out string Err)
        {
            Err = "";
            if (string.IsNullOrEmpty(FILE_PATH))
                return null;

            return null;
        }

        /// <summary>
        /// Removes entries from the front of the cached document, which holds the oldest appended
        /// entries, until at most MaxStatis remain. It returns their backup file names, skipping
        /// empty ones. The document is only changed in memory; the caller saves it.
        /// </summary>
        public void DeleteOldStatis(int MaxStatis, out List<string> transFiles)
        {
            transFiles = new List<string>();
            if (GetStatisDoc() == null)
                return;

            var Statis_obj = m_StatisDoc.Element(XML_TITLE_STATIS_LIST).Descendants(XML_TITLE_STATIS_OBJ);
            // The query is lazy, so Count and First run again on the current document after each
            // Remove. With 12 entries and MaxStatis 10, the loop runs twice.
            while (Statis_obj.Count() > MaxStatis)
            {
                var statis = Statis_obj.First();
                string fileName = statis.Element(XML_TITLE_STATIS_BACKUP_FILE_NAME).Value;
                statis.Remove();

                if (!string.IsNullOrEmpty(fileName))
                    transFiles.Add(fileName);
            }

            
        }

        /// <summary>
        /// Builds one staticObj element from a StatisInfo, nesting a Solek element for each
        /// repeatSolekSums item and a Currency element for each of its repeatByCurrencySums items.
        /// </summary>
        private XElement CreateNode(StatisInfo ST)
        {
            XElement stDt = null;
            // DateTime.MinValue is written as an empty Date element rather than as a date value.
            if (ST.Date == DateTime.MinValue)
                stDt = new XElement(XML_TITLE_STATIS_DATE);
            else
                stDt = new XElement(XML_TITLE_STATIS_DATE, ST.Date);

            XElement xNode = new XElement(XML_TITLE_STATIS_OBJ, stDt,
                new XElement(XML_TITLE_STATIS_SESSION_NUM, ST.SessionNumber),
                 new XElement(XML_TITLE_STATIS_FILE_NUM, ST.FileNumber),
                 new XElement(XML_TITLE_STATIS_FILE_OPEN_DT, ST.FileOpenDate),
                 new XElement(XML_TITLE_STATIS_BACKUP_FILE_NAME, ST.BackupFileName),
            //allSums
                 new XElement(XML_TITLE_STATIS_ALL_DEBIT_NUM, ST.DebitNumRecs),
                 new XElement(XML_TITLE_STATIS_ALL_DEBIT_SUMS, ST.DebitSums),
                 new XElement(XML_TITLE_STATIS_ALL_CREDIT_NUM, ST.CreditNumRecs),
                 new XElement(XML_TITLE_STATIS_ALL_CREDIT_SUMS, ST.CreditSums),
            //SolekList
            new XElement(XML_TITLE_SOLEK_LIST,
            ST.repeatSolekSums.Select(solek =>
            new XElement(XML_TITLE_SOLEK_OBJ, new XAttribute(XML_TITLE_SOLEK_OBJ_ID, solek.Solek), new XElement(XML_TITLE_CURRENCY_LIST,
            solek.repeatByCurrencySums.Select(currencySums => new XElement(XML_TITLE_CURRENCY_OBJ,
                new XAttribute(XML_TITLE_CURRENCY_OBJ_CODE, currencySums.Currency), new XElement(XML_TITLE_CURRENCY_DEBIT_NUM, currencySums.DebitNumRecs),
                new XElement(XML_TITLE_CURRENCY_DEBIT_SUMS, currencySums.DebitSums),
                new XElement(XML_TITLE_CURRENCY_CREDIT_NUM, currencySums.CreditNumRecs),
                new XElement(XML_TITLE_CURRENCY_CREDIT_SUMS, currencySums.CreditSums)))))))
            );
            
            return xNode;
        }

        /// <summary>
        /// Appends ST to STATIS.xml and, unless bDuplicateRun, trims the history to MaxGenStatis
        /// entries and overwrites Total.xml with this entry alone. It returns true once STATIS.xml
        /// is saved. totalXML receives the entry as compact XML, and transFiles the backup names of
        /// the trimmed entries.
        /// </summary>
        public bool WriteToStatisInfo(StatisInfo ST, int MaxGenStatis, bool bDuplicateRun, out List<string> transFiles, out string totalXML)
        {
            // Clearing the cache makes GetStatisDoc load the history from the locked stream
            // instead of reusing a copy read earlier without the lock.
            m_StatisDoc = null;
            transFiles = null;
            totalXML = "";

            XDocument xDoc = null;
            try
            {
                if (string.IsNullOrEmpty(FILE_PATH))
                    return false;
                var node = CreateNode(ST);
                //save object to 'statis.xml' document file
                DateTime dt = DateTime.Now;
                bool saveError = false;
                // Opening with FileShare.None fails while another process holds the file. The open
                // is retried every 10 ms for up to one second. If it never succeeds, the entry
                // is not saved and false is returned.
                do
                {
                    try
                    {
                        if (saveError)
                            Thread.Sleep(10);

                        // The same stream is used for reading and writing, so no other process can
                        // change the file between the load and the save.
                        using (FileStream fs = new FileStream(FILE_PATH, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                        {
                            try
                            {
                                //read statis obj from 'statis.xml'
                                xDoc = GetStatisDoc(fs);
                                // GetStatisDoc caches into m_StatisDoc, so xDoc and the document
                                // trimmed by DeleteOldStatis are the same object.
                                if (xDoc == null)
                                    return false;

                                xDoc.Element(XML_TITLE_STATIS_LIST).Add(node);
                                if (!bDuplicateRun)
                                    DeleteOldStatis(MaxGenStatis, out transFiles);

                                // Truncating before the save stops bytes of a longer old file from
                                // remaining after the new, possibly shorter, content.
                                fs.SetLength(0);
                                xDoc.Save(fs);
                                saveError = false;
                            }
                            catch
                            {
                                // A failure after the file was opened, in loading, adding or
                                // saving, ends the call at once without a retry; only failures to
                                // open the file are retried.
                                return false;
                            }
                        }
                    }
                    catch
                    {
                        // Marks the open as failed so the loop sleeps 10 ms and tries again while
                        // under one second has passed.
                        saveError = true;
                    }
                    if (!saveError)
                        break;
                } while ((DateTime.Now - dt).TotalMilliseconds < 1000);
                if (saveError)
                    return false;

                //--write  only new statis to 'Total.xml' document file
                xDoc = CreateStatisXML();
                // Total.xml is always rebuilt from an empty document, so it holds only the new
                // entry.
                if (xDoc == null)
                    return false;
                // node already has a parent in the history document, so LINQ to XML adds a copy
                // here and the history entry is left in place.
                xDoc.Element(XML_TITLE_STATIS_LIST).Add(node);

                // If Total.xml stays locked for the whole 300 ms, it is not written, and the
                // method still returns true because the save to STATIS.xml succeeded.
                if (!bDuplicateRun)
                {
                    dt = DateTime.Now;
                    saveError = false;
                    do
                    {
                        try
                        {
                            if (saveError)
                                Thread.Sleep(10);

                            using (FileStream fsTotal = new FileStream(FILE_PATH_TOTAL, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                            {
                                fsTotal.SetLength(0);
                                xDoc.Save(fsTotal);
                            }
                        }
                        catch
                        {
                            saveError = true;
                        }
                        if (!saveError)
                            break;
                    } while ((DateTime.Now - dt).TotalMilliseconds < 300);
                }
                // Serialised from the node itself, so it matches the entry saved in STATIS.xml.
                totalXML = node.ToString(SaveOptions.DisableFormatting);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the entry CreateNode would build for st as compact XML, or an empty string if
        /// building it throws.
        /// </summary>
        public string GetStatisObjXML(StatisInfo st)
        {
            string strRet = "";
            try
            {
                strRet = CreateNode(st).ToString(SaveOptions.DisableFormatting);
            }
            catch { }
            return strRet;
        }

        /// <summary>
        /// Builds an empty history with an XML declaration, a comment and the root element; it is
        /// used for a missing or zero-length STATIS.xml and as the base of Total.xml.
        /// </summary>
        private XDocument CreateStatisXML()
        {
            try
            {
                return new XDocument(
                    new XDeclaration("1.0", "utf-8", "yes"),
                    new XComment("Create STATIS XML Documnet file = Ashrait EMV"),
                    new XElement(XML_TITLE_STATIS_LIST)
                );
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the saved entries that match SessionNum, or, when SessionNum is empty, those
        /// whose Date is in the range plus a row built from the live transaction file. Solek and
        /// currency details are filtered by SolekCode and SelectedCurrency. CurrencyList receives
        /// the other currency codes found in the history, and SolekList is filled by
        /// GetStatisFixedList.
        /// </summary>
        public List<StatisInfo> GetStatisByParams(DateTime FromDT, DateTime ToDT, string SelectedCurrency, out List<string> CurrencyList, int SolekCode, string SessionNum, out List<int> SolekList, string sRetalerNum, out string errTran)
        {
            // Forces a reread from disk so entries saved since the last call are included.
            m_StatisDoc = null;
            XDocument xDoc = GetStatisDoc();
            // A history that can't be read, or is locked by a writer, gives an empty list and an
            // error text.
            if (xDoc == null)
            {
                CurrencyList = new List<string>();
                SolekList = new List<int>();
                errTran = "שגיאה בקריאה מקובץ <FN>".Replace("<FN>", FILE_PATH);
                return new List<StatisInfo>();
            }

            // The range keeps FromDT <= Date < ToDT + 1 day, so a ToDT at midnight includes every
            // entry on that day. A non-empty SessionNum replaces the date filter.
            var Statis_obj = xDoc.Descendants(XML_TITLE_STATIS_OBJ).Where(st => !string.IsNullOrEmpty(SessionNum) ? st.Element(XML_TITLE_STATIS_SESSION_NUM).Value == SessionNum : Convert.ToDateTime(st.Element(XML_TITLE_STATIS_DATE).Value) < ToDT.AddDays(1) && Convert.ToDateTime(st.Element(XML_TITLE_STATIS_DATE).Value) >= FromDT);
            XElement newNode = null;
            errTran = "";

            if (string.IsNullOrEmpty(SessionNum))
            {
                int tranStatus = 0;
                StatisInfo statisObj = null;
                // bNodeForList gives the live row Date DateTime.MaxValue, so the descending sort
                // below puts it first. An empty transaction folder (status -6) gives no row.
                newNode = AddNodeFromTrans(sRetalerNum, out statisObj, out errTran, out tranStatus, true);
            }
           
            if (newNode!=null)
                Statis_obj = Statis_obj.Concat(new XElement[] { newNode });

            int currencyType = 0;

            // A SelectedCurrency that is not a number, or is a number above 2, becomes -1, which
            // keeps only Currency elements whose Code equals SelectedCurrency exactly. For
            // example, "978" keeps only Code "978".
            if (!int.TryParse(SelectedCurrency, out currencyType))
                currencyType = -1;
            else if (currencyType > 2)//currency = 0 for all , 1 ils, 2 - Dol, 978 Euro
                currencyType = -1;

            // The query runs here, over both the saved entries and any live row, so a malformed
            // value in any selected entry makes Convert throw out of this method.
            List<StatisInfo> retStatis = Statis_obj.OrderByDescending(st => Convert.ToDateTime(st.Element(XML_TITLE_STATIS_DATE).Value))
                            .Select(st => new StatisInfo()
                            {
                                Date = Convert.ToDateTime(st.Element(XML_TITLE_STATIS_DATE).Value),
                                SessionNumber = Convert.ToInt32(st.Element(XML_TITLE_STATIS_SESSION_NUM).Value),
                                FileOpenDate = Convert.ToDateTime(st.Element(XML_TITLE_STATIS_FILE_OPEN_DT).Value),
                                FileNumber = Convert.ToInt32(st.Element(XML_TITLE_STATIS_FILE_NUM).Value),
                                BackupFileName = st.Element(XML_TITLE_STATIS_BACKUP_FILE_NAME).Value,
                                DebitNumRecs = Convert.ToInt32(st.Element(XML_TITLE_STATIS_ALL_DEBIT_NUM).Value),
                                DebitSums =  Convert.ToDecimal(st.Element(XML_TITLE_STATIS_ALL_DEBIT_SUMS).Value),
                                CreditNumRecs = Convert.ToInt32(st.Element(XML_TITLE_STATIS_ALL_CREDIT_NUM).Value),
                                CreditSums = Convert.ToDecimal(st.Element(XML_TITLE_STATIS_ALL_CREDIT_SUMS).Value),
                                repeatSolekSums = st.Descendants(XML_TITLE_SOLEK_OBJ).Where(sa => SolekCode < 0 ? true : SolekCode == Convert.ToInt32(sa.Attribute(XML_TITLE_SOLEK_OBJ_ID).Value)).Select(sa => new RepeatSolek()
                                {
                                    Solek = Convert.ToInt32(sa.Attribute(XML_TITLE_SOLEK_OBJ_ID).Value),
                                    //array per solek one objct of all currency types (3)
                                    repeatByCurrencySums = sa.Descendants(XML_TITLE_CURRENCY_OBJ).Where(scu => currencyType != 0 ? (currencyType == 1 ? scu.Attribute(XML_TITLE_CURRENCY_OBJ_CODE).Value == ShekelCode : (currencyType == 2 ? scu.Attribute(XML_TITLE_CURRENCY_OBJ_CODE).Value != ShekelCode : currencyType == -1 && scu.Attribute(XML_TITLE_CURRENCY_OBJ_CODE).Value == SelectedCurrency)) : true)
                                    .Select(scu => new RepeatByCurrency()
                                    {
                                        Currency = scu.Attribute(XML_TITLE_CURRENCY_OBJ_CODE).Value,
                                        DebitNumRecs = Convert.ToInt32(scu.Element(XML_TITLE_CURRENCY_DEBIT_NUM).Value),
                                        DebitSums = Convert.ToDecimal(scu.Element(XML_TITLE_CURRENCY_DEBIT_SUMS).Value),
                                        CreditNumRecs = Convert.ToInt32(scu.Element(XML_TITLE_CURRENCY_CREDIT_NUM).Value),
                                        CreditSums = Convert.ToDecimal(scu.Element(XML_TITLE_CURRENCY_CREDIT_SUMS).Value)
                                    }).ToArray()
                                }).ToArray()
                            }).ToList();


            // Once solek or currency details are filtered out, the stored totals no longer match,
            // so they are rebuilt from what is left. For example, an entry with debits of 100 in
            // the Shekel code and 30 in another code, under currencyType 1, gets DebitSums 100.
            if (currencyType != 0 || SolekCode != -1)//recalc DebitNumRecs, DebitSums, CreditNumRecs, CreditSums
            {
                foreach (var st in retStatis)
                {
                    st.DebitNumRecs = st.repeatSolekSums.Sum(d => d.repeatByCurrencySums.Sum(c => c.DebitNumRecs));
                    st.DebitSums = st.repeatSolekSums.Sum(d => d.repeatByCurrencySums.Sum(c => c.DebitSums));
                    st.CreditNumRecs = st.repeatSolekSums.Sum(d => d.repeatByCurrencySums.Sum(c => c.CreditNumRecs));
                    st.CreditSums = st.repeatSolekSums.Sum(d => d.repeatByCurrencySums.Sum(c => c.CreditSums));
                }
            }

            // Collected from the whole history, not only the matching entries, and leaves out the
            // three configured codes; the live row is not part of xDoc, so its codes are not
            // included.
            CurrencyList = xDoc.Descendants(XML_TITLE_CURRENCY_OBJ).Select(cu => (string)cu.Attribute(XML_TITLE_CURRENCY_OBJ_CODE)).Distinct().Where(t => t.Trim() != ShekelCode && t.Trim() != DollarCode && t.Trim() != EuroCode).ToList();
            
            SolekList = null;
            retStatis = StatisInfo.GetStatisFixedList(retStatis, ref SolekList);
            return retStatis;
        }

        /// <summary>
        /// Reads the current transaction file and totals its records into statisObj, returning that
        /// as a staticObj element. It returns null for an empty folder (status -6) or on an
        /// exception. For any other failed open, it returns an empty entry dated DateTime.MaxValue
        /// with an error text.
        /// </summary>
        private XElement AddNodeFromTrans(string sRetailerNum, out StatisInfo statisObj, out string err, out int tranStatus, bool bNodeForList = false)
        {
            err = "";
            XElement xNode = null;
            statisObj = null;
            EmvTran.clsISO objISO = null;
            EmvTran.clsTran objTran = null;
            tranStatus = 0;
            // Reset on each call, so the flag reflects only this file's read.
            m_isGenralError = false;
            try
            {
                objISO = new EmvTran.clsISO();
                objTran = new EmvTran.clsTran();
                objTran.folderName = WorkingDirectory;
                if (!string.IsNullOrEmpty(TranFile))
                    objTran.fileName = TranFile;
                objTran.retailerNum = sRetailerNum;
                objTran.openR();
                tranStatus = objTran.status;
                //add OBJ NODE for not valid Tran file
                if (objTran.status != 0)
                {
                    if (objTran.status == -6)
                    {//empty tran files folder can't be statis-Completed
                        return null;
                    }

                    statisObj = new StatisInfo();
                    statisObj.Date = DateTime.MaxValue;
                    err = "תקלה בקובץ עסקאות";
                    return CreateNode(statisObj);
                }

                byte[] arrMsg = null;
                string readErr = "";
                int retCode = 0;
                statisObj = new StatisInfo();
                int numRec = 0;
                do
                {
                    // Reads and decodes the next record into objISO; the loop goes on while the
                    // code is 0 and a message came back.
                    retCode = objTran.readAndConvert(ref readErr, ref arrMsg, ref objISO);
                    tranStatus = retCode;
                    try
                    {
                        if (retCode == 0 && arrMsg != null)
                        {
                            numRec++;
                            // Each good record is added to the per-solek and per-currency sums by
                            // solek, currency, transaction type, amount and message type.
                            statisObj.SetSolek(Convert.ToInt32(objISO.messageSpecs_59.solek.value), objISO.currency_49.value, objISO.tranType_03.value, objISO.transAmount_04.value, objISO.mti_00.value);

                            try
                            {
                                // The file open date is taken once, from the first record: the
                                // first 12 characters of the uid, read as yyMMddHHmmss. A parse
                                // failure is only logged, and FileOpenDate stays unset.
                                if (numRec == 1 && statisObj.FileOpenDate == DateTime.MinValue)//only first time
                                {
                                    statisObj.FileOpenDate = DateTime.ParseExact(objISO.messageSpecs_59.uid.value.Substring(0, 12), "yyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None);
                                    statisObj.BackupFileName = TranFile;
                                }
                            }
                            catch (Exception exc)
                            {
                                if (!string.IsNullOrEmpty(this.m_logFile))
                                    Utils.Utils.FileWriteToLog(this.m_logFile, "Set FileOpenDate Excwption : " + exc.Message);
                            }

                        }
                        else if (retCode < 0)
                        {
                            if (!string.IsNullOrEmpty(this.m_logFile))
                                Utils.Utils.FileWriteToLog(this.m_logFile, "Read tran file" + (string.IsNullOrEmpty(TranFile) ? "" : " '" + TranFile + "'") + " Error, return Code : " + retCode.ToString() + " " + objTran.sException);
                            err = !string.IsNullOrEmpty(objTran.sException) ? objTran.sException : "תקלה, קובץ עסקאות לא תקין";
                            // Codes from -22 to -17 set the general-error flag; other negative
                            // codes only set err.
                            if (retCode <= -17 && retCode >= -22)
                                this.m_isGenralError = true;
                        }
                    }
                    catch (Exception SMExc)
                    {
                        // An exception while handling a record is logged and kept in err, but the
                        // loop condition still depends on retCode, so reading continues with the
                        // next record.
                        string sMsg = "Read tran file" + (string.IsNullOrEmpty(TranFile)? "" : " '" + TranFile + "'") + " Exception  : " + SMExc.Message;
                        if (!string.IsNullOrEmpty(this.m_logFile))
                            Utils.Utils.FileWriteToLog(this.m_logFile, sMsg);
                        err = sMsg;
                    }
                }
                while (retCode == 0 && arrMsg != null);
                
                // For the list row, any read error is replaced with one fixed message, and Date is
                // forced to the maximum value.
                if (bNodeForList)
                {
                    statisObj.Date = DateTime.MaxValue;//to put object first
                    if (!string.IsNullOrEmpty(err))
                        err = "תקלה, קובץ עסקאות לא תקין";
                }
                xNode = CreateNode(statisObj);
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(this.m_logFile))
                    Utils.Utils.FileWriteToLog(this.m_logFile, "AddNodeFromTranstran " + (string.IsNullOrEmpty(TranFile) ? "" : " '" + TranFile + "'") + "  Exception  : " + ex.Message);
                err = "תקלה בקובץ עסקאות";
                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns above, so the reader is closed
                // after openR.
                objTran.closeR();
            }
            return xNode;
        }

        /// <summary>
        /// Returns the cached history, loading it if the cache is empty. Without a stream it reads
        /// FILE_PATH, or builds an empty document if the file is missing. With a stream, a
        /// zero-length file gives an empty document, which covers a file just created by
        /// FileMode.OpenOrCreate. Any load failure returns null and leaves the cache empty.
        /// </summary>
        private XDocument GetStatisDoc(FileStream fs = null)
        {
            if (m_StatisDoc == null)
            {
                try
                {
                    if (fs == null)
                    {
                        if (!File.Exists(FILE_PATH))
                        {
                            m_StatisDoc = CreateStatisXML();
                        }
                        else
                            m_StatisDoc = XDocument.Load(FILE_PATH);
                    }
                    else
                    {
                        if (new FileInfo(FILE_PATH).Length == 0)
                            m_StatisDoc = CreateStatisXML();
                        else
                            m_StatisDoc = XDocument.Load(fs);
                    }
                }
                catch
                {
                    return null;
                }
            }
            return m_StatisDoc;
        }

        /// <summary>
        /// Returns the entry built from the current transaction file as compact XML, or an empty
        /// string when AddNodeFromTrans gives no node. Date keeps its StatisInfo value, since
        /// bNodeForList is false.
        /// </summary>
        public string GetTotalFromTranFile(string sRetailerNum, out string err, out int retTranStatus)
        {
            string strRet = "";
            GetStatisDoc();
            StatisInfo statisObj = null;
            retTranStatus = 0;
            var newNode = AddNodeFromTrans(sRetailerNum, out statisObj, out err, out retTranStatus, false);
            if (newNode != null)
                strRet = newNode.ToString(SaveOptions.DisableFormatting);
            return strRet;
        }

        /// <summary>
        /// Called by CreateStatisFromTransFile with each file name after that file has been read.
        /// </summary>
        public delegate void SetCurrentTran(string fileName);


        /// <summary>
        /// Builds and appends a history entry for each named transaction file, dated from the file
        /// name. It returns false only when the history can't be loaded or an exception escapes.
        /// Per-file failures leave the return value true and set err to a summary message.
        /// </summary>
        public bool CreateStatisFromTransFile(List<string> transFiles, string sRetailerNum, out string err, SetCurrentTran callBackSetCurTran = null)
        {
            err = "";
            
            try
            {
                if (GetStatisDoc() == null)
                {
                    err = "Create doc Failed !!!!";
                    return false;
                }

                string allErrs = "";
                foreach (var fileName in transFiles)
                {
                    // AddNodeFromTrans reads TranFile, and the entry's BackupFileName is taken
                    // from it, so it must be set before the read.
                    TranFile = fileName;
                    StatisInfo statisObj = null;
                    DateTime dt;
                    // Characters 4 to 19 of the name are read as yyMMddHHmmssffff; a name shorter
                    // than 20 characters makes Substring throw, which ends the whole run through
                    // the outer catch.
                    if (!DateTime.TryParseExact(fileName.Substring(4, 16), "yyMMddHHmmssffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    {
                        err = "Get Date from file name Failed ";
                    }

                    int tranStatus = 0;
                    if (string.IsNullOrEmpty(err))
                        AddNodeFromTrans(sRetailerNum, out statisObj, out err, out tranStatus, false);

                    // A file that opened and read without error but never set FileOpenDate had no
                    // good records, so it counts as an error.
                    if (statisObj != null && err == "" && statisObj.FileOpenDate == DateTime.MinValue)
                        err = "No Transactions found in this file : " + TranFile;

                    if (callBackSetCurTran != null)
                        callBackSetCurTran(fileName);

                    if (string.IsNullOrEmpty(err) && statisObj != null)
                    {
                        List<string> transFilesToDel;
                        string statisXML;
                        // The date parsed from the file name, not FileOpenDate, becomes the
                        // entry's Date.
                        statisObj.Date = dt;
                        // This is a duplicate run, so there is no trimming and no Total.xml write.
                        // MaxGenStatis 0 therefore has no effect.
                        // An entry that can't be saved counts as an error of the run.
                        if (!WriteToStatisInfo(statisObj, 0, true, out transFilesToDel, out statisXML) && allErrs == "")
                            allErrs = "ארעו שגיאות במהלך קריאת קבצי tran";
                        //transFilesToDel should be empty cause no max statis limit
                    }
                    else
                    {
                        // err is cleared so this file's error does not carry into the next file's
                        // checks.
                        if (allErrs == "")
                            allErrs = "ארעו שגיאות במהלך קריאת קבצי tran";
                        err = "";
                    }
                    // A general reader error stops the run; files after this one are not
                    // processed.
                    if (this.m_isGenralError)
                        break;
                }

                if (allErrs != "")
                    err = allErrs;

                return true;
            }
            catch (Exception ex)
            {
                err = "Create Node Exception : " + ex.Message;
                return false;
            }
        }

    }
}
