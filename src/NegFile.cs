/*
 * Reads and writes a neg file as fixed-length text records through one FileStream wrapped by
 * either a StreamReader or a StreamWriter. Callers open with OpenFile, then call ReadNextRecord
 * until it returns null or WriteRecord once per record, and finish with CloseFile. Failures are
 * rethrown as ExceptionUIMessage carrying a technical message and a user-facing one.
 */
using System;
using System.Linq;
using System.IO;

using Utils;
using TransModel;


namespace TransDAL
{
    // Class to hold the Neg file data
    public class NegFile
    {

        /// <summary>
        ///  Neg file record holder - File name 
        /// </summary>
        private string FileName;
        private FileStream negFile;
        private  StreamReader fReader;
        private  StreamWriter fWriter;

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="fileName"></param>
        public NegFile(string fileName)
        {
            FileName = fileName;
        }

        public void OpenFile(bool bCreate, FileAccess FA)
        {
            try
            {
                FileMode FM = FileMode.Open;
                // With bCreate, write access uses Create, which truncates an existing file, and
                // read access uses OpenOrCreate; without bCreate the file must already exist.
                if (bCreate)
                    FM = FA == FileAccess.Write ? FileMode.Create : FileMode.OpenOrCreate;
                negFile = new FileStream(FileName, FM);
                // Only the wrapper matching FA is created; with any other FileAccess value both
                // stay null, and ReadNextRecord then returns null.
                if (FA == FileAccess.Read)
                    fReader = new StreamReader(negFile);
                if (FA == FileAccess.Write)
                    fWriter = new StreamWriter(negFile);
            }
            catch (Exception ex)
            {
                throw new ExceptionUIMessage("Open File " + FileName + " Failed with Error: " + ex.Message, "שגיאה בפתיחת קובץ <FN>".Replace("<FN>", FileName) , ex);
            }

        }
        public NegInfo ReadNextRecord()
        {// Move to Next Record

            try
            {
                if (fReader == null)
                    return null;
                // A record is NegInfo.CARD_LEN characters plus one more character; a read of 0
                // characters means end of file.
                char[] data = new char[NegInfo.CARD_LEN + 1]; // Buffer to read 
                // Read all Record write in the file and exit
                if (fReader.Read(data, 0, NegInfo.CARD_LEN + 1) == 0)
                    return null;

                return new NegInfo(data);
            }
            catch (Exception ex)
            {
                throw new ExceptionUIMessage("Read records from Neg file '" + FileName + "' failed with Error : " + ex.Message, "שגיאה בקריאה מקובץ <FN>".Replace("<FN>", FileName), ex);
            }
        }
        public void WriteRecord(NegInfo neg)
        {
            try
            {
                fWriter.Write(neg.FileBuffer);
            }
            catch (Exception ex)
            {
                throw new ExceptionUIMessage("Write record to Neg File '" + FileName + "' failed with Error : " + ex.Message, "תקלה בעדכון קובץ '<FN>'".Replace("<FN>", FileName), ex);
            }

        }

        /// <summary>
        /// Closing the StreamWriter flushes its buffered records, so written data is complete on
        /// disk only after this call.
        /// </summary>
        public void CloseFile()
        {
            if (fReader != null)
                fReader.Close();
            if (fWriter != null)
                fWriter.Close();
            if (negFile != null)
                negFile.Close();
        }
    }
}
