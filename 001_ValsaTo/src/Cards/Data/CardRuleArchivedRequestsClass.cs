/*
 * Holds the archived rule requests of one card at a time, fetched from the server. Load posts the
 * card id, Parse rebuilds the list from the reply's "rules" array, and a 15-second freshness
 * window lets repeated calls for the same card skip the network. Asking for a different card
 * always forces a fetch.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Net.Http;

using ValsaTo;
using DalroNo;
using Cards.Utils;
using System.Collections.Generic;

namespace Cards.Data
{
    public class CardRuleArchivedRequestsClass : ObservableCollection<CardRuleRequestInfoClass>, INotifyPropertyChanged
    {
        public string errorText { get; set; } = "";
        private int _ageActualSeconds = 15;

        private DateTime _lastLoaded = DateTime.MinValue;
        /// <summary>
        /// Starts empty while Load's default card id is "-1", so the first Load always differs and
        /// fetches.
        /// </summary>
        private string _cardId = "";

        private long ageLoadedSeconds
        {
            get { return (long)DateTime.Now.Subtract(_lastLoaded).TotalSeconds; }
        }

        public bool isActual
        {
            get
            {
                if (Count <= 0 || ageLoadedSeconds > _ageActualSeconds)
                {
                    return false;
                }
                else
                    return true;
            }
        }

        public CardRuleArchivedRequestsClass() : base()
        {
        }

        //--------------------------------------
        public void Parse(string jsonstr)
        {
            // Clearing first leaves the list empty on a server error or on a reply without rules.
            this.Clear();

            JObject jsonObject = JObject.Parse(jsonstr);
            //--Check error
            errorText = ReceiverResponse.ErrorMessage(jsonObject);
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                return;
            }

            JArray thelist = null;
            int itemsCount = 0;

            try
            {
                // A missing or non-array "rules" value is caught below and treated as zero rules.
                thelist = (JArray)jsonObject["rules"];
                itemsCount = thelist.Count;
            }
            catch (Exception)
            {
                thelist = null;
                itemsCount = 0;
            }

            if (itemsCount == 0)
            {
                return;
            }

            int i = -1;
            for (i = 0; i < itemsCount; i++)
            {
                JToken currToken = thelist[i];

                Add(new CardRuleRequestInfoClass
                {
                    opdate = StrUtilsClass.JsonNvlStr(currToken, "opdate", "01.01.1900"),
                    optime = StrUtilsClass.JsonNvlStr(currToken, "optime", "00:00:00"),

                    rulename = (string)currToken["rulename"],
                    datefirst = (string)currToken["datefirst"],
                    datelast = (string)currToken["datelast"],

                    statcode = (string)currToken["statcode"],
                    
                    stattext = (string)currToken["stattext"],

                    _currnum = i
                });

            }

        }

        //--------------------------------------
        //--------------------------------------
        public void Load(Boolean reload = false, string cardId = "-1")
        {
            // A change of card forces reload. After Load(false, "42"), a second Load(false, "42")
            // within 15 seconds with items present returns early, but Load(false, "7") fetches.
            if ( _cardId != cardId)
            {
                reload = true;
                _cardId = cardId;
            }
            if (!reload && isActual) { return; }

            //-- Request
            FormUrlEncodedContent formcontent = null;

            formcontent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("command", "rulearchive"),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string, string>("appdata[method]", "getRulesArchive"),
                    new KeyValuePair<string, string>("id", _cardId)
                });


            Receiver response0 = new Receiver();
            string resp0 = response0.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formcontent);
            formcontent = null;
            Parse(resp0);

            // Only an error-free reply refreshes the timestamp; an empty one still leaves isActual
            // false.
            if (errorText == "")
            {
                _lastLoaded = DateTime.Now;
            }

        }


    }
}
