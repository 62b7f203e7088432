namespace Cards.Payments
{
    /// <summary>
    /// The schedule data of a payment template (createPayTemplate reply), under the reply's own
    /// key names: the schedule, the pay source and the alternative source.
    /// </summary>
    public class PaymentScheduleInfoClass
    {
        public string schedid = "";
        public string scheddow = "";
        public string scheddom = "";
        public string scheduntil = "";
        public string schedenablecredit = "";
        public string srctype = "";
        public string srcid = "";
        public string srcnumber = "";
        public string srccurrency = "";
        public string alttype = "";
        public string altid = "";
        public string altnumber = "";
        public string altcurrency = "";
    }
}
