namespace EmvTran
{
    /// <summary>
    /// One ISO 8583 field's value
    /// </summary>
    public class clsField
    {
        public string value = "";
    }

    /// <summary>
    /// Field 59 - the acquirer (solek) and the transaction's uid
    /// </summary>
    public class clsMessageSpecs
    {
        public clsField solek = new clsField();
        public clsField uid = new clsField();
    }

    /// <summary>
    /// The ISO 8583 fields of one transaction that the totals use
    /// </summary>
    public class clsISO
    {
        public clsField mti_00 = new clsField();
        public clsField tranType_03 = new clsField();
        public clsField transAmount_04 = new clsField();
        public clsField currency_49 = new clsField();
        public clsMessageSpecs messageSpecs_59 = new clsMessageSpecs();
    }
}
