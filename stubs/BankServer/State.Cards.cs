// Stands in for the bank's back-office data of the cards section: card security rules, SMS-info
// phones, the reference lists the card pages pick from (currencies,
// block reasons, countries, service fees) and the acquirer's card-to-card top-ups.
using System.Collections.Generic;

namespace BankServer
{
    public partial class BankState
    {
        /// <summary>Currencies: all for Client/getCurrData, card = "1" for ClientCard/getCurrList; rate = UAH kopecks per unit.</summary>
        public List<CardCurrency> CardCurrencies = new List<CardCurrency>();
        public List<CardLockReason> CardLockReasons = new List<CardLockReason>();
        public List<RuleCountry> RuleCountries = new List<RuleCountry>();
        /// <summary>getFeeOther tariffs: typefee → fee in UAH kopecks.</summary>
        public Dictionary<string, long> CardServiceFees = new Dictionary<string, long>();
        public List<P2PTransfer> P2PTransfers = new List<P2PTransfer>();
    }

    public partial class Client
    {
        public List<CardRule> cardrules = new List<CardRule>();
        /// <summary>Phones that get the card's SMS; name is the phone (0XXXXXXXXX).</summary>
        public List<CardRule> cardsms = new List<CardRule>();
    }

    public partial class ClientRequest
    {
        /// <summary>The card a card-section request is about ("" otherwise).</summary>
        public string cardid = "";
    }

    public partial class Operation
    {
        /// <summary>"1": money came in to cardid/accountid (statement credit); otherwise it went out.</summary>
        public string incoming = "0";
    }

    public partial class Session
    {
        /// <summary>Merchant key handed out by Payment/getMerchantTranserFromCard for this session.</summary>
        public string p2pkey = "";
    }

    public partial class CardCurrency
    {
        public string nbu, iso, name, card = "0";
        public long rate = 100;
    }

    public partial class CardLockReason
    {
        public string id, text;
    }

    public partial class RuleCountry
    {
        public string code, name;
    }

    /// <summary>A security rule or an SMS-info phone of one card.</summary>
    public partial class CardRule
    {
        public string id, cardid, name, datefirst, datelast;
    }

    /// <summary>An acquirer transaction: created (StartPaymentCreateP2P), registered (createPaymentP2P), paid on the acquirer's page.</summary>
    public partial class P2PTransfer
    {
        public string id, clientid, cardid = "", desc, url_ok, url_bad, status = "created", sender = "";
        public long amount;
    }
}
