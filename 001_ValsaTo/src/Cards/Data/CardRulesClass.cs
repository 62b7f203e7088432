/*
 * Holds the rules of one card, loaded by a POST to Utils.ReceiverResponse.serverUrl and parsed
 * from JSON into CardRuleClass items. It also sends requests to approve a rule and to create one.
 * Load stores the card id in _cardId, which Parse and RequestCreation then read, so Load must run
 * for the intended card before RequestCreation. A successful load stamps _lastLoaded, and isActual
 * lets a later Load skip the request while the list is recent. Every server reply is checked with
 * ReceiverResponse.ErrorMessage, and a non-empty message goes to App.RootPg.SetWaitPageError.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Collections.ObjectModel;

using Newtonsoft.Json.Linq;

using ValsaTo;



namespace Cards.Data
{
    public class CardRulesClass : ObservableCollection<CardRuleClass>, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Load resets this. Parse sets it to the reply's error message, and Load stamps
        /// _lastLoaded only while it stays empty.
        /// </summary>
        public string errorText { get; set; } = "";

        /// <summary>
        /// This is the freshness window in minutes. With 1, a list loaded 1.9 minutes ago still
        /// counts as actual, because the age truncates to 1, but at 2 minutes it no longer does.
        /// </summary>
        int _ageActualMinutes = 1;

        private long ageLoadedMinutes
        {
            get
            {
                // The long cast drops fractional minutes. While _lastLoaded is still
                // DateTime.MinValue the age is enormous, so a never-loaded list is not actual.
                return (long)DateTime.Now.Subtract(_lastLoaded).TotalMinutes;
            }
        }

        DateTime _lastLoaded = DateTime.MinValue;

        /// <summary>
        /// A change of card id in Load forces a reload.
        /// </summary>
        string _cardId = "";

        public bool isActual
        {
            get
            {
                // Both conditions are needed, so an empty result is fetched again even inside the
                // window.
                return (Count > 0 && ageLoadedMinutes <= _ageActualMinutes);
            }
        }

        public void Parse(string jsonstr)
        {
            // The list is emptied before the error check, so a failed reply leaves no stale rules.
            // Text that is not a JSON object makes JObject.Parse throw to the caller.
            Clear();

            JObject dataobj = (JObject)JObject.Parse(jsonstr);


            errorText = Cards.Utils.ReceiverResponse.ErrorMessage(dataobj);

            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                return;
            }



            // A missing or non-array "rules" member counts as zero rules, not as an error.
            JArray rulesArr = null;
            int ilen = 0; 
            try
            {
                rulesArr = (JArray)dataobj["rules"];
                ilen = rulesArr.Count;
            }
            catch (Exception ex)
            {
                rulesArr = null;
                ilen = 0;
            }


            if (ilen == 0)
                return;

            int i = -1;
            for (i = 0; i < ilen; i++)
            {
                JToken rulerow = rulesArr[i];

                // _currnum keeps the position in the server array, matching the index SetMarked
                // takes. Each rule starts unmarked and carries the current _cardId.
                Add(new CardRuleClass()
                {
                    id = (string)rulerow["id"],
                    name= (string)rulerow["name"],
                    datefirst = (string)rulerow["datefirst"],
                    datelast = (string)rulerow["datelast"],
					cardid = _cardId,
					_ismarked = false,
					_currnum = i
				});

            }
        }
       
        /// <summary>
        /// For example, Load(false, "5") called twice within a minute sends one request, provided
        /// the first call returned at least one rule. Switching to another card id always sends a
        /// request.
        /// </summary>
        public void Load(bool reload = false,  string cardId = "-1")
        {
            errorText = "";

            if (_cardId != cardId)
            {
                reload = true;
                _cardId = cardId;
            }

            if (!reload && isActual)
                return;


            FormUrlEncodedContent post_content = null;

            post_content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string,string>("command", "cardrules"),
                    new KeyValuePair<string,string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string,string>("appdata[method]", "getCardRules"),
                    new KeyValuePair<string,string>("id", _cardId)
                });

            DalroNo.Receiver receiver = new DalroNo.Receiver();

            string returnedrsp = receiver.SendAndReceiveDoc("POST", Utils.ReceiverResponse.serverUrl, "", post_content);

            post_content = null;

            // Parse clears and refills the list and reports errors itself. A failed parse leaves
            // the timestamp unchanged.
            Parse(returnedrsp);

            if (errorText == "")
                _lastLoaded = DateTime.Now;

        }

        public void ResetAllMarked()
        {
            foreach(CardRuleClass crd in this)
            {
                crd.Unmark();
            }
                
            
        }

        /// <summary>
        /// An out-of-range index, for instance one that went stale after a reload, is ignored
        /// rather than throwing.
        /// </summary>
        public void SetMarked(int index, bool marked)
        {
            if (index < 0 || index >= Count)
                return;



            CardRuleClass crd = this[index];

            if (marked)
                crd.Mark();
            else
                crd.Unmark();
        }



        /// <summary>
        /// Sends the OTP and operation id to approveRule without using _cardId. It returns false
        /// and shows the error when the reply has an error message, and true otherwise.
        /// </summary>
        public bool ApproveRequest(string requestId, string approveOtp)
        {

            FormUrlEncodedContent post_content = null;

            post_content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string,string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string,string>("appdata[method]", "approveRule"),
                    new KeyValuePair<string,string>("otp", approveOtp),
                    new KeyValuePair<string,string>("opid", requestId)
                });

            DalroNo.Receiver receiver = new DalroNo.Receiver();

            string returnedrsp = receiver.SendAndReceiveDoc("POST", Utils.ReceiverResponse.serverUrl, "", post_content);

            post_content = null;




            JObject dataobj = (JObject)JObject.Parse(returnedrsp);


            string errMsg = Cards.Utils.ReceiverResponse.ErrorMessage(dataobj);

            if (errMsg != "")
            {
                App.RootPg.SetWaitPageError(errMsg);
                return false;
            }


            return true;

        }


        /// <summary>
        /// Asks addCardRule to add a rule to _cardId for the date range. Each date is sent as a
        /// two-digit day, a two-digit month and a four-digit year joined by dots.
        /// </summary>
        public void RequestCreation(DateTime dateFirst, DateTime dateLast, 
                                    out String vId, out string vNotSms, string countryCode = "", string currCode="")
        {
            // These initial values stay in place on the error path. vNotSms becomes "1" only on
            // success.
            vId = "";
            vNotSms = "0";


            FormUrlEncodedContent post_content = null;


            post_content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string,string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string,string>("appdata[method]", "addCardRule"),
                    new KeyValuePair<string,string>("id", _cardId),
                    new KeyValuePair<string,string>("d1", string.Format("{0:dd.MM.yyyy}",dateFirst)),
                    new KeyValuePair<string,string>("d2", string.Format("{0:dd.MM.yyyy}",dateLast)),
                    new KeyValuePair<string,string>("countrycode", countryCode),
                    new KeyValuePair<string,string>("currcode", currCode),
                    new KeyValuePair<string,string>("versionsms", "1")
                });

            DalroNo.Receiver receiver = new DalroNo.Receiver();

            string returnedrsp = receiver.SendAndReceiveDoc("POST", Utils.ReceiverResponse.serverUrl, "", post_content);

            post_content = null;


            JObject dataobj = (JObject)JObject.Parse(returnedrsp);

            string fullerr = Cards.Utils.ReceiverResponse.ErrorMessage(dataobj);

            if (fullerr != "")
            {
                App.RootPg.SetWaitPageError(fullerr);
                return;
            }


            // If the reply has no "opid", vId ends up null.
            vId = (string)dataobj["opid"];

            vNotSms = "1";
            return;
        }





    }
}
