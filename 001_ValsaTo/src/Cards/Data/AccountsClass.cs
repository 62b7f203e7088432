/*
 * Keeps the client's account list as an observable collection that refills itself from the server
 * when needed. Load posts a form request for either open or closed accounts and hands the JSON
 * reply to Parse. It stamps _lastLoaded only when no error came back, and isActual then lets later
 * Load calls skip the round trip. GetAccountByNumber goes through Load first, so a lookup may
 * trigger a blocking server call. The open or closed mode is shared state: the mode requested last
 * decides what the list holds and what the next lookup searches.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalroNo;
using Cards.Utils;
using ValsaTo;

namespace Cards.Data
{
    public class AccountsClass : ObservableCollection<AccountItemClass>, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by each Parse. Empty means the last reply carried no error, and Load checks this
        /// before stamping the load time.
        /// </summary>
        public string errorText { get; set; } = "";
        private int _ageActualMinutes = 1;
        private DateTime _lastLoaded = DateTime.MinValue;
        private bool _closedAccounts;
        private long ageLoadedMinutes
        {
            // Whole minutes since the last successful load, truncated by the cast. While
            // _lastLoaded still holds its initial minimum, this is huge.
            get { return (long)DateTime.Now.Subtract(_lastLoaded).TotalMinutes; }
        }
        public bool isActual
        {
            // An empty list never counts as current. With the one-minute limit, data loaded 1.9
            // minutes ago gives an age of 1, which is not above 1, so it is current. At 2.0
            // minutes it is stale.
            get { return ( this.Count > 0 && !( ageLoadedMinutes > _ageActualMinutes ) ); }
        }

        /// <summary>
        /// Returns null rather than throwing for an index outside 0..Count-1.
        /// </summary>
        private AccountItemClass GetAccount(int accountIndex ) {
            if (accountIndex < 0 || accountIndex >= this.Count ) {
                return null;
            } 
            return this[accountIndex];
        }
        public AccountItemClass GetAccountByNumber(string accountNumber)
        {
            if (accountNumber == null || accountNumber == "") {
                return null;
            }
            // Passes the current open or closed mode, so a lookup never switches lists. The
            // request goes out only when the list is stale or empty.
            Load(false, _closedAccounts);
            foreach (AccountItemClass acc in this) {
                // Exact string comparison. If numbers repeat, the earliest row wins.
                if (acc.number == accountNumber) {
                    return acc;
                }
            }
            return null;
        }

        public void Parse(string jsonstr)
        {
            // Clearing first means an error reply, or a reply without accounts, leaves the list
            // empty, so isActual is false afterwards.
            Clear();
            JObject jo = JObject.Parse(jsonstr);
            errorText = ReceiverResponse.ErrorMessage(jo);
            if (errorText != "" )
            {
                App.RootPg.SetWaitPageError(errorText);
                return;
            }
            JArray rows = null;
            int i, rowCount = 0;
            // A missing accounts key makes rows null, so Count throws; a non-array value fails the
            // cast. Both land in the catch and count as no rows.
            try {
                rows = (JArray)jo["accounts"];
                rowCount = rows.Count;
            }
            catch (Exception e) {
                rows = null;
                rowCount = 0;
            }
            if ( rowCount == 0 ) {
                return;
            }

            for ( i = 0; i < rowCount; i++)
            {
                JToken jrow = rows[i];
                string cardlst = "";
                // Joins the row's cards entries with newlines, so two numbers become two lines and
                // an empty array gives an empty string.
                foreach ( var cardNumber in jrow["cards"] )
                {
                    if ( cardlst == "" ) {
                        cardlst = (string)cardNumber;
                    }
                    else
                    { 
                        cardlst = cardlst + "\n" + (string)cardNumber;
                    }
                }

                // Rows loaded in closed mode get statcode_isactive false, and _currnum records the
                // row's position in the reply.
                Add(new AccountItemClass
                {
                    id = StrUtilsClass.JsonNvlStr(jrow, "id", ""),
                    number = StrUtilsClass.JsonNvlStr(jrow, "number", ""),
                    curriso = StrUtilsClass.JsonNvlStr(jrow, "curriso", ""),
                    currnbu = StrUtilsClass.JsonNvlStr(jrow, "currnbu", ""),
                    name = StrUtilsClass.JsonNvlStr(jrow, "name", ""),
                    date = StrUtilsClass.JsonNvlStr(jrow, "date", "01.01.1900"),
                    time = StrUtilsClass.JsonNvlStr(jrow, "time", "00:00:00"),
                    rest = StrUtilsClass.JsonNvlStr(jrow, "rest", "0"),
                    iban = StrUtilsClass.JsonNvlStr(jrow, "iban", ""),
                    pcdate = StrUtilsClass.JsonNvlStr(jrow, "pcdate", "01.01.1900"),
                    pctime = StrUtilsClass.JsonNvlStr(jrow, "pctime", "00:00:00"),
                    pcrest = StrUtilsClass.JsonNvlStr(jrow, "pcrest", "0"),
                    deviceid = StrUtilsClass.JsonNvlStr(jrow, "deviceid", ""),
                    debetable = StrUtilsClass.JsonNvlStr(jrow, "debetable", ""),
                    creditable = StrUtilsClass.JsonNvlStr(jrow, "creditable", ""),
                    temporary = StrUtilsClass.JsonNvlStr(jrow, "temporary", ""),
                    oinrb24 = StrUtilsClass.JsonNvlStr(jrow, "openrb24", ""),
                    clinrb24 = StrUtilsClass.JsonNvlStr(jrow, "closerb24", ""),
                    overexists = StrUtilsClass.JsonNvlStr(jrow, "hasover", ""),
                    cards = cardlst,
                    statcode_isactive = !_closedAccounts,

                    _currnum = i
                });
            }
        }

        public void Load(bool reload = false,bool closed = false)
        {
            // Switching between open and closed accounts forces a reload and records the new mode
            // before the freshness check.
            if ( _closedAccounts != closed ) {
                reload = true;
                _closedAccounts = closed;
            }
            if ( !reload && this.isActual ) {
                return;
            }

            HttpContent reqcontent = null;
            if ( _closedAccounts ) {
                reqcontent = new FormUrlEncodedContent(new[]{
                            new KeyValuePair<string, string>("command", "accountsclosed"),
                            new KeyValuePair<string, string>("reload", "1"),
                            new KeyValuePair<string, string>("appdata[controller]", "ClientAccount"),
                            new KeyValuePair<string, string>("appdata[method]", "getClientDataAccountClosed")
                });
            }
            else { 
                reqcontent = new FormUrlEncodedContent(new[]{
                            new KeyValuePair<string, string>("command", "accounts"),
                            new KeyValuePair<string, string>("reload", "1"),
                            new KeyValuePair<string, string>("appdata[controller]", "ClientAccount"),
                            new KeyValuePair<string, string>("appdata[method]", "getClientDataAccount")
                });
            }
            Receiver _rcvr = new Receiver();
            string retJSON = _rcvr.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", reqcontent);
            reqcontent = null;
            Parse(retJSON);
            // The timestamp moves only on success, so the next Load after an error tries again. A
            // successful but empty reply is stamped too, yet isActual stays false because Count is
            // zero.
            if (errorText == "")
            {
                _lastLoaded = DateTime.Now;
            }
            return;
        } // Load
    }
}
