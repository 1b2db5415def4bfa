namespace TransModel
{
    /// <summary>
    /// One record of the Neg file: CARD_LEN characters of card number and one category character
    /// </summary>
    public class NegInfo
    {
        public const int CARD_LEN = 19;

        /// <summary>
        /// The record's text as it stands in the file
        /// </summary>
        public string FileBuffer;

        public NegInfo(char[] data)
        {
            FileBuffer = new string(data);
        }
    }
}
