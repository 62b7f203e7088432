// Stands in for the bank's back-office data on deposits, loans, safe boxes and powers of attorney:
// deposit products, pending deposit/safe requests, statement lines, trusted persons, documents for
// review. Field names are the wire keys the app reads (see State.cs).
using System.Collections.Generic;

namespace BankServer
{
    public partial class BankState
    {
        /// <summary>Deposit products (ClientDeposit/getDepoTypes).</summary>
        public List<DepoType> DepoTypes = new List<DepoType>();
        /// <summary>Top-ups and closes waiting for their SMS code (approveDepo).</summary>
        public List<DepoRequest> DepoRequests = new List<DepoRequest>();
        /// <summary>Safe-lease prolongations quoted by getFeeSafe, waiting for openSafeRequest.</summary>
        public List<SafeRequest> SafeRequests = new List<SafeRequest>();
    }

    public partial class Client
    {
        /// <summary>Documents for review (ClientSafe/getClientDataDiscover).</summary>
        public List<DiscoverDoc> discover = new List<DiscoverDoc>();
        /// <summary>Trusted persons (powers of attorney) for the client's safe boxes (subjectid).</summary>
        public List<Guarant> guarants = new List<Guarant>();
    }

    public partial class Deposit
    {
        /// <summary>Where the deposit is paid out on closing: "card" + card id, or an account number ("" = first account in its currency).</summary>
        public string payout = "";
        public List<StmtLine> opers = new List<StmtLine>();
        /// <summary>Regular top-up recorded when the deposit was opened (null = none).</summary>
        public DepoSchedule schedule;
    }

    public partial class Loan
    {
        public List<StmtLine> opers = new List<StmtLine>();
    }

    /// <summary>A deposit product; currencies are the numeric codes it is offered in.</summary>
    public partial class DepoType
    {
        public string type, name, daysmin, daysmax, interestrate, info, daysadd = "0";
        public long amountaddmin, amountaddmax, amountnewmin, amountnewmax;
        public string canadd = "F", cancloseearly = "F", typeinterest = "2", canaddinterest = "F";
        public List<string> currencies = new List<string>();
    }

    /// <summary>A deposit top-up ("add") or close ("close") waiting for approveDepo.</summary>
    public partial class DepoRequest
    {
        public string id, clientid, kind, depoid, srctype, srcid, srcnumber;
        public long amount;
    }

    public partial class SafeRequest
    {
        public string id, clientid, safeid, datefinish, accountfee, srctype, srcid;
        public long fee;
    }

    /// <summary>One statement line of a deposit or loan; amount negative = outgoing.</summary>
    public partial class StmtLine
    {
        public string date, info;
        public long amount;
    }

    public partial class DepoSchedule
    {
        public string elementschedule, nday, datefinishschedule, cardid2, account2, currency2;
        public long amountadd;
    }

    public partial class Guarant
    {
        public string id, typeid = "9", typename = "Доверенность на сейф", lastname, firstname, middlename, inn = "", docseria = "", docnumber = "";
        public string datefinish, subjectid, info = "", requestid = "";
    }

    public partial class DiscoverDoc
    {
        public string id, typename, datedoc, timedoc, cardname = "", accountname = "", isprint = "1";
        public long amountdoc;
    }
}
