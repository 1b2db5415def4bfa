using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TransModel
{
    /// <summary>
    /// The payment totals of one session, in all and per acquirer and currency
    /// </summary>
    public class StatisInfo
    {
        public DateTime Date { get; set; }
        public int SessionNumber { get; set; }
        public int FileNumber { get; set; }
        public DateTime FileOpenDate { get; set; }
        public string BackupFileName { get; set; }
        public int DebitNumRecs { get; set; }
        public decimal DebitSums { get; set; }
        public int CreditNumRecs { get; set; }
        public decimal CreditSums { get; set; }
        public RepeatSolek[] repeatSolekSums { get; set; } = new RepeatSolek[0];

        /// <summary>
        /// Add one transaction to its acquirer and currency and to the session totals
        /// </summary>
        /// <param name="tranType"> Processing code - 20xxxx is a refund (credit), all else debit </param>
        /// <param name="amount"> Amount in agorot or cents </param>
        /// <param name="mti"> 04xx is a reversal, which takes the transaction off </param>
        public void SetSolek(int solek, string currency, string tranType, string amount, string mti)
        {
            RepeatSolek rs = repeatSolekSums.FirstOrDefault(s => s.Solek == solek);
            if (rs == null)
            {
                rs = new RepeatSolek() { Solek = solek };
                repeatSolekSums = repeatSolekSums.Concat(new RepeatSolek[] { rs }).ToArray();
            }
            RepeatByCurrency rc = rs.repeatByCurrencySums.FirstOrDefault(c => c.Currency == currency);
            if (rc == null)
            {
                rc = new RepeatByCurrency() { Currency = currency };
                rs.repeatByCurrencySums = rs.repeatByCurrencySums.Concat(new RepeatByCurrency[] { rc }).ToArray();
            }

            int count = mti.StartsWith("04") ? -1 : 1;
            decimal sum = count * decimal.Parse(amount, CultureInfo.InvariantCulture) / 100;
            if (tranType.StartsWith("20"))
            {
                rc.CreditNumRecs += count;
                rc.CreditSums += sum;
                CreditNumRecs += count;
                CreditSums += sum;
            }
            else
            {
                rc.DebitNumRecs += count;
                rc.DebitSums += sum;
                DebitNumRecs += count;
                DebitSums += sum;
            }
        }

        /// <summary>
        /// Give every entry one acquirer per code of the list, ascending, so all rows have the same columns
        /// </summary>
        /// <param name="SolekList"> Filled with every acquirer code of the list </param>
        public static List<StatisInfo> GetStatisFixedList(List<StatisInfo> list, ref List<int> SolekList)
        {
            SolekList = list.SelectMany(st => st.repeatSolekSums.Select(s => s.Solek)).Distinct().OrderBy(s => s).ToList();
            foreach (StatisInfo st in list)
            {
                st.repeatSolekSums = SolekList.Select(code => st.repeatSolekSums.FirstOrDefault(s => s.Solek == code) ?? new RepeatSolek() { Solek = code }).ToArray();
            }
            return list;
        }
    }
}
