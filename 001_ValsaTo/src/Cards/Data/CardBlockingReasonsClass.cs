/*
 * Caches the list of card blocking reasons fetched from the server and converts it into
 * SprItemClass rows for selection lists. Load posts the request and Parse refills the collection
 * from the reasons array. The load time is kept, so repeat calls within the hour-based window
 * reuse the cached rows. AssignTo and AsSprCollection both go through Load, so building a list may
 * trigger a blocking server call.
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
    public class CardBlockingReasonsClass : ObservableCollection<CardBlockingReasonClass>, INotifyPropertyChanged
    {
        public string errorText { get; set; } = "";
        private int _ageActualHours = 1;
        private DateTime _lastLoaded = DateTime.MinValue;
        private long ageLoadedHours
        {
            // Truncated whole hours. With the one-hour limit, rows loaded 1.5 hours ago still
            // count as current; at 2 hours they do not.
            get { return (long)DateTime.Now.Subtract(_lastLoaded).TotalHours; }
        }
        public bool isActual
        {
            get { return ( this.Count > 0 && !( ageLoadedHours > _ageActualHours ) ); }
        }

        public void Parse(string jsonstr)
        {
            Clear();
            JObject jo = JObject.Parse(jsonstr);
            errorText = ReceiverResponse.ErrorMessage(jo);
            if (errorText != "")
            {
                App.RootPg.SetWaitPageError(errorText);
                return;
            }
            JArray rows = null;
            int i, rowCount = 0;
            try
            {
                // A missing reasons key or a non-array value ends in the catch and yields an empty
                // list.
                rows = (JArray)jo["reasons"];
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
                Add(new CardBlockingReasonClass
                {
                    id = (string)jrow["id"],
                    text = (string)jrow["text"],

                    _currnum = i
                });
            }
        }

        public void Load( bool reload = false )
        {
            if (!reload && this.isActual)
            {
                return;
            }

            HttpContent reqcontent = null;
            // Unlike the account request, this form uses the key cmd and sends no reload flag.
            reqcontent = new FormUrlEncodedContent(new[]{
                            new KeyValuePair<string, string>("cmd", "cardlockreasons"),
                            new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                            new KeyValuePair<string, string>("appdata[method]", "cardLockReasons")
                        });
            Receiver _rcvr = new Receiver();
            string retJSON = _rcvr.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", reqcontent);
            reqcontent = null;
            Parse(retJSON);
            // Stamped only on success, so after an error reply the next Load retries.
            if (errorText == "")
            {
                _lastLoaded = DateTime.Now;
            }
            return;
        }

        /// <summary>
        /// Appends to the caller's collection without clearing it, so two calls on the same target
        /// list every reason twice. _currnum carries over as _currnumber.
        /// </summary>
        public void AssignTo(ObservableCollection<DalroNo.SprItemClass> sprCollection)
        {
            this.Load();
            foreach (CardBlockingReasonClass r in this)
            {
                sprCollection.Add(new DalroNo.SprItemClass { 
                    _currnumber = r._currnum, 
                    id = r.id, 
                    name = r.text });
            }
        }
        public ObservableCollection<DalroNo.SprItemClass> AsSprCollection() {
            ObservableCollection<DalroNo.SprItemClass> rc = new ObservableCollection<DalroNo.SprItemClass>();
            this.AssignTo(rc);
            return rc;
        }
    }
}
