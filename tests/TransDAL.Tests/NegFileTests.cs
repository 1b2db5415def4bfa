/*
 * Checks the plain and hashed negative card files. Records written after OpenFile(true, Write)
 * read back in order, and a rewrite truncates the old records. A missing plain file fails to open
 * without being created. A hashed card is found and removed exactly once.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TransModel;
using Utils;
using Xunit;

namespace TransDAL.Tests
{
    public class NegFileTests : TempFolderTest
    {
        /// <summary>
        /// Each card is 19 digits, the NegInfo CARD_LEN, so a record with its one category
        /// character is 20 characters.
        /// </summary>
        const string Card1 = "4580000000000000001";
        const string Card2 = "5326000000000000002";

        [Fact]
        public void PlainRecordsAreReadBackInOrder()
        {
            NegFile neg = new NegFile(Path.Combine(Dir, "NEG.dat"));
            neg.OpenFile(true, FileAccess.Write);
            neg.WriteRecord(new NegInfo((Card1 + "1").ToCharArray()));
            neg.WriteRecord(new NegInfo((Card2 + "2").ToCharArray()));
            neg.CloseFile();

            neg = new NegFile(Path.Combine(Dir, "NEG.dat"));
            // Opened with false for reading; ReadNextRecord returns null once the records run out.
            neg.OpenFile(false, FileAccess.Read);
            Assert.Equal(Card1 + "1", neg.ReadNextRecord().FileBuffer);
            Assert.Equal(Card2 + "2", neg.ReadNextRecord().FileBuffer);
            Assert.Null(neg.ReadNextRecord());
            neg.CloseFile();

            // a shorter file written over it keeps none of the old records
            neg = new NegFile(Path.Combine(Dir, "NEG.dat"));
            neg.OpenFile(true, FileAccess.Write);
            neg.WriteRecord(new NegInfo((Card2 + "2").ToCharArray()));
            neg.CloseFile();
            neg = new NegFile(Path.Combine(Dir, "NEG.dat"));
            neg.OpenFile(false, FileAccess.Read);
            Assert.Equal(Card2 + "2", neg.ReadNextRecord().FileBuffer);
            Assert.Null(neg.ReadNextRecord());
            neg.CloseFile();
        }

        [Fact]
        public void MissingPlainFileFailsToOpen()
        {
            NegFile neg = new NegFile(Path.Combine(Dir, "NONE.dat"));
            // With create false the open throws ExceptionUIMessage, and the file must not be
            // created as a side effect.
            Assert.Throws<ExceptionUIMessage>(() => neg.OpenFile(false, FileAccess.Read));
            Assert.False(File.Exists(Path.Combine(Dir, "NONE.dat")));
        }

        [Fact]
        public void HashedCardIsFoundOnceByItsHash()
        {
            // Two 20-character records become two 33-byte records: the 32-byte SHA-256 of the
            // card's UTF-8 digits, then the category as a byte, so '1' gives 1 and the total is
            // 66.
            byte[] hashed = HashNegFile.ConvertToHashData(Card1 + "1" + Card2 + "2");
            byte[] hash2 = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(Card2));
            Assert.Equal(66, hashed.Length);
            Assert.Equal(hash2, hashed.Skip(33).Take(32).ToArray());
            Assert.Equal(new byte[] { 1, 2 }, new byte[] { hashed[32], hashed[65] });
            // A card with no category character is not a whole record, and the conversion is
            // expected to throw.
            Assert.Throws<Exception>(() => HashNegFile.ConvertToHashData(Card1));

            HashNegFile neg = new HashNegFile(Path.Combine(Dir, "NEGH.dat"));
            neg.OpenFile(true, FileAccess.Write);
            // Each NegHashInfo gets one 33-byte slice, and its constructor copies the first
            // HASH_LENGTH bytes as the card hash.
            neg.WriteRecord(new NegHashInfo(hashed.Take(33).ToArray()));
            neg.WriteRecord(new NegHashInfo(hashed.Skip(33).ToArray()));
            neg.CloseFile();

            neg = new HashNegFile(Path.Combine(Dir, "NEGH.dat"));
            neg.OpenFile(false, FileAccess.Read);
            neg.ReadRecords();
            neg.CloseFile();
            Assert.Equal(2, neg.negRecs.Count);
            // A match is removed when found, so a second search for the same hash fails and one
            // record is left.
            Assert.True(neg.FindNegCardAndRemove(hash2));
            Assert.False(neg.FindNegCardAndRemove(hash2));
            Assert.Single(neg.negRecs);

            // and so does a shorter hashed file
            neg = new HashNegFile(Path.Combine(Dir, "NEGH.dat"));
            neg.OpenFile(true, FileAccess.Write);
            neg.WriteRecord(new NegHashInfo(hashed.Take(33).ToArray()));
            neg.CloseFile();
            neg = new HashNegFile(Path.Combine(Dir, "NEGH.dat"));
            neg.OpenFile(false, FileAccess.Read);
            neg.ReadRecords();
            neg.CloseFile();
            Assert.Single(neg.negRecs);
        }
    }
}
