namespace TransModel
{
    /// <summary>
    /// The totals of one acquirer (solek), per currency
    /// </summary>
    public class RepeatSolek
    {
        public int Solek { get; set; }
        public RepeatByCurrency[] repeatByCurrencySums { get; set; } = new RepeatByCurrency[0];
    }
}
