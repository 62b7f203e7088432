// Stands in for the bank's back-office data on payments: the catalogue of service providers (with
// the fields each provider's form asks for and its customers' personal accounts), payment groups,
// regions and cities, the open payment-form sessions, and per client the payment addresses,
// debts, favourite payments and regular payments (schedules).
using System.Collections.Generic;

namespace BankServer
{
    public partial class BankState
    {
        public List<PayService> PayServices = new List<PayService>();
        /// <summary>Payment groups (worktrends): id, name, emblema.</summary>
        public List<PayGroup> PayGroups = new List<PayGroup>();
        public List<PayRegion> PayRegions = new List<PayRegion>();
        /// <summary>PaymentSchedule/scheduleTypes: id, name, dow, dom.</summary>
        public List<ScheduleType> ScheduleTypes = new List<ScheduleType>();
        /// <summary>Open Payment/startPayment sessions; not part of the seed.</summary>
        public List<PaySession> PaySessions = new List<PaySession>();
    }

    public partial class Client
    {
        public List<PayAddress> addresses = new List<PayAddress>();
        /// <summary>Debts to pay (ClientOperation/getClientDebtData).</summary>
        public List<Debt> debts = new List<Debt>();
        /// <summary>Favourite payments (ClientMenuPayment).</summary>
        public List<MenuPayment> menupayments = new List<MenuPayment>();
        /// <summary>Regular payments (ClientOperationMB/getSchedsData).</summary>
        public List<Schedule> schedules = new List<Schedule>();
    }

    public partial class Operation
    {
        /// <summary>Service variant and the form's field values ("tag=value"), for copying the payment.</summary>
        public string vid = "";
        public List<string> content = new List<string>();
        /// <summary>Account id (of any client) credited when the payment is executed; "" = the money leaves the bank.</summary>
        public string dstaccountid = "";
        /// <summary>The payment address it was made for (getPaymentsForPayData addressid).</summary>
        public string addressid = "";
    }

    public partial class Template
    {
        public string addressid = "";
        /// <summary>The last operation it was made from (repeat copies it).</summary>
        public string operid = "";
    }

    /// <summary>A service provider. typepayment "mobile" (phone top-up, by phone prefix), "paymentLs"
    /// (personal account) or "payment" (the server-driven form: fields, then amount, fee, register).</summary>
    public partial class PayService
    {
        public string sid, eid, vid = "1", name, vname = "", worktrendid, typepayment = "payment";
        public string paramname = "", paramvalue = "", emblema = "", regionid = "";
        /// <summary>Recipient requisites written into the operation's dstinfo.</summary>
        public string recname, reciban = "", recmfo = "";
        /// <summary>Fee: feepct hundredths of a percent of the amount, at least feemin (minor units).</summary>
        public long feemin, feepct;
        public long amountmin = 100, amountmax = 5000000;
        /// <summary>Mobile: phone prefixes (0XX) this operator serves.</summary>
        public List<string> prefixes = new List<string>();
        /// <summary>Personal-account label, prompt and example (paymentLs, and the form's first field).</summary>
        public string lsname = "", lswelcome = "", lsexample = "";
        /// <summary>The form's first step: what identifies the payer.</summary>
        public List<PayField> fields = new List<PayField>();
        /// <summary>Customers' personal accounts known to the provider, with what they owe.</summary>
        public List<PayAccount> accounts = new List<PayAccount>();
    }

    public partial class PayField
    {
        public string tag, prompt, type = "text", pragma = "", minlen = "", maxlen = "";
    }

    public partial class PayAccount
    {
        public string ls, payer, address = "";
        public long debt;
    }

    public partial class PayGroup
    {
        public string id, name, emblema = "";
    }

    public partial class PayRegion
    {
        public string id, name, iscity = "0";
        public List<PayCity> cities = new List<PayCity>();
    }

    public partial class PayCity
    {
        public string id, name;
    }

    public partial class ScheduleType
    {
        public string id, name, dow = "0", dom = "0";
    }

    /// <summary>A payment form being filled in (Payment/startPayment … registerPayment).</summary>
    public partial class PaySession
    {
        public string id, clientid, sid, eid, vid, srctype, srcid, addressid = "", step = "1", next = "verify";
        /// <summary>Entered values by tag.</summary>
        public Dictionary<string, string> values = new Dictionary<string, string>();
        public long amount, fee;
        public string payid = "";
    }

    public partial class PayAddress
    {
        public string id, regionid, cityid, city, address, lastname, firstname, middlename;
    }

    public partial class Debt
    {
        public string id, docnum, docdate, debtname, currnbu = "980", curriso = "UAH", accountrec;
        public long amount;
    }

    public partial class MenuPayment
    {
        public string sid, eid, vid, name, paramname = "", paramvalue = "";
    }

    /// <summary>A regular payment: the payment it makes (op, a basket-style operation) and when.</summary>
    public partial class Schedule
    {
        public string id, date, time, shid, shname, shdow = "", shdom = "", shuntil = "", shdate = "", shtime = "09:00:00";
        public string statcode = "230", stattext = "Активен", shreason = "", shactions = "DE", shenablecredit = "0";
        public string shscrid2 = "", shscracc2 = "", shscrcurr2 = "";
        public Operation op;
    }
}
