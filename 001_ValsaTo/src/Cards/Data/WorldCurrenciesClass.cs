/*
 * Keeps the reference list of currencies returned by the ClientCard/getRuleCurrency request and
 * reuses it for about 20 hours. Load returns early while the list is actual and reload is false;
 * otherwise it posts the request. Parse clears the list and fills it from the "currencys" array,
 * with code as id, name as name and array index as row number. A reply without error records the
 * load time.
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
using SprCollType = System.Collections.ObjectModel.ObservableCollection<DalroNo.SprItemClass>;

namespace Cards.Data
{
    public class WorldCurrenciesClass : ObservableCollection<DalroNo.SprItemClass>
    {
        // =========================================
        private int _ageActualHours = 20;
        private long ageLoadedHours { get { return (long)(DateTime.Now.Subtract(_lastLoaded).TotalHours); } }
        private DateTime _lastLoaded = DateTime.MinValue;

        // =========================================
        public bool isActual
        {
            get
            {
                // Either case makes Load fetch again: a filled list aged 21 truncated hours or
                // more, or an empty list of any age.
                return ((this.Count > 0) && (ageLoadedHours <= _ageActualHours));
            }
        }

        public string errorText { get; set; } = "";

        // =========================================
        public void Parse(string jsonstr)
        {
            this.Clear();

            JObject parsresult = JObject.Parse(jsonstr);

            errorText = ReceiverResponse.ErrorMessage(parsresult);
            if (errorText != "")
            {
                // The reply's error message goes to the root page's wait screen and into
                // errorText, which Load checks before recording the time.
                ValsaTo.App.RootPg.SetWaitPageError(errorText);
                return;
            }

            JArray arr = null;
            int cnt = 0;
            try
            {
                // If the key is missing or its value is not an array, the exception is swallowed
                // and the list stays empty.
                arr = (JArray)parsresult["currencys"];
                cnt = arr.Count;
            }
            catch (Exception ex) { arr = null; cnt = 0; }
            if (cnt == 0) return;

            int row = -1;
            for (row = 0; row < cnt; ++row)
            {
                JToken vt = arr[row];

                this.Add(new DalroNo.SprItemClass
                {
                    id = (string)vt["code"],
                    name = (string)vt["name"],
                    _currnumber = row,
                });
            }
        }

        // =========================================
        public void Load(bool reload = false)
        {
            // reload=true skips the cache even when the list is fresh.
            if (!reload && isActual)
            {
                return;
            }

            var content = new FormUrlEncodedContent(new[]
            {
                    new KeyValuePair<string, string>("command", "rulecurrency"),
                    new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
                    new KeyValuePair<string, string>("appdata[method]"  , "getRuleCurrency"),
                });

            FastReceiver _fpReceiver = new FastReceiver();
            string jsonstr = _fpReceiver.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", content);
            content = null;

            this.Parse(jsonstr);

            if (errorText == "")
            {
                _lastLoaded = DateTime.Now;
            }
        }

    } //class

}
