using System;
using System.Xml.Linq;
using Model;

namespace BLL
{
    public class ParammClalim
    {
        public static readonly string PARAMM_CLALIM_FILE = "ParammClalim.xml";

        /// <summary>
        /// Load the general parameters from ParammClalim.xml in the given directory
        /// </summary>
        /// <param name="err"> If Error - the text of the error is return here </param>
        /// <param name="path"> The directory, ending with its separator </param>
        /// <returns> The parameters ; Null if the file is missing or broken </returns>
        public ParammClalimInfo GetParammClalim(ref string err, string path)
        {
            try
            {
                XElement root = XDocument.Load(path + PARAMM_CLALIM_FILE).Root;
                return new ParammClalimInfo() { terminal_name = (string)root.Element("terminal_name") };
            }
            catch (Exception ex)
            {
                err = "Read " + PARAMM_CLALIM_FILE + " failed with Error : " + ex.Message;
                return null;
            }
        }
    }
}
