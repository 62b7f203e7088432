/*
 * Caches the archived credit-limit requests of one card at a time. Load posts the card id, and
 * Parse rebuilds the collection from the rules array of the reply. A fifteen-second window lets
 * repeated Load calls for the same card reuse the rows. The cached card id and load time are
 * shared state: asking for a different card bypasses the freshness check.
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
using ValsaTo;

namespace Cards.Data
{
    public class CardCreditLimitArchivedRequestsClass : ObservableCollection<CardCreditLimitArchivedRequestClass>, INotifyPropertyChanged
    {
        public string errorText { get; set; } = "";
        private int _ageActualSeconds = 15;
        private DateTime _lastLoaded = DateTime.MinValue;
        private string _cardId = "";
        private long ageLoadedSeconds
        {
            get { return (long)DateTime.Now.Subtract(_lastLoaded).TotalSeconds; }
        }
        public bool isActual
        {
            // Seconds are truncated, so rows stay current until 16 whole seconds have passed. An
            // empty list is never current.
            get { return (this.Count > 0 && !(ageLoadedSeconds > _ageActualSeconds)); }
        }

        public void Parse(string jsonstr)
        {
            Clear();
            JObject jo = JObject.Parse(jsonstr);
            errorText = Cards.Utils.ReceiverResponse.ErrorMessage(jo);
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                return;
            }
            JArray rows = null;
            int i, rowCount = 0;
            try
            {
                // The rows come under the rules key. If that key is missing or is not an array,
                // the catch leaves the list empty.
                rows = (JArray)jo["rules"];
                rowCount = rows.Count;
            }
            catch (Exception e)
            {
                rows = null;
                rowCount = 0;
            }

            if (rowCount == 0)
            {
                return;
            }

            for (i = 0; i < rowCount; i++)
            {
                JToken jrow = rows[i];
                Add(new CardCreditLimitArchivedRequestClass
                {
                    opdate = (string)jrow["opdate"],
                    optime = (string)jrow["optime"],
                    rulename = (string)jrow["rulename"],
                    statcode = (string)jrow["statcode"],
                    stattext = (string)jrow["stattext"],

                    _currnum = i
                });
            }
        }

        public void Load(bool reload = false, string cardId = "-1")
        {
            // Only one card is cached, so calling for card A, then B, then A again reloads each
            // time. The default -1 is sent as it is.
            if ( this._cardId != cardId )
            {
                reload = true;
                this._cardId = cardId;
            }
            if (!reload && this.isActual)
            {
                return;
            }

            HttpContent reqcontent = null;
            reqcontent = new FormUrlEncodedContent(new[]{
                            new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                            new KeyValuePair<string, string>("appdata[method]", "getCreditLimitArchive"),
                            new KeyValuePair<string, string>("id", this._cardId ),
            });
            Receiver _rcvr = new Receiver();
            string retJSON = _rcvr.SendAndReceiveDoc("POST", Cards.Utils.ReceiverResponse.serverUrl, "", reqcontent);
            reqcontent = null;
            Parse(retJSON);
            // The timestamp moves only on success. Parse also cleared the list on an error, so the
            // next call reloads.
            if (errorText == "")
            {
                _lastLoaded = DateTime.Now;
            }
            return;
        }
    }
}
