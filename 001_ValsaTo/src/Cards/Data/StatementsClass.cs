/*
 * Fetches the operations of a statement for an account, optionally narrowed to one card, over a
 * date range, and keeps them for a couple of minutes. Load compares the requested account, card
 * and dates with the last ones used and forces a reload when any differ. It then posts the
 * ClientOperation/showStatementDoc request and passes the reply to Parse. Parse rebuilds the list
 * from the "opers" array and then reads the credit, debet and saldo totals. The load time is
 * recorded only when no error was reported.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Cards.Data;
using Cards.Utils;
using FastReceiver = DalroNo.Receiver;
using System.ComponentModel;

namespace Cards.Data
{
    public class StatementsClass : ObservableCollection<StatementItemClass>, INotifyPropertyChanged
    {
        // =========================================
        private int _ageActualMinutes = 2;
        /// <summary>
        /// Whole minutes since the last successful load, truncated, so 2.9 minutes gives 2.
        /// isActual therefore stays true until a full 3 minutes have passed.
        /// </summary>
        private long ageLoadedMinutes { get { return (long)(DateTime.Now.Subtract(_lastLoaded).TotalMinutes); } }
        private DateTime _lastLoaded = DateTime.MinValue;
        /// <summary>
        /// These fields hold the account, card and date range of the last request. Load uses them
        /// both as the cache key and as the request parameters.
        /// </summary>
        private string _idOfAccount = "";
        private string _idOfCard = "";
        private DateTime _statementDate1 = DateTime.MinValue;
        private DateTime _statementDate2 = DateTime.MaxValue;

        // =========================================
        public bool isActual
        {
            get
            {
                return ((this.Count > 0) && (ageLoadedMinutes <= _ageActualMinutes));
            }
        }

        public string errorText { get; set; } = "";

        // =========================================
        public string currency { get; set; }
        public string credit { get; set; }
        public string debet { get; set; }
        public string saldo { get; set; }

        // =========================================
        private StatementItemClass GetItem(int itemIndex)
        {
            // Returns null instead of throwing for any index outside 0..Count-1.
            if (itemIndex < 0 || itemIndex >= this.Count) return null;
            return this[itemIndex];
        }

        // =========================================
        public void Parse(string jsonstr)
        {
            this.Clear();

            // The totals are reset up front, so an error reply or an empty operation list leaves
            // them null rather than holding the previous statement's figures.
            credit = null;
            debet = null;
            saldo = null;

            JObject parsresult = JObject.Parse(jsonstr);

            errorText = ReceiverResponse.ErrorMessage(parsresult);
            if (errorText != "")
            {
                ValsaTo.App.RootPg.SetWaitPageError(errorText);
                return;
            }

            JArray arr = null;
            int cnt = 0;
            try
            {
                arr = (JArray)parsresult["opers"];
                cnt = arr.Count;
            }
            catch (Exception ex) { arr = null; cnt = 0; }
            // With no operations Parse returns here, so the totals read at the end stay null even
            // if the reply carries them.
            if (cnt == 0) return;

            int row = -1;
            for (row = 0; row < cnt; ++row)
            {
                JToken vt = arr[row];
                // Each element must carry op, pay, card and account objects, and its amount and
                // rest values must be present. If one is missing, an exception is thrown out of
                // Parse, unlike a missing "opers" array, which is caught above.
                JToken jsonop = vt["op"];
                JToken jsonpay = vt["pay"];
                JToken jsoncard = vt["card"];
                JToken jsonaccount = vt["account"];

                // Item currency is not read from the reply. Each item takes whatever the caller
                // set on this collection's currency property before parsing.
                this.Add(new StatementItemClass
                {
                    id = (string)jsonop["id"],
                    opdatetime = (string)jsonop["date"],
                    dst = (string)jsonop["dst"],
                    payamount = ((string)jsonpay["amount"]).Trim(),
                    paycurrency = (string)jsonpay["currency"],
                    cardnumber = (string)jsoncard["number"],
                    productname = (string)jsoncard["productname"],

                    currency = this.currency,
                    date = (string)jsonaccount["date"],
                    amount = ((string)jsonaccount["amount"]).Trim(),
                    rest = ((string)jsonaccount["rest"]).Trim(),
                    _currnum = row,
                });
            }

            credit = (string)parsresult["credit"];
            debet = (string)parsresult["debet"];
            saldo = (string)parsresult["saldo"];
        }

        // =========================================
        public void Load(bool reload = false, string accountid = "", string cardid = "")
        {
            // Passing MinValue and MaxValue sends the earliest and latest representable dates,
            // formatted as day.month.year.
            Load(reload, accountid, cardid, DateTime.MinValue, DateTime.MaxValue);
        }

        public void Load(bool reload, string accountid, string cardid, DateTime d1, DateTime d2)
        {
            // Any change of account, card or dates forces a reload. The new values are recorded
            // before the request, so a cached list for other parameters is not returned.
            if (_idOfAccount != accountid || _idOfCard != cardid || _statementDate1 != d1 || _statementDate2 != d2)
            {
                reload = true;
                _idOfAccount = accountid;
                _idOfCard = cardid;
                _statementDate1 = d1;
                _statementDate2 = d2;
            }

            if (!reload && isActual)
            {
                return;
            }

            FormUrlEncodedContent content = null;
            // An empty card id requests an account-wide statement; otherwise card[id] is added to
            // the same fields.
            if (_idOfCard == "")
            {
                content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("cmd", "stmtview"),
                    new KeyValuePair<string, string>("account[id]", _idOfAccount),
                    new KeyValuePair<string, string>("date[first]", String.Format("{0:dd.MM.yyyy}", _statementDate1.Date)),
                    new KeyValuePair<string, string>("date[last]", String.Format("{0:dd.MM.yyyy}", _statementDate2.Date)),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientOperation"),
                    new KeyValuePair<string, string>("appdata[method]", "showStatementDoc"),
                });
            }
            else
            {
                content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("cmd", "stmtview"),
                    new KeyValuePair<string, string>("account[id]", _idOfAccount),
                    new KeyValuePair<string, string>("card[id]", _idOfCard),
                    new KeyValuePair<string, string>("date[first]", String.Format("{0:dd.MM.yyyy}", _statementDate1.Date)),
                    new KeyValuePair<string, string>("date[last]", String.Format("{0:dd.MM.yyyy}", _statementDate2.Date)),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientOperation"),
                    new KeyValuePair<string, string>("appdata[method]", "showStatementDoc"),
                });
            }

            FastReceiver _fpReceiver = new FastReceiver();
            string jsonstr = _fpReceiver.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", content);
            content = null;

            this.Parse(jsonstr);

            // A failed request leaves _lastLoaded unchanged and the list empty, so the next Load
            // with the same parameters goes to the server again.
            if (errorText == "")
            {
                _lastLoaded = DateTime.Now;
            }
        }

    } //class

}
