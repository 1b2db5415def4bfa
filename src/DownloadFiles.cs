using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using PRUtility;
using TransModel;

namespace TransDAL
{
    /// <summary>
    /// Keeps Download.xml, one record per downloaded file name, in the download directory of one
    /// terminal.
    /// </summary>
    public class DownloadFiles
    {
        public static string Path = "DOWNLOAD";
        public static readonly string DOWNLOAD_FILE = "Download.xml"; // File used when download The download files 

        public static readonly string XML_TITLE_DOWNLOAD_LIST = "DownLoad-Files-List";
        public static readonly string XML_TITLE_DOWNLOAD_OBJ = "file-Obj";
        public static readonly string XML_TITLE_DT = "Download-Time";
        public static readonly string XML_TITLE_FILE_NAME = "File-Name";
        public static readonly string XML_TITLE_VERSION = "Version";
        public static readonly string XML_TITLE_FILE_LEN = "File-Len";
        public static readonly string XML_TITLE_MANUF_ID = "ManufId";
        public static readonly string XML_TITLE_MODEL = "Model";
        public static readonly string XML_TITLE_FVV = "FVV";
        public static readonly string XML_TITLE_FVV_TYPE = "FVV-Type";

        private string FILE_PATH;   
        public string filePath { get { return FILE_PATH; } }
        
        private XDocument m_DownloadDoc;

        // Should initiate in the constructor according to the Terminal ID  
        private string FILES_DIR = ""; // The current directory of download files for this specific terminal

        /// <summary>
        /// A non-empty DD is used as the directory as is; otherwise WD plus the static Path is
        /// used, or Path alone when WD is empty.
        /// </summary>
        public DownloadFiles(string WD = "", string DD = "")
        {
            FILES_DIR = CreateDir(WD, DD);
            // FILES_DIR always ends in a backslash, so plain concatenation gives a valid file
            // path.
            FILE_PATH = (FILES_DIR + DOWNLOAD_FILE);
           
        }

        /// <summary>
        /// create XML document to be saved in Download directory - The directory of terminal
        /// </summary>
        /// <returns></returns>
        private XDocument CreateXML()
        {
            try
            {
                return new XDocument(
                    new XDeclaration("1.0", "utf-8", "yes"),
                    new XComment("Create Download XML Documnet file = Ashrait EMV"),
                    new XElement(XML_TITLE_DOWNLOAD_LIST));
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// The download time is the local time of this call, and the file name and FVV are trimmed
        /// before they are stored.
        /// </summary>
        private XElement CreateNode(string FileName, string Version, long FileLen, string ManufId, string Model, string FVV, int FVVType)
        {
            XElement el = new XElement(XML_TITLE_DOWNLOAD_OBJ,                                          // Creat the Element
                        new XElement(XML_TITLE_DT, DateTime.Now),                          // Add Element for time
                        new XElement(XML_TITLE_FILE_NAME, FileName.Trim()),         // Add Element for  File Name to be updated
                        new XElement(XML_TITLE_MANUF_ID, ManufId),
                        new XElement(XML_TITLE_MODEL, Model),
                        new XElement(XML_TITLE_VERSION, Version),                   // Add Element FileVersion - Unique for the file
                        new XElement(XML_TITLE_FILE_LEN, FileLen),                // Add Element with the length download file
                        new XElement(XML_TITLE_FVV, FVV.Trim()),
                        new XElement(XML_TITLE_FVV_TYPE, FVVType)
                        );
            return el;
        }

        /// <summary>
        /// Write the information  the DOWNLOAD.XML once recive from server
        /// </summary>
        /// <param name="FileName"> File Name to Add to the list of files </param>
        /// <param name="Version"> Version of the file received </param>
        /// <param name="FileLen"> FileLen of the file received </param>
        /// <param name="sErr"> If Error - the text of the error is return here</param>
        /// <returns> TRUE - if no problem was pass ; FALSE - if Errors </returns>
        public bool WriteToDownloadFileInfo(string FileName, string Version, long FileLen, string ManufId, string Model, string FVV, int FVVType, out string sErr)
        {
            sErr = "";
            // Cleared so that a failed load leaves no document from an earlier call behind.
            m_DownloadDoc = null;
            try
            {
                XDocument xDoc = GetDownloadDoc();
                if (xDoc == null)
                {
                    return false;
                }

                XElement newData = CreateNode(FileName, Version, FileLen, ManufId, Model, FVV, FVVType) ; // Create Node
                // Removes any earlier record for the same trimmed file name before adding, so each
                // name has at most one record. The match ignores case, as the lookup below does.
                xDoc.Descendants(XML_TITLE_DOWNLOAD_OBJ).Where(a => a.Element(XML_TITLE_FILE_NAME).Value.Trim().ToUpper() == FileName.Trim().ToUpper()).Remove();
                xDoc.Element(XML_TITLE_DOWNLOAD_LIST).Add(newData);                                 // Add the new Element data
                // Saved on every call, so the file on disk always holds the last record written.
                xDoc.Save(FILE_PATH);                                                   // Save the Download.XML Document
            }
            catch (Exception ex)
            {
                // if error - Return with exception file in sErr
                sErr = ex.Message;
                return false;
            }
            return true;    // return with no error
        }


        /// <summary>
        /// Delete file - Called when xml file is broken
        /// </summary>
        /// <returns></returns>
        public int DeleteFile()
        {
            try
            {
                if (string.IsNullOrEmpty(FILE_PATH))
                {
                    return -1;
                }
                if (!File.Exists(FILE_PATH))
                {
                    return -1;
                }
                File.Delete(FILE_PATH);
            }
            catch
            {
                return -1;
            }
            return 0;
        }
        
        /// <summary>
        /// Get the download doc - If not exists - create new.
        /// </summary>
        /// <returns></returns>
        public XDocument GetDownloadDoc()
        {
            try
            {
                if (string.IsNullOrEmpty(FILE_PATH))
                {
                    return null;
                }
                if (!File.Exists(FILE_PATH)) // If file is NOT exists - Create document
                {
                    m_DownloadDoc = CreateXML();    // Create the Download file
                }
                else
                {
                    m_DownloadDoc = XDocument.Load(FILE_PATH);
                }
            }
            catch
            {
                return null;
            }
            return m_DownloadDoc;
        }
        

        /// <summary>
        /// Parsing XML element Object as oDownloadInfo object 
        /// </summary>
        /// <param name="el">XElement Obj </param>
        /// <returns></returns>
        public static DownloadInfo GetDownloadObjFromXML(XElement el)
        {
            DownloadInfo dn = new DownloadInfo() {  FileName = el.Element(XML_TITLE_FILE_NAME).Value,
                                                    ManufID = el.Element(XML_TITLE_MANUF_ID).Value,
                                                    Model = el.Element(XML_TITLE_MODEL).Value,
                                                    DownloadTime = DateTime.Parse(el.Element(XML_TITLE_DT).Value),
                                                    FileVersion = el.Element(XML_TITLE_VERSION).Value,  // FileVersion
                                                    FileLen = long.Parse(el.Element(XML_TITLE_FILE_LEN).Value), // FileLen
                                                    FVV = el.Element(XML_TITLE_FVV).Value,
                                                    FvvType = int.Parse(el.Element(XML_TITLE_FVV_TYPE).Value)
                                                 };
            return dn;
        }

        /// <summary>
        /// Check if the file receive Exists in the download XML file 
        /// </summary>
        /// <param name="Filename">File name to Find </param>
        /// <param name="sErr"></param>
        /// <param name="xmlDoc"></param>
        /// <returns> DownloadInfo if data was found other wise Null</returns>
        public static DownloadInfo GetDownloadInfoByFile(string Filename, string ManufId, string Model, out string sErr, XDocument xmlDoc)
        {
            sErr = "";

            try
            {
                // A missing element or an unparsable value in any record throws, and the catch
                // turns that into null with sErr set.
                List<DownloadInfo> dnList = (from dn in xmlDoc.Descendants(XML_TITLE_DOWNLOAD_OBJ)
                                             where dn.Element(XML_TITLE_FILE_NAME).Value.Trim().ToUpper() == Filename.Trim().ToUpper() &&
                                             dn.Element(XML_TITLE_MANUF_ID).Value.Trim().ToUpper() == ManufId.Trim().ToUpper() &&
                                             dn.Element(XML_TITLE_MODEL).Value.Trim().ToUpper() == Model.Trim().ToUpper()
                                             select new DownloadInfo()
                                             {
                                                 FileName = dn.Element(XML_TITLE_FILE_NAME).Value,
                                                 ManufID = dn.Element(XML_TITLE_MANUF_ID).Value,
                                                 Model = dn.Element(XML_TITLE_MODEL).Value,
                                                 DownloadTime = DateTime.Parse(dn.Element(XML_TITLE_DT).Value),
                                                 FileVersion = dn.Element(XML_TITLE_VERSION).Value,  // FileVersion
                                                 FileLen = long.Parse(dn.Element(XML_TITLE_FILE_LEN).Value), // FileLen
                                                 FVV = dn.Element(XML_TITLE_FVV).Value,
                                                 FvvType = int.Parse(dn.Element(XML_TITLE_FVV_TYPE).Value)
                                             }).ToList();
                if (dnList != null && dnList.Count > 0)
                {
                    return dnList[0];
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                sErr = "Get Data from Download.xml failed with Error : " + ex.Message;
                return null;
            }
        }
        
        /// <summary>
        /// Check if the file receive Exists in the download XML file 
        /// </summary>
        /// <param name="Filename"> File name to Find  </param>
        /// <param name="sErr"></param>
        /// <returns>  Download Info Object ; if Null - Cannot find the file </returns>
        public DownloadInfo GetDownloadInfoByFile(string Filename, string ManufId, string Model, out string sErr)
        {
            sErr = "";
            try
            {
                XDocument xmlDoc = GetDownloadDoc();
                // If GetDownloadDoc returns null, the static overload fails inside its own try and
                // reports the error through sErr.
                return (GetDownloadInfoByFile(Filename, ManufId, Model, out sErr, xmlDoc));
            }
            catch (Exception ex)
            {
                sErr = "Get Data from Download.xml failed with Error : " + ex.Message;
                return null;
            }
        }
                      

        public int GetSize()
        {
            return 0;
        }

        /// <summary>
        /// Create the Directory download - for all Files
        /// </summary>
        /// <returns></returns>
        public static string CreateDir(string WD,string DD)
        {
            string tmp = "";

            try
            {
                if ((DD != null) && (DD != ""))
                {
                    // A trailing backslash is added so that the directory name can be joined
                    // directly to a file name.
                    if (DD.Substring(DD.Length - 1, 1) != "\\")
                        DD += "\\";
                    tmp = DD;
                }
                else
                {
                    if (WD != "")
                    {
                        if (WD.Substring(WD.Length - 1, 1) != "\\")
                            WD += "\\";
                        tmp = WD + Path;
                    }
                    else
                        tmp = Path;
                }
                Helper.CreateDir(tmp);
                // Checked again because when Path is used, the result has no trailing backslash
                // yet.
                if (tmp.Substring(tmp.Length - 1, 1) != "\\")
                    tmp += "\\";
                return (tmp);
            }
            catch(Exception ex)
            {
                throw new Exception("CreateDir function Exception :" + ex.Message);
            }
        }

        /// <summary>
        /// Get te file name to save the temp receive file
        /// </summary>
        /// <param name="fn">FIle name</param>
        /// <returns></returns>
        public string GetTempReceiveFileName(string fn)
        {

            string fName = fn;
            FileInfo fInfo = null;
            try
            {
                fInfo = new FileInfo(fn);
            }
            catch
            {

            }

            // When fn is null or not a valid path, fInfo stays null and fn is kept; a null fn fails
            // in the Trim below.
            if ((fInfo != null) && (fInfo.Extension != ""))
            {
                // Replace changes every occurrence of the extension text, not only the one at the
                // end; for example, "a.bin" becomes "a.tmp".
                fName = fn.Replace(fInfo.Extension, ".tmp");
            }

            return (FILES_DIR + fName.Trim());
        }

        public string GetReceiveFileName(string fn)
        {
            return FILES_DIR + fn;
        }
        
        /// <summary>
        /// Calculate the FVV to the file
        /// </summary>
        /// <param name="FvvType"> FVV Type - 0 - None ; 2 - SHA1 ; 3 - SHA256 </param>
        /// <param name="FileName"></param>
        /// <param name="sErr"></param>
        /// <returns> the Hash string as string </returns>
        public static string ComputeFVV(int FvvType, string FileName, out string sErr)
        {
            sErr = "";

            string hashFVV = "";

            try
            {
                using (FileStream stream = File.OpenRead(FileName))
                {
                    if (FvvType == 2)
                    {
                        var sha = new System.Security.Cryptography.SHA1Managed();
                        return (BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty));
                    }
                    else if (FvvType == 3)
                    {
                        var sha = new System.Security.Cryptography.SHA256Managed();
                        return (BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty));
                    }
                }
            }
            catch (Exception ex)
            {
                sErr = "Compute FVV Failed with Error : " + ex.Message;
            }

            return hashFVV;
        }
        /// <summary>
        /// Compare the FVV sent in the DAL message to the file FVV 
        /// </summary>
        /// <param name="Fvv"> string of FVV </param>
        /// <param name="FvvType"> FVV Type 0 - None ; 2 - SHA1 ; 3 - SHA256 </param>
        /// <param name="FileName"> Full path of file </param>
        /// <param name="sErr"></param>
        /// <returns></returns>
        public static bool CompareFVV(string Fvv, int FvvType, string FileName, out string sErr)
        {
            sErr = "";

            // Types other than 2 and 3 need no check, so the file is accepted without being read.
            if (FvvType != 2 && FvvType != 3)
            {
                return true;
            }

            

            string hashFVV = ComputeFVV(FvvType, FileName.Trim(), out sErr);
            // The result is checked through sErr, not the hash, because an empty hash is also
            // returned when reading fails.
            if (!string.IsNullOrEmpty(sErr))
            {
                return false;
            }

            // Compared without regard to case, because the server may send lower-case hex.
            if (Fvv.Trim().ToUpper() == hashFVV.Trim().ToUpper())
            {
                return true;
            }
            sErr = "FVV values are Not equal. FVV = " + Fvv + " Compute FVV = " + hashFVV;
            return false;
        }
    }
}
