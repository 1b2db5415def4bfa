namespace TransModel
{
    /// <summary>
    /// A transactions report: its text in logical order and, for the "o" files, in reversed order
    /// </summary>
    public class TransReport
    {
        public int LEN_ROW = 24;
        public string data = "";
        public string originalData = "";
    }
}
