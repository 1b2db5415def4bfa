namespace TransModel
{
    /// <summary>
    /// The totals of one currency
    /// </summary>
    public class RepeatByCurrency
    {
        public string Currency { get; set; }
        public int DebitNumRecs { get; set; }
        public decimal DebitSums { get; set; }
        public int CreditNumRecs { get; set; }
        public decimal CreditSums { get; set; }
    }
}
