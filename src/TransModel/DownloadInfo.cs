/*
 * Holds one download entry as plain data, with no logic: eight settable properties that the
 * download lookup returns filled.
 */
using System;

namespace TransModel
{
    /// <summary>
    /// One downloaded file as Download.xml records it
    /// </summary>
    public class DownloadInfo
    {
        public string FileName { get; set; }
        public string ManufID { get; set; }
        public string Model { get; set; }
        public DateTime DownloadTime { get; set; }
        public string FileVersion { get; set; }
        public long FileLen { get; set; }
        public string FVV { get; set; }
        /// <summary>
        /// The tests pair 3 with SHA-256 and 2 with SHA-1.
        /// </summary>
        public int FvvType { get; set; }
    }
}
