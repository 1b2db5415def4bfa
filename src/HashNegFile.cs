using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Utils;
using TransModel;


using System.Security.Cryptography;

namespace TransDAL
{
    /// <summary>
    /// Keeps blocked cards as SHA256 hashes, each followed by one category byte, so a record is 33
    /// bytes long.
    /// </summary>
    public class HashNegFile
    {

        public static int HASH_LENGTH = 32; // SHA 256 32 bytes length
        /// <summary>
        ///  Neg file record holder - File name 
        /// </summary>
        public  string FileName;
        private  FileStream negFile;
        private  BinaryReader fReader;
        private  BinaryWriter fWriter;
        /// <summary>
        /// loaded file with hash values
        /// </summary>
        public IList<NegHashInfo> negRecs; 
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="fileName"></param>
        public HashNegFile( string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Open file in read/write mode
        /// </summary>
        /// <param name="bCreate"> if 'true' - open the file with overwrite capabilities </param>
        public void OpenFile(bool bCreate, FileAccess FA)
        {
            try
            {
                FileMode FM = FileMode.Open;
                if (bCreate)
                    FM = FA == FileAccess.Write ? FileMode.Create : FileMode.OpenOrCreate;
                negFile = new FileStream(FileName,FM);
                if (FA == FileAccess.Read)
                    fReader = new BinaryReader(negFile);
                if (FA == FileAccess.Write)
                    fWriter = new BinaryWriter(negFile);
            }
            catch ( Exception ex)
            {
                throw new ExceptionUIMessage("Open File " + FileName + " Failed with Error: " + ex.Message, "שגיאה בפתיחת קובץ <FN>".Replace("<FN>", FileName), ex);
            }

        }
        public void ReadRecords()
        {// Move to Next Record
            
            try
            {
                // Returns only after a successful OpenFile for reading; negRecs stays as it was.
                if (negFile == null || fReader == null)
                    return;
                // reset position for fresh reading
                negFile.Position = 0;
                negRecs = new List<NegHashInfo>();
                while (fReader != null)
                {
                    byte[] data = new byte[HashNegFile.HASH_LENGTH + 1]; // Buffer to read 
                    // Read all Record write in the file and exit
                    if (fReader.Read(data, 0, HashNegFile.HASH_LENGTH + 1) == 0)
                        break;
                    negRecs.Add(new NegHashInfo(data));
                }
            }
            catch ( Exception ex)
            {
                throw new ExceptionUIMessage("Read records from Neg file '" + FileName + "' failed with Error : " + ex.Message, "שגיאה בקריאה מקובץ <FN>".Replace("<FN>", FileName), ex);
            }
        }
        /// <summary>
        /// Find Neq Card in the list and erase in it if it was found
        /// </summary>
        /// <param name="card"></param>
        /// <returns></returns>
        public bool FindNegCardAndRemove(byte[] card)
        {
            // The loop stops with false at the first record whose length differs from the card, so
            // the card must have the same length as every stored record.
            for (int i=0; i < negRecs.Count; i++ )
            {
                if (negRecs[i].CardNumber.Length != card.Length)
                    return false;
                for (int j = 0; j < card.Length; j++)
                {
                    // A break on a mismatch moves on to the next record, and a match is confirmed
                    // only when the last byte also matches.
                    if (negRecs[i].CardNumber[j] != card[j])
                        break;

                    if (j + 1 == card.Length) // whole card was found
                    {
                        // Only the first matching record is removed, and only from the list in
                        // memory, not from the file.
                        negRecs.RemoveAt(i);
                        return true;
                    }
                }
            }
            return false;
        }
        public NegHashInfo ReadNextRecord()
        {// Move to Next Record

            try
            {
                if (fReader == null)
                    return null;
                byte[] data = new byte[HashNegFile.HASH_LENGTH+1]; // Buffer to read 
                // Read all Record write in the file and exit
                if (fReader.Read(data, 0, HashNegFile.HASH_LENGTH + 1) == 0)
                    return null;

                return new NegHashInfo(data);
            }
            catch (Exception ex)
            {
                throw new ExceptionUIMessage("Read records from Neg file '" + FileName + "' failed with Error : " + ex.Message,"שגיאה בקריאה מקובץ <FN>".Replace("<FN>", FileName), ex);
            }
        }
        public void WriteRecord(NegHashInfo neg)
        {
            try
            {
                fWriter.Write(neg.FileBuffer);
            }
            catch (Exception ex)
            {

                throw new ExceptionUIMessage("Write record to Neg File '" + FileName +"' failed with Error : "+ ex.Message, "תקלה בעדכון קובץ '<FN>'".Replace("<FN>", FileName), ex);
            }

        }
        public void CloseFile()
        {
            if (fReader != null)
                fReader.Close();
            if (fWriter != null)
                fWriter.Close();
            if (negFile != null)
                negFile.Close();
        }

        /// <summary>
        ///  Transform card data number to hash sha256 32 bytes 
        /// </summary>
        /// <param name="sOriginal"></param>
        /// <returns></returns>
        private static byte[] ComputeHashData(string sOriginal)
        {
            try
            {
                // Get the bytes of data to be hased
                byte[] original = Encoding.UTF8.GetBytes(sOriginal);
                using (SHA256Managed sha256 = new SHA256Managed())
                {
                    return sha256.ComputeHash(original);
                }
            }
            catch( Exception ex)
            {
                throw new Exception("Compute Hash - Neg data failed with ERROR:" + ex.Message);
            }
        }

        /// <summary>
        /// converting string or original neg list into hash list with hash for card + category byte
        /// </summary>
        /// <param name="OriginalNegCards"></param>
        /// <returns></returns>
        public static byte[] ConvertToHashData(string OriginalNegCards)
        {
            if (OriginalNegCards.Length % (NegInfo.CARD_LEN + 1) != 0)
            {
                throw new Exception("Create Hash - Neg data failed with ERROR: Wrong length fo neg cards data");
            }
            try
            {
                int count = OriginalNegCards.Length / (NegInfo.CARD_LEN + 1);
                byte[] hashNeg = new byte[count * (HASH_LENGTH +1)];
                int hashStartPosition = 0;
                while (OriginalNegCards.Length >= NegInfo.CARD_LEN + 1)
                {
                    // Only the first CARD_LEN characters are hashed; the category character after
                    // them is kept apart.
                    Array.Copy(ComputeHashData(OriginalNegCards.Substring(0, NegInfo.CARD_LEN)), 0, hashNeg,hashStartPosition, HASH_LENGTH);
                    byte category = 0;
                    // The category is the last character of the record. A category that is not a
                    // digit becomes 0.
                    byte.TryParse(OriginalNegCards.Substring(NegInfo.CARD_LEN, 1), out category);
                    hashNeg[hashStartPosition + HASH_LENGTH] = category;
                    // The processed record is removed from the front, so Substring always works
                    // from position 0.
                    OriginalNegCards = OriginalNegCards.Remove(0, NegInfo.CARD_LEN + 1);
                    hashStartPosition += HASH_LENGTH + 1;

                }
                return hashNeg;
            }
            catch (Exception ex)
            {
                throw new Exception("Create Hash - Neg data failed with ERROR: " + ex.Message);
            }
        }

        
    }
}
