using System;

namespace TransDAL.Example
{
    /// <summary>
    /// Prints the totals of the newest TRAN file in the folder given
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string err;
            int status;
            string total = new StatisXml(args.Length > 0 ? args[0] : "").GetTotalFromTranFile("", out err, out status);
            if (total != "")
                Console.WriteLine(total);
            else
                Console.WriteLine("No total: '" + err + "' status " + status);
        }
    }
}
