/*
 * Exercises the download list and the FVV check in a temporary folder. One test writes, finds and
 * deletes list entries; the other writes a received file and compares its hash under each FVV
 * type.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TransModel;
using Xunit;

namespace TransDAL.Tests
{
    public class DownloadFilesTests : TempFolderTest
    {
        [Fact]
        public void OneRecordByNameFoundWhateverTheCase()
        {
            DownloadFiles dl = new DownloadFiles(Dir);
            string err;
            // The arguments are file name, version, length, manufacturer, model, FVV and FVV type,
            // in that order, as the read-back assert below shows.
            Assert.True(dl.WriteToDownloadFileInfo("EMV.bin", "01", 100, "M1", "X7", "AB", 3, out err));
            Assert.True(dl.WriteToDownloadFileInfo("PARAM.xml", "02", 200, "M1", "X7", "CD", 2, out err));
            // The name with a trailing space and the padded FVV replace the first entry instead of
            // adding one, so two entries remain and the FVV reads back trimmed.
            Assert.True(dl.WriteToDownloadFileInfo("EMV.bin ", "03", 300, "M1", "X7", " EF ", 3, out err));

            Assert.Equal(2, dl.GetDownloadDoc().Descendants(DownloadFiles.XML_TITLE_DOWNLOAD_OBJ).Count());
            // Name, manufacturer and model still match when given in other letter case.
            DownloadInfo info = dl.GetDownloadInfoByFile("emv.BIN", "m1", "x7", out err);
            Assert.Equal(new object[] { "EMV.bin", "M1", "X7", "03", 300L, "EF", 3 },
                new object[] { info.FileName, info.ManufID, info.Model, info.FileVersion, info.FileLen, info.FVV, info.FvvType });
            // The download time is set when the entry is written, so it must lie within a minute
            // of now.
            Assert.InRange((System.DateTime.Now - info.DownloadTime).TotalSeconds, 0, 60);
            Assert.Null(dl.GetDownloadInfoByFile("OTHER.bin", "M1", "X7", out err));
            Assert.Equal("", err);

            // The first delete returns 0; the second, with the file gone, returns -1.
            Assert.Equal(0, dl.DeleteFile());
            Assert.Equal(-1, dl.DeleteFile());
        }

        [Fact]
        public void FvvIsComparedWithTheReceivedFile()
        {
            DownloadFiles dl = new DownloadFiles(Dir);
            string file = dl.GetReceiveFileName("EMV.bin");
            byte[] content = Encoding.ASCII.GetBytes("terminal software");
            File.WriteAllBytes(file, content);
            Assert.True(File.Exists(Path.Combine(Dir, "DOWNLOAD", "EMV.bin")));
            // The temp name is the received name with its extension swapped for .tmp.
            Assert.Equal(Dir + "\\DOWNLOAD\\EMV.tmp", dl.GetTempReceiveFileName("EMV.bin"));

            string sha256 = Hex(SHA256.Create().ComputeHash(content)).ToLower();
            string err;
            // SHA-256 in lower-case hex and SHA-1 in upper-case hex both match, so letter case is
            // ignored. Type 0 with an empty FVV passes even for a file that does not exist.
            Assert.True(DownloadFiles.CompareFVV(sha256, 3, file, out err));
            Assert.True(DownloadFiles.CompareFVV(Hex(SHA1.Create().ComputeHash(content)), 2, file, out err));
            Assert.False(DownloadFiles.CompareFVV(sha256, 2, file, out err));
            Assert.StartsWith("FVV values are Not equal", err);
            Assert.False(DownloadFiles.CompareFVV(sha256, 3, dl.GetReceiveFileName("NONE.bin"), out err));
            Assert.StartsWith("Compute FVV Failed", err);
            Assert.True(DownloadFiles.CompareFVV("", 0, "no such file", out err));
        }

        static string Hex(byte[] hash)
        {
            return string.Concat(hash.Select(b => b.ToString("X2")));
        }
    }
}
