namespace Model
{
    /// <summary>
    /// The general parameters of the terminal, as ParammClalim.xml holds them
    /// </summary>
    public class ParammClalimInfo
    {
        public string terminal_name;
    }
}
