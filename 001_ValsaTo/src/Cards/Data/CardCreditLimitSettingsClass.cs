/*
 * Holds a card's credit-limit rules with per-item marking, and sends the request that creates a
 * new limit. ResetAllMarked and SetMarked pass marking on to each item's Mark and Unmark.
 * RequestCreation talks to the server directly and leaves the collection unchanged.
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
	public class CardCreditLimitSettingsClass : ObservableCollection<CardCreditLimitSettingClass>, INotifyPropertyChanged
    {
        public string errorText { get; set; } = "";
        private int _ageActualMinutes = 1;
        private DateTime _lastLoaded = DateTime.MinValue;
        private long ageLoadedMinutes
        {
            get { return (long)DateTime.Now.Subtract(_lastLoaded).TotalMinutes; }
        }
        public bool isActual
        {
            // Truncated minutes: with the one-minute limit the list counts as current until two
            // whole minutes pass, and never when it is empty.
            get { return ( this.Count > 0 && !( ageLoadedMinutes > _ageActualMinutes ) ); }
        }

        public void ResetAllMarked()
        {
            foreach( CardCreditLimitSettingClass limit in this )
            {
                limit.Unmark();
            }
        }
        public void SetMarked( int index , bool marked )
        {
            // Out-of-range indexes are ignored rather than throwing.
            if ( index < 0 || index >= this.Count ) 
            {
                return;
            }
            if ( marked )
            {
                this[ index ].Mark();
            }
            else
            {
                this[ index ].Unmark();
            }
        }

        public void RequestCreation( string card_id , out string vId , out string vNotSms )
        { // формирование запроса на новый лимит
            // Both out values are set first. On an error reply the caller gets an empty id and
            // "0"; vNotSms becomes "1" only after a successful reply.
            vId = "";
            vNotSms = "0";
            HttpContent reqcontent = null;
            reqcontent = new FormUrlEncodedContent(new[]{
                            new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                            new KeyValuePair<string, string>("appdata[method]", "addCardCreditLimit"),
                            new KeyValuePair<string, string>("typerequestid", "0"),
                            new KeyValuePair<string, string>("id", card_id ),
                            new KeyValuePair<string, string>("versionsms", "1"),
            });
            Receiver _rcvr = new Receiver();
            string retJSON = _rcvr.SendAndReceiveDoc("POST", Cards.Utils.ReceiverResponse.serverUrl, "", reqcontent);
            reqcontent = null;

            JObject jo = JObject.Parse(retJSON);
            string errtxt = Cards.Utils.ReceiverResponse.ErrorMessage(jo);
            if (errtxt != "")
            {
                App.RootPg.SetWaitPageError(errtxt);
                return;
            }
            // opid from the reply becomes the request id. A reply without opid leaves vId null.
            vId = (string)jo["opid"];
            vNotSms = "1";
        }
	}
}
