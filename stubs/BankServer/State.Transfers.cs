// Stands in for the bank's back-office data on transfers and currency exchange: purpose texts,
// preset transfers to the bank's own accounts, recipients at other banks that the recipient search
// knows, and where a transfer's money goes when the basket item is executed.
using System.Collections.Generic;

namespace BankServer
{
    public partial class BankState
    {
        /// <summary>Purpose texts offered on the transfer page (Payment/getDestTemplateListMB).</summary>
        public List<DestTemplate> DestTemplates = new List<DestTemplate>();
        /// <summary>Preset transfers to accounts of the bank itself (Payment/getRequestIndividualTransfer).</summary>
        public List<IndividualTransfer> IndividualTransfers = new List<IndividualTransfer>();
        /// <summary>Recipients at other banks that Payment/searchReceiver finds.</summary>
        public List<KnownReceiver> Receivers = new List<KnownReceiver>();
    }

    public partial class Operation
    {
        /// <summary>With dstaccountid (State.Payments.cs): the client that account belongs to and its card credited; or the client's
        /// deposit dstdepositid a transfer tops up (PaymentMBController.Execute).</summary>
        public string dstclientid = "", dstcardid = "", dstdepositid = "";
    }

    public partial class Schedule
    {
        /// <summary>"1": also run the payment once when the schedule is approved (isschedulenow).</summary>
        public string shnow = "0";
    }

    public partial class DestTemplate
    {
        public string id, name;
    }

    /// <summary>A preset transfer; the wire keys of getRequestIndividualTransfer. Texts "RU;UA".</summary>
    public partial class IndividualTransfer
    {
        public string id, namerec, ibanrec, icon, destination, accountrec, innrec, mforec, namelabel;
        public string countfield = "0", fname1 = "", fval1 = "", fph1 = "", fname2 = "", fval2 = "", fph2 = "", fname3 = "", fval3 = "", fph3 = "";
        public string message1 = "", message2 = "", message3 = "";
    }

    public partial class KnownReceiver
    {
        public string namerec, accountrec, mforec, innrec, ibanrec, destination = "";
    }
}
