using System;
using TransDAL;

namespace TransModel
{
    /// <summary>
    /// One record of the hashed Neg file: the card's hash and then its category byte
    /// </summary>
    public class NegHashInfo
    {
        public byte[] CardNumber;
        public byte[] FileBuffer;

        public NegHashInfo(byte[] data)
        {
            FileBuffer = data;
            CardNumber = new byte[HashNegFile.HASH_LENGTH];
            Array.Copy(data, CardNumber, HashNegFile.HASH_LENGTH);
        }
    }
}
