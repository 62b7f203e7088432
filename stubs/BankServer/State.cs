// Stands in for the bank's back-office data: the in-memory state of the bank server stand-in,
// seeded from seed.json. Field names are the wire keys the app reads, so J.Str(item) is the reply
// item; amounts are long minor units (kopecks), dates dd.MM.yyyy strings.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace BankServer
{
    public partial class BankState
    {
        public List<Client> Clients = new List<Client>();
        public List<Division> Divisions = new List<Division>();
        public List<InfoRequest> InfoRequests = new List<InfoRequest>();
        public List<Session> Sessions = new List<Session>();
        public List<Otp> Otps = new List<Otp>();
        public List<Mail> Outbox = new List<Mail>();
        public int LastId = 1000;

        public static BankState Load(string file) => JsonConvert.DeserializeObject<BankState>(File.ReadAllText(file));

        /// <summary>A new unique id (digits), for requests, operations, sessions' records...</summary>
        public string NewId() => (++LastId).ToString();

        public Client ClientById(string id) => Clients.FirstOrDefault(c => c.id == id);

        public Client ClientByLogin(string login) => Clients.FirstOrDefault(c => c.login != "" && string.Equals(c.login, login, System.StringComparison.OrdinalIgnoreCase));

        /// <summary>Clients whose phone has the same last 9 digits ("+380501234567", "050 123 45 67" and "0501234567" match).</summary>
        public List<Client> ClientsByPhone(string phone)
        {
            string p = PhoneKey(phone);
            return p.Length < 9 ? new List<Client>() : Clients.Where(c => PhoneKey(c.phone) == p).ToList();
        }

        public static string PhoneKey(string phone)
        {
            string d = new string((phone ?? "").Where(char.IsDigit).ToArray());
            return d.Length > 9 ? d.Substring(d.Length - 9) : d;
        }
    }

    public partial class Client
    {
        public string id, login, password, lastname, firstname, middlename, phone, inn;
        /// <summary>"1" active; anything else is refused.</summary>
        public string statuscode = "1";
        /// <summary>"1" first activation still needed (getstartcode + activationApp).</summary>
        public string isactivate = "0";
        /// <summary>"1" for the demo client: its SMS code is always 123456.</summary>
        public string demo = "0";
        public long autolimit, debtamount;
        public string ismanydevices = "0", smscode = "", dateident = "";
        public List<Card> cards = new List<Card>();
        public List<Account> accounts = new List<Account>();
        public List<Deposit> deposits = new List<Deposit>();
        public List<Loan> loans = new List<Loan>();
        public List<SafeBox> safes = new List<SafeBox>();
        public List<Template> templates = new List<Template>();
        public List<Operation> operations = new List<Operation>();
        /// <summary>Payments created but not yet executed (PaymentBasket).</summary>
        public List<Operation> basket = new List<Operation>();
        public List<Message> messages = new List<Message>();
        /// <summary>Client/accessClientProfileMB key/value store.</summary>
        public Dictionary<string, string> profile = new Dictionary<string, string>();

        public string Fio => lastname + " " + firstname + " " + middlename;
        public Account AccountById(string accid) => accounts.FirstOrDefault(a => a.id == accid);
    }

    /// <summary>A card; its balance is the rest of its account (accountid).</summary>
    public partial class Card
    {
        public string id, number, fullnumber, accountid, accountnum, curriso, currnbu, expdate, name, docnum, docdate, productname;
        public string additional = "0", chargeable = "0", isvirtual = "0", ishavecvv = "0", iszp = "0", mbwork = "1";
        /// <summary>"2" active, "0" blocked, "1" closed.</summary>
        public string statcode = "2", stattext = "";
        public long debt, amountmin, amounthold, amountother, overamount;
        public string productid = "", deviceid = "", overdraft = "0", debetable = "1", creditable = "1", iban = "";
        public string limitexists = "0", limitperiod = "0", limitfinish = "";
        public long limitcashamount, limitcashcount, limitposamount, limitposcount;
        public string overdate = "", overfindate = "";
        public string openrb24 = "0", closerb24 = "0", hasover = "0", overrb24 = "0", procrest = "0", mustproc = "0";
    }

    public partial class Account
    {
        public string id, number, iban, curriso, currnbu, name;
        public long rest;
        public string deviceid = "", debetable = "1", creditable = "1", temporary = "0", openrb24 = "0", closerb24 = "0", hasover = "0";
        /// <summary>"1" closed; date is then the closing date.</summary>
        public string closed = "0", date = "";
    }

    public partial class Deposit
    {
        public string id, expdate, docnum, docdate, name, curriso, altcurrnbu, intrstrate, info;
        public long amount, amountaddmin, amountaddmax;
        public string branchaddress = "", branchnumber = "", accnum = "", destination = "";
        public string canadd = "T", canclose = "2", canextend = "0", cname = "", tname = "", openrb24 = "0", vip = "0";
        public string closed = "0";
    }

    /// <summary>A loan (ClientCredit).</summary>
    public partial class Loan
    {
        public string id, expdate, curriso, docnum, docdate, intrstrate, info;
        public long amount;
        public string closed = "0";
    }

    public partial class SafeBox
    {
        public string id, datefinish, ndoc, datestart, info, num, expdateguarant, divisionname, divisionaddress;
    }

    /// <summary>A saved payment (ClientOperationMB/getPaymentsForPayData row).</summary>
    public partial class Template
    {
        public string id, namerec, countoper;
        public long amountpay;
        public string serviceid, elementserviceid, variantpayid, isschedule = "0", currency;
        public string worktrendid, nameworktrend, subworktrendid, namesubworktrend, pictureworktrend, emblemasubworktrend;
        public string typepaymentname, identpayer, dateoper;
    }

    /// <summary>An operation or a basket payment; cardid/accountid tie it to the source.</summary>
    public partial class Operation
    {
        public string id, sid = "", eid = "", date, time, srcnumber, srcname, dstextinfo = "", dstinfo = "", currency;
        public long amount, fee;
        public string statcode, stattext, typepaymentname = "", identpayer = "";
        public string cardid = "", accountid = "";
    }

    /// <summary>A bank message; text is plain UTF-8 (getMessages sends it hex-encoded as subtext).</summary>
    public partial class Message
    {
        public string id, date, time, subj, type = "0", read = "", importance = "0", text;
    }

    /// <summary>A branch where a card can be picked up (Main/getDivisions).</summary>
    public partial class Division
    {
        public string id, address, name;
    }

    /// <summary>A "become a client" request (Client/addInfoClientRequest).</summary>
    public partial class InfoRequest
    {
        public string id, phone, lastname, firstname, middlename, approved = "0";
    }

    /// <summary>A login: state "sms" until Main/sms_verification, then "active"; removed on logout.</summary>
    public partial class Session
    {
        public string ticket, clientid, state, timevalue;
    }

    /// <summary>An SMS code issued for (purpose, reference), e.g. ("login", ticket).</summary>
    public partial class Otp
    {
        public string purpose, reference, phone, code;
    }

    /// <summary>A document the server "e-mailed" (printSend... calls).</summary>
    public partial class Mail
    {
        public string clientid, to, document;
    }
}
