using System;
using System.IO;
using System.Linq;
using System.Text;

namespace EmvTran
{
    /// <summary>
    /// Reads a TRAN file: one transaction a line, seven fields separated by ';' -
    /// retailer number ; MTI ; processing code ; amount ; currency code ; solek ; uid
    /// </summary>
    public class clsTran
    {
        public static readonly int FIELDS_NUM = 7;

        public string folderName = "";
        public string fileName = "";
        public string retailerNum = "";
        public int status;
        public string sException = "";

        private StreamReader fReader;

        /// <summary>
        /// Open fileName in folderName, or the newest TRAN file there when no fileName is set.
        /// status: 0 - open ; -6 - no TRAN file in the folder ; -1 - open failed
        /// </summary>
        public void openR()
        {
            try
            {
                string name = fileName;
                if (string.IsNullOrEmpty(name))
                {
                    DirectoryInfo dir = new DirectoryInfo(string.IsNullOrEmpty(folderName) ? "." : folderName);
                    name = dir.GetFiles("TRAN*").Select(f => f.Name).OrderBy(n => n, StringComparer.Ordinal).LastOrDefault();
                    if (name == null)
                    {
                        status = -6;
                        return;
                    }
                }
                fReader = new StreamReader(folderName + name);
                status = 0;
            }
            catch (Exception ex)
            {
                status = -1;
                sException = "Open tran file failed with Error : " + ex.Message;
            }
        }

        /// <summary>
        /// Read the next transaction into iso
        /// </summary>
        /// <param name="arrMsg"> The record's bytes ; Null at the end of the file </param>
        /// <returns> 0 - OK or end of file ; -1 - not a valid record ; -17 - record of another retailer </returns>
        public int readAndConvert(ref string err, ref byte[] arrMsg, ref clsISO iso)
        {
            string line = fReader.ReadLine();
            if (line == null)
            {
                arrMsg = null;
                return 0;
            }
            arrMsg = Encoding.UTF8.GetBytes(line);
            string[] fields = line.Split(';');
            if (fields.Length != FIELDS_NUM)
            {
                sException = err = "Tran record '" + line + "' has not " + FIELDS_NUM + " fields";
                return -1;
            }
            if (!string.IsNullOrEmpty(retailerNum) && fields[0] != retailerNum)
            {
                sException = err = "Tran record of retailer " + fields[0] + " is not of retailer " + retailerNum;
                return -17;
            }
            iso.mti_00.value = fields[1];
            iso.tranType_03.value = fields[2];
            iso.transAmount_04.value = fields[3];
            iso.currency_49.value = fields[4];
            iso.messageSpecs_59.solek.value = fields[5];
            iso.messageSpecs_59.uid.value = fields[6];
            return 0;
        }

        public void closeR()
        {
            if (fReader != null)
                fReader.Close();
            fReader = null;
        }
    }
}
